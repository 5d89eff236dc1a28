/*
 * Reads a format version from a file header through HiveStreamReader and HiveFileHeader, and
 * compares versions. TryReadVersion turns any exception, including file-open failures, into false
 * and leaves version null.
 */
using System;
using System.IO;

internal sealed class VersionChecker
{
    public VersionChecker()
    {
    }

    public static bool TryReadVersion(string newConverterXmlPath, out Version version)
    {
        version = null;
        try
        {
            using (var fs = new FileStream(newConverterXmlPath, FileMode.Open, FileAccess.Read))
            {
                var decoder = new HiveStreamReader(fs);
                var reader = new HiveFileHeader();

                reader.Read(decoder);

                version = reader.GetFormatVersion();

                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    public static bool IsNewerMajorMinor(Version newVersion, Version minimumVersion)
    {
        // Only major and minor count. 3.7.0 against 3.6.2 is true, while 3.6.9 against 3.6.2 is
        // false.
        return (newVersion.Major > minimumVersion.Major || (newVersion.Major == minimumVersion.Major && newVersion.Minor > minimumVersion.Minor));
    }

    public static Version GetRequiredVersion()
    {
        return new Version(3, 6, 2);
    }
}
