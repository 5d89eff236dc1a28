using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

internal static class CoreExtensions
{
    /// <summary>
    /// Win32 import, so ToShortPath works only on Windows.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferLength);

    /// <summary>
    /// GetShortPathName returns 0 on failure, such as a path that does not exist, and that case
    /// throws. If the text it produces is not an existing file or directory, the input path is
    /// returned instead.
    /// </summary>
    internal static string ToShortPath(this string path)
    {
        // Paths that begin with '.', such as .\data or ..\x, are made absolute first.
        if (path.StartsWith("."))
        {
            path = Path.GetFullPath(path);
        }
        StringBuilder buffer = new StringBuilder(260);
        if (GetShortPathName(path, buffer, buffer.Capacity) == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA501001, null, null, new Win32Exception("Failed to get short path: " + path), ";short_path_name=", "get_short_path_name", 121);
        }
        string text = buffer.ToString();
        if (!File.Exists(text) && !Directory.Exists(text))
        {
            return path;
        }
        return text;
    }

    /// <summary>
    /// True when each char code is at most 0xFF, so 'é' (0xE9) passes and '€' (0x20AC) fails. An
    /// empty string gives true.
    /// </summary>
    internal static bool IsAllAscii(this string text)
    {
        return text.All((char c) => (c & 0xFF) == c);
    }

    /// <summary>
    /// Returns true for any FileNotFoundException whose message matches the English or Japanese
    /// load-failure pattern, even when the file name matches none of the names below and message
    /// stays null. A DllNotFoundException with a matching message gets a fixed message. Any other
    /// exception returns false.
    /// </summary>
    internal static bool TryGetMissingModule(this Exception exception, out string message)
    {
        message = null;
        FileNotFoundException fileNotFound = exception as FileNotFoundException;
        if (fileNotFound != null && Regex.IsMatch(fileNotFound.Message, ".*to load file or assembly.*found|.*に依存するファイルを読み込めませんでした。"))
        {
            // Names are compared lower-cased, so LIBRDACLI.DLL matches.
            string fileName = fileNotFound.FileName?.ToLower();
            if (fileName == "librdaposix.dll")
            {
                message = "can't find file. librdaposix.dll=>windows_x86_64_msvc_zstd-static_hdf5-static_tdms-disable_tsfile-disable";
            }
            else if (fileName == "librdacli.dll")
            {
                message = "can't find file. librdacli.dll=>windows_x86_64_msvc_zstd-static_hdf5-static_tdms-disable_tsfile-disable";
            }
            else if (fileName == "librdacli.so" || fileName == "librdaposix.so")
            {
                message = "can't find file. librdaposix.so=>linux_x86_64_gnu_zstd-dynamic_hdf5-disable_tdms-disable_tsfile-disable";
            }
            else
            {
                // Names beginning with libzstd or zstd get the Linux message; a null FileName
                // gives null, which GetValueOrDefault treats as no match.
                bool? flag = fileNotFound.FileName?.ToLower()?.StartsWith("libzstd");
                if (flag.GetValueOrDefault())
                {
                    message = "can't find file. librdaposix.so=>linux_x86_64_gnu_zstd-dynamic_hdf5-disable_tdms-disable_tsfile-disable";
                }
                flag = fileNotFound.FileName?.ToLower()?.StartsWith("zstd");
                if (flag.GetValueOrDefault())
                {
                    message = "can't find file. librdaposix.so=>linux_x86_64_gnu_zstd-dynamic_hdf5-disable_tdms-disable_tsfile-disable";
                }
                flag = fileNotFound.FileName?.ToLower()?.StartsWith("libzstd");
                if (flag.GetValueOrDefault())
                {
                    message = "can't find file. librdaposix.so=>linux_x86_64_gnu_zstd-dynamic_hdf5-disable_tdms-disable_tsfile-disable";
                }
            }
            return true;
        }
        DllNotFoundException dllNotFound = exception as DllNotFoundException;
        if (dllNotFound != null && Regex.IsMatch(dllNotFound.Message, ".*assembly.*Unable to load DLL"))
        {
            message = "can't find file. librdaposix.so=>linux_x86_64_gnu_zstd-dynamic_hdf5-disable_tdms-disable_tsfile-disable";
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null source or null action makes the call a no-op instead of throwing.
    /// </summary>
    internal static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        if (source == null || action == null)
        {
            return;
        }
        foreach (T obj in source)
        {
            action(obj);
        }
    }

    /// <summary>
    /// The index counts from 0 in enumeration order.
    /// </summary>
    internal static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
    {
        if (source == null || action == null)
        {
            return;
        }
        int index = 0;
        foreach (T arg in source)
        {
            action(arg, index++);
        }
    }

    /// <summary>
    /// Returns a new list with exactly one element, which is null if item is null.
    /// </summary>
    internal static List<T> WrapInList<T>(this T item)
    {
        return new List<T>
        {
            item
        };
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes null; other text is returned unchanged and
    /// untrimmed.
    /// </summary>
    internal static string NullIfBlank(this string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            return text;
        }
        return null;
    }

    /// <summary>
    /// Skips the first two members in the order Enum.GetValues gives them, which is ascending by
    /// underlying value. Returns the first remaining member whose name appears anywhere in the
    /// text, ignoring case. Blank text, or text containing no member name, gives default.
    /// </summary>
    public static AlroliaInstrumentManufacturers ToManufacturer(this string name)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            return Enumerable.FirstOrDefault(Enumerable.Skip(Enumerable.Cast<AlroliaInstrumentManufacturers>(Enum.GetValues(typeof(AlroliaInstrumentManufacturers))), 2), (AlroliaInstrumentManufacturers x) => 0 <= name.IndexOf(x.ToString(), StringComparison.OrdinalIgnoreCase));
        }
        return default(AlroliaInstrumentManufacturers);
    }

    /// <summary>
    /// The result is double.Parse of float.ToString(), so 0.1f becomes 0.1 rather than its exact
    /// binary value. decimals = exponent - leadingZeros. With '.' as the decimal separator, 0.001f
    /// gives "0.001", so leadingZeros is 2 and decimals is -2. 0.5f matches neither pattern, so it
    /// is reformatted as "5.00E-01", giving exponent 1 and decimals 1.
    /// </summary>
    internal static double ToDouble(this float value, out int decimals)
    {
        decimals = 0;
        string text = value.ToString();
        int leadingZeros;
        int exponent;
        if (!TryParseDigits(text, out leadingZeros, out exponent))
        {
            TryParseDigits(value.ToString("0.00E+00"), out leadingZeros, out exponent);
        }
        double result = double.Parse(text);
        decimals = exponent - leadingZeros;
        return result;
    }

    /// <summary>
    /// Counts the zeros right after a leading "0." and parses the digits after "E-0". For example,
    /// "0.0025" gives leadingZeros 2 and "2.5E-03" gives exponent 3. Returns true if either pattern
    /// matched.
    /// </summary>
    private static bool TryParseDigits(string text, out int leadingZeros, out int exponent)
    {
        leadingZeros = 0;
        exponent = 0;
        Match match = Regex.Match(text, "^0\\.([0]+)");
        if (match.Success)
        {
            leadingZeros = match.Groups[1].Value.Length;
        }
        Match match2 = Regex.Match(text, "E-0([0-9]+)", RegexOptions.IgnoreCase);
        if (match2.Success)
        {
            exponent = int.Parse(match2.Groups[1].Value);
        }
        return match.Success || match2.Success;
    }

    internal static double ToDouble(this float value)
    {
        int decimals;
        return value.ToDouble(out decimals);
    }

    /// <summary>
    /// Null stays null; any other value goes through the same conversion as the float overload.
    /// </summary>
    internal static double? ToDouble(this float? value)
    {
        if (value != null)
        {
            return new double?(value.Value.ToDouble());
        }
        return null;
    }

    /// <summary>
    /// Reverses the bytes before calling BitConverter, which on a little-endian host reads them
    /// most significant first. For example, {0x01, 0x02} gives 258 and {0xFF, 0xFE} gives -2.
    /// Throws RawDataAccessException when fewer than two bytes remain after offset. The
    /// exact-length branch gives the same result as the general one.
    /// </summary>
    internal static short ReadInt16(this byte[] data, int offset)
    {
        if (data.Length - offset >= 2)
        {
            if (offset == 0 && data.Length == 2)
            {
                return BitConverter.ToInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 2))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501002, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=2", "get_short_path_name", 266);
    }

    /// <summary>
    /// Unsigned form of the same read: {0xFF, 0xFE} gives 65534.
    /// </summary>
    internal static ushort ReadUInt16(this byte[] data, int offset)
    {
        if (data.Length - offset >= 2)
        {
            if (offset == 0 && data.Length == 2)
            {
                return BitConverter.ToUInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToUInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 2))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501003, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=2", "get_short_path_name", 276);
    }

    /// <summary>
    /// Four bytes, most significant first: {0x00, 0x00, 0x01, 0x00} gives 256. Throws when fewer
    /// than four bytes remain.
    /// </summary>
    internal static int ReadInt32(this byte[] data, int offset)
    {
        if (data.Length - offset >= 4)
        {
            if (offset == 0 && data.Length == 4)
            {
                return BitConverter.ToInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 4))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501004, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=4", "get_short_path_name", 285);
    }

    /// <summary>
    /// {0xFF, 0xFF, 0xFF, 0xFF} gives 4294967295 here but -1 from ReadInt32.
    /// </summary>
    internal static uint ReadUInt32(this byte[] data, int offset)
    {
        if (data.Length - offset >= 4)
        {
            if (offset == 0 && data.Length == 4)
            {
                return BitConverter.ToUInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToUInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 4))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501005, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=4", "get_short_path_name", 294);
    }

    /// <summary>
    /// Eight bytes in the same order; throws when fewer than eight bytes remain.
    /// </summary>
    internal static long ReadInt64(this byte[] data, int offset)
    {
        if (data.Length - offset >= 8)
        {
            if (offset == 0 && data.Length == 8)
            {
                return BitConverter.ToInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 8))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501006, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=8", "get_short_path_name", 303);
    }

    internal static ulong ReadUInt64(this byte[] data, int offset)
    {
        if (data.Length - offset >= 8)
        {
            if (offset == 0 && data.Length == 8)
            {
                return BitConverter.ToUInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToUInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 8))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501007, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=8", "get_short_path_name", 312);
    }

    /// <summary>
    /// Reads an IEEE 754 single most significant byte first: {0x3F, 0x80, 0x00, 0x00} gives 1.0f.
    /// </summary>
    internal static float ReadSingle(this byte[] data, int offset)
    {
        if (data.Length - offset >= 4)
        {
            if (offset == 0 && data.Length == 4)
            {
                return BitConverter.ToSingle(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToSingle(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 4))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501008, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=4", "get_short_path_name", 321);
    }

    /// <summary>
    /// Eight-byte IEEE 754 double in the same order: {0x3F, 0xF0, 0, 0, 0, 0, 0, 0} gives 1.0.
    /// </summary>
    internal static double ReadDouble(this byte[] data, int offset)
    {
        if (data.Length - offset >= 8)
        {
            if (offset == 0 && data.Length == 8)
            {
                return BitConverter.ToDouble(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(data)), 0);
            }
            return BitConverter.ToDouble(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(data, offset), 8))), 0);
        }
        throw new RawDataAccessException(MessageStore.ALROLIA501009, null, null, new ArgumentException("Argument - invalid"), "use_byte_length=8", "get_short_path_name", 330);
    }
}
