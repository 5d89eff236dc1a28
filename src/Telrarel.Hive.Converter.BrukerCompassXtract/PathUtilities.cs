using System;
using System.IO;

internal static class PathUtilities
{
    /// <summary>
    /// True when the path names an existing file or folder (a Bruker .d is a folder).
    /// </summary>
    internal static bool PathExists(string path)
        => !string.IsNullOrEmpty(path) && (Directory.Exists(path) || File.Exists(path));

    /// <summary>
    /// The full path of a relative or not normalised path.
    /// </summary>
    internal static string ResolvePath(string path)
        => Path.GetFullPath(path);

    /// <summary>
    /// True when an I/O error came from a cancelled operation (Win32 ERROR_OPERATION_ABORTED);
    /// gives the error code.
    /// </summary>
    internal static bool IsOperationCanceled(IOException ex, out int code)
    {
        code = ex.HResult & 0xFFFF;
        return code == 995;
    }
}
