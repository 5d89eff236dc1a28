using System.IO;

/// <summary>
/// Loads the source of an update job.
/// </summary>
internal static class SourceLoader
{
    /// <summary>
    /// The script of an update is the full path of the .hmd file to read; a missing source fails here.
    /// </summary>
    internal static string GetScript(string src)
    {
        var path = Path.GetFullPath(src);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(null, path);
        }

        return path;
    }
}
