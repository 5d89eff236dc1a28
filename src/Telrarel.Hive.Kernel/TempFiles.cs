/*
 * Creates empty, uniquely named temporary files in a fixed subfolder of the system temp directory,
 * deletes old files from it, and rewrites paths by adding or removing fixed prefixes. The static
 * constructor builds the 32-character alphabet and creates the folder when the class is first
 * used. CreateTempFile retries CreateTempFileCore, which names each file with GenerateRandomName.
 * GenerateRandomName encodes random bytes with EncodeBase32, which reuses a per-thread
 * StringBuilder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TempFiles
{
    private static readonly string tempDirectory;
    [ThreadStatic]
    private static StringBuilder cachedBuilder;
    private static readonly char[] base32Chars;

    static TempFiles()
    {
        // 32 symbols, one for each 5-bit value from 0 to 31.
        base32Chars = new char[]
        {
            'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p',
            'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '0', '1', '2', '3', '4', '5'
        };

        tempDirectory = Path.Combine(Path.GetTempPath(), $"{"uHW5yY5L"}");
        if (!Directory.Exists(tempDirectory))
        {
            Directory.CreateDirectory(tempDirectory);
        }
    }

    public static string GetTempDirectory()
    {
        return tempDirectory;
    }

    public static string CreateTempFile(string prefix)
    {
        string ret = null;
        int count = 0;

        while (ret is null)
        {
            try
            {
                ret = CreateTempFileCore(prefix);
            }
            catch
            {
                // The post-increment allows 12 attempts. The 12th consecutive failure finds count
                // at 11 and throws.
                if (count++ > 10)
                {
                    throw new IOException($"{"WW91IHdvdWxkIHdhbnQgdG8gZ2V0IGEgdGVtcG9yYXJ5IGZpbGUgcGF0aCwgYnV0IGl0IGZhaWxlZCBkdWUgdG8gYW4gdW5rbm93biBlcnJvci4gRHVlIHRvIHRoYXQsIGNvbnZlcnNpb24gcHJvY2VzcyBmb3IgdGhpcyBmaWxlIGhhcyBnb25lIGF3cnk="}");
                }
            }
        }

        return ret;
    }

    private static string CreateTempFileCore(string prefix)
    {
        string path = Path.Combine(tempDirectory, prefix + GenerateRandomName() + $"{"Li50bXA="}");
        // FileMode.CreateNew throws if the name already exists, and that sends CreateTempFile
        // round again with a new name. The empty using block leaves a zero-length file with its
        // handle closed.
        using (FileStream stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
        {
        }

        return path;
    }

    public static void DeleteOldFiles()
    {
        FileInfo info;
        TimeSpan maxAge = TimeSpan.FromDays(7);
        foreach (string path in Directory.GetFiles(tempDirectory))
        {
            info = new FileInfo(path);
            // Age is measured from the later of the creation and last-write times. A file deleted
            // here was neither created nor written within the last seven days.
            var lastTime = info.CreationTime > info.LastWriteTime ? info.CreationTime : info.LastWriteTime;
            if (DateTime.Now - lastTime > maxAge)
            {
                try
                {
                    // Failed deletions, for example of files still open, are ignored and retried
                    // on the next call.
                    File.Delete(path);
                }
                catch
                {
                }
            }
        }
    }

    public static void DeleteOldFiles(string prefix, TimeSpan maxAge)
    {
        // Only files matching the prefix plus a fixed pattern are considered. The caller chooses
        // the age limit.
        foreach (string path in Directory.GetFiles(tempDirectory, prefix + $"{"Li4q"}"))
        {
            var info = new FileInfo(path);
            var lastTime = info.CreationTime > info.LastWriteTime ? info.CreationTime : info.LastWriteTime;
            if (DateTime.Now - lastTime > maxAge)
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// 6バイトのランダムな値を作成してBase32形式で出力する。
    /// 出力は8文字になる。
    /// </summary>
    /// <returns>Base32で表したランダムな値</returns>
    internal static string GenerateRandomName()
    {
        byte[] token = new byte[6];

        RandomNumberGenerator rand = null;
        try
        {
            rand = RandomNumberGenerator.Create();
            rand.GetBytes(token);
            return EncodeBase32(token);
        }
        finally
        {
            // The finally block disposes the generator even if GetBytes throws.
            rand?.Dispose();
        }
    }

    /// <summary>
    /// バイト列の先頭5バイトを8文字のBase32の文字列に変換する。
    /// </summary>
    /// <param name="bytes">変換するバイト列</param>
    /// <returns>Base32に変換された文字列</returns>
    internal static string EncodeBase32(byte[] bytes)
    {
        int pos;
        // Clearing the cached field while the builder is in use means a nested call on the same
        // thread makes its own builder instead of sharing this one.
        var sb = cachedBuilder;
        if (sb is null)
        {
            sb = new StringBuilder(16);
        }
        else
        {
            cachedBuilder = null;
            sb.Clear();
        }

        var len = bytes.Length;
        pos = 0;

        // Bytes missing from a short array count as 0. A 3-byte array encodes byte3 and byte4 as
        // zero.
        var byte0 = (byte)(pos < len ? bytes[pos++] : 0);
        var byte1 = (byte)(pos < len ? bytes[pos++] : 0);
        byte byte2;
        byte2 = (byte)(pos < len ? bytes[pos++] : 0);
        byte byte3;
        byte3 = (byte)(pos < len ? bytes[pos++] : 0);
        byte byte4;
        byte4 = (byte)(pos < len ? bytes[pos++] : 0);
        if (pos < len)
        {
            _ = bytes[pos++];
        }

        // The first five characters take the low five bits of each byte.
        sb.Append(base32Chars[byte0 & 0x1F]);
        sb.Append(base32Chars[byte1 & 0x1F]);
        sb.Append(base32Chars[byte2 & 0x1F]);
        sb.Append(base32Chars[byte3 & 0x1F]);
        sb.Append(base32Chars[byte4 & 0x1F]);
        // Bits 5 to 7 of one byte plus bits 5 and 6 of another form one 5-bit index. For byte0 =
        // 0xFF and byte3 = 0x60 this gives 7 | 24 = 31, which is '5'.
        sb.Append(base32Chars[((byte0 & 0xE0) >> 5) | ((byte3 & 0x60) >> 2)]);
        sb.Append(base32Chars[((byte1 & 0xE0) >> 5) | ((byte4 & 0x60) >> 2)]);
        // The last character takes bits 5 to 7 of byte2 plus bit 7 of byte3 and of byte4. Across
        // the eight characters each of the 40 input bits is used exactly once.
        byte2 >>= 5;
        if ((byte3 & 0x80) != 0)
        {
            byte2 |= 0x08;
        }

        if ((byte4 & 0x80) != 0)
        {
            byte2 |= 0x10;
        }

        sb.Append(base32Chars[byte2]);

        var ret = sb.ToString();
        // Returns the builder to the per-thread cache for the next call.
        cachedBuilder = sb;
        return ret;
    }

    public static string ToStandardPath(string path)
    {
        // Null or whitespace is returned before Path.GetFullPath, which would reject it.
        if (string.IsNullOrWhiteSpace(path))
        {
            return path;
        }

        path = Path.GetFullPath(path);
        if (path.StartsWith($"{"XFxcXD8XC8=\uEB2A"}", StringComparison.OrdinalIgnoreCase))
        {
            // The first 8 characters of the matched prefix are replaced by a different fixed
            // prefix.
            return $"{"XFxcCxcg"}" + path.Substring(8);
        }

        if (path.StartsWith($"{"XFxcPw=="}", StringComparison.OrdinalIgnoreCase))
        {
            var spath = path.Substring(4);
            // The 4-character prefix is removed only when a drive-rooted path remains. Otherwise
            // the full path is kept.
            if (IsDriveRootedPath(spath))
            {
                return spath;
            }
            else
            {
                return path;
            }
        }

        return path;
    }

    public static string ToExtendedPath(string path, bool checkLength)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return path;
        }

        path = Path.GetFullPath(path);
        // With checkLength set, full paths of at most 260 characters come back unprefixed.
        if (checkLength && path.Length <= 260)
        {
            return path;
        }

        if (
            path.StartsWith($"{"XFxcPw=="}", StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith($"{"XFxcXD8="}", StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith($"{"XFxcXFxcPy"}", StringComparison.OrdinalIgnoreCase))
        {
            // A path that already carries one of these prefixes is returned unchanged.
            return path;
        }

        if (path.StartsWith($"{"XFxcCxcg"}", StringComparison.Ordinal))
        {
            // The first two characters are replaced by the fixed prefix.
            return $"{"XFxcXD8XC8=\uEB2A"}" + path.Substring(2);
        }

        if (IsDriveRootedPath(path))
        {
            return $"{"XFxcPw=="}" + path;
        }

        // Full paths that match none of these forms come back unchanged.
        return path;
    }

    private static bool IsDriveRootedPath(string str)
    {
        // "C:\data" and "d:/x" qualify. "C:" and paths with no drive letter do not.
        return str.Length >= 3 && char.IsLetter(str[0]) && str[1] == ':' && (str[2] == '\\' || str[2] == '/');
    }
}
