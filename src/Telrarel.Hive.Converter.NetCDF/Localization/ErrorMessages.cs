namespace Localization
{
    /// <summary>
    /// Error message texts of the converter factory.
    /// </summary>
    internal static class ErrorMessages
    {
        internal static string UnsupportedVersionMessage => "Unsupported file format version: {0}";
    }
}
