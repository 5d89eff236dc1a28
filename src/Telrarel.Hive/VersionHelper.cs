/*
 * Reads a file's format version from its header and compares versions by major and minor number.
 */
using Telrarel.Hive.Exceptions;
using System;
using System.IO;

internal sealed class VersionHelper
{
    public VersionHelper()
    {
    }

    public static bool TryReadVersion(string path, out Version version)
    {
        // Any failure to open the file or read the header returns false with version left null.
        version = null;
        try
        {
            using FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read);
            DataReader reader = new DataReader(input);
            FileHeader header = new FileHeader();
            header.ReadHeader(reader);
            version = header.GetFormatVersion();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Build numbers are ignored: 3.6.2 against 3.6.0 is not newer, while 4.0 against 3.9 is.
    /// </summary>
    public static bool IsNewerVersion(Version version, Version other)
    {
        if (version.Major <= other.Major)
        {
            if (version.Major == other.Major)
            {
                return version.Minor > other.Minor;
            }
            return false;
        }
        return true;
    }

    public static Version GetMinimumVersion()
    {
        return new Version(3, 6, 2);
    }
}
