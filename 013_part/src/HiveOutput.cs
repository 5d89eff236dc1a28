using System.IO;

/// <summary>
/// Hands a finished document to the Hive writer.
/// </summary>
internal static class HiveOutput
{
    internal static void Write(DocumentWriter document, string destPath, Stream destStream)
    {
        // joined to the Hive writer kernel below
    }
}
