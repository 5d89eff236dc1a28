/*
 * Each property returns a fixed English string and holds no state, so every read gives the same
 * text.
 */
namespace ComponentAnalysisEditor.Properties
{
    /// <summary>
    /// The texts the windows show.
    /// </summary>
    internal static class Resources
    {
        internal static string Delete => "Delete";
        internal static string InvalidData => "The file could not be read as sample data.";
        internal static string Error => "Error";
        internal static string ExitApplication => "Exit the application?";
        internal static string Warning => "Warning";
        /// <summary>
        /// The trailing space keeps any text joined after this prefix separated from it.
        /// </summary>
        internal static string VersionPrefix => "Version ";
    }
}
