/*
 * Extension helpers for the converter: Windows short-path lookup through kernel32, recognition of
 * missing-dependency exceptions, null-tolerant iteration, small string and enum helpers,
 * float-to-double conversion that keeps the printed digits and reports a precision, and big-endian
 * readers for integer and floating-point values in byte arrays. The methods share no state. A
 * failed path lookup and a too-short byte array both surface as RawDataAccessException. The float
 * helpers all go through the private TryParseNotation, and the big-endian readers all follow one
 * check, slice and reverse pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;

internal static class CommonExtensions
{
    /// <summary>
    /// SetLastError keeps the Win32 failure code, so the Win32Exception built in ToShortPathName
    /// without an explicit code can pick it up.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

    internal static string ToShortPathName(this string path)
    {
        // Paths with this prefix are first made absolute, so the Win32 call receives a full path.
        if (path.StartsWith(ResourceLoader.GetString(1856643865)))
            path = Path.GetFullPath(path);
        // The buffer capacity is passed as the size, so the call writes at most 260 characters.
        StringBuilder buffer = new StringBuilder(260);
        // A return of 0 means the call failed; the wrapped Win32Exception message ends with the
        // path that failed.
        if (CommonExtensions.GetShortPathName(path, buffer, buffer.Capacity) == 0)
            throw new RawDataAccessException(MessageStore.ALROLIA501001, (Exception) null, (string) null, new Win32Exception(ResourceLoader.GetString(1856643857) + path), ResourceLoader.GetString(1856643830), ResourceLoader.GetString(1856643803), 121);
        string shortPath = buffer.ToString();
        // If the short form names no existing file or directory, the caller gets the input path
        // back instead, expanded if the step above applied.
        if (!File.Exists(shortPath) && !Directory.Exists(shortPath))
            return path;
        return shortPath;
    }

    /// <summary>
    /// Each character must fit in its low byte, that is, a code point of 255 or less: 'é' (U+00E9)
    /// passes and 'Ā' (U+0100) fails. An empty string returns true.
    /// </summary>
    internal static bool IsAllLatin1(this string text) => text.All<char>(ch => (ch & 255) == ch);

    internal static bool TryGetMissingFile(this Exception exception, out string missingFile)
    {
        missingFile = (string) null;
        FileNotFoundException fileNotFound = exception as FileNotFoundException;
        // Once the message matches, the method returns true even when no file name below matches;
        // missingFile then stays null.
        if (fileNotFound != null && Regex.IsMatch(fileNotFound.Message, ResourceLoader.GetString(1856643680)))
        {
            // Lower-casing makes the comparisons case-insensitive. A null FileName stays null and
            // matches none of the names.
            string fileName = fileNotFound.FileName?.ToLower();
            if (fileName == ResourceLoader.GetString(1856643630))
            {
                missingFile = ResourceLoader.GetString(1856643582);
            }
            else if (fileName == ResourceLoader.GetString(1856643644))
            {
                missingFile = ResourceLoader.GetString(1856643533);
            }
            else if (fileName == ResourceLoader.GetString(1856643610) || fileName == ResourceLoader.GetString(1856643567))
            {
                missingFile = ResourceLoader.GetString(1856643548);
            }
            else
            {
                // All three prefix checks assign the same value, so their order does not change
                // the result.
                bool? startsWith = fileNotFound.FileName?.ToLower()?.StartsWith(ResourceLoader.GetString(1856643491));
                if (startsWith.GetValueOrDefault())
                    missingFile = ResourceLoader.GetString(1856643548);
                startsWith = fileNotFound.FileName?.ToLower()?.StartsWith(ResourceLoader.GetString(1856643516));
                if (startsWith.GetValueOrDefault())
                    missingFile = ResourceLoader.GetString(1856643548);
                startsWith = fileNotFound.FileName?.ToLower()?.StartsWith(ResourceLoader.GetString(1856643469));
                if (startsWith.GetValueOrDefault())
                    missingFile = ResourceLoader.GetString(1856643548);
            }
            return true;
        }
        // A DllNotFoundException whose message matches maps to the same value as the prefix checks
        // above. Any other exception returns false with missingFile null.
        DllNotFoundException dllNotFound = exception as DllNotFoundException;
        if (dllNotFound != null && Regex.IsMatch(dllNotFound.Message, ResourceLoader.GetString(1856643482)))
        {
            missingFile = ResourceLoader.GetString(1856643548);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null sequence or a null action is a silent no-op rather than an exception.
    /// </summary>
    internal static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        if (items == null || action == null)
            return;
        foreach (T item in items)
            action(item);
    }

    internal static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
    {
        if (items == null || action == null)
            return;
        // The index counts from 0 in enumeration order.
        int index = 0;
        foreach (T item in items)
            action(item, index++);
    }

    /// <summary>
    /// A null item still gives a list with one element.
    /// </summary>
    internal static List<T> WrapInList<T>(this T item) => new List<T>()
    {
        item
    };

    /// <summary>
    /// A non-blank string comes back unchanged, not trimmed.
    /// </summary>
    internal static string NullIfWhiteSpace(this string text) => !string.IsNullOrWhiteSpace(text) ? text : (string) null;

    public static AlroliaInstrumentManufacturers ToManufacturer(this string text)
    {
        // The first two enum values, in Enum.GetValues order (ascending underlying value), are
        // never returned. The first remaining value whose name occurs anywhere in text, ignoring
        // case, wins, so when text holds two names the one with the lower value is chosen. If none
        // occurs, FirstOrDefault yields the default value, as blank text does.
        if (!string.IsNullOrWhiteSpace(text))
            return Enumerable.FirstOrDefault<AlroliaInstrumentManufacturers>(Enumerable.Skip<AlroliaInstrumentManufacturers>(Enumerable.Cast<AlroliaInstrumentManufacturers>(Enum.GetValues(typeof (AlroliaInstrumentManufacturers))), 2), manufacturer => 0 <= text.IndexOf(manufacturer.ToString(), StringComparison.OrdinalIgnoreCase));
        return default(AlroliaInstrumentManufacturers);
    }

    internal static double ParseFloatWithPrecision(this float value, out int precision)
    {
        precision = 0;
        // ToString and double.Parse both use the current culture, so the text round-trips on the
        // same thread.
        string text = value.ToString();
        // If neither pattern matches the default text, the counts come from a second rendering in
        // the given format.
        if (!CommonExtensions.TryParseNotation(text, out int decimals, out int exponent))
            CommonExtensions.TryParseNotation(value.ToString(ResourceLoader.GetString(1856644107)), out decimals, out exponent);
        // The double is parsed from the printed text rather than widened from the float, so 0.1f
        // gives 0.1, not 0.100000001490116.
        double result = double.Parse(text);
        // precision is exponent minus decimals: decimals 3 with exponent 0 gives -3, and decimals
        // 2 with exponent 5 gives 3. When nothing matched, both counts are 0 and precision is 0.
        precision = exponent - decimals;
        return result;
    }

    private static bool TryParseNotation(string text, out int decimals, out int exponent)
    {
        // Both outputs start at 0, so the pattern that fails to match adds nothing to the
        // precision.
        decimals = 0;
        exponent = 0;
        Match decimalMatch = Regex.Match(text, ResourceLoader.GetString(1856643369));
        if (decimalMatch.Success)
            decimals = decimalMatch.Groups[1].Value.Length;
        Match exponentMatch = Regex.Match(text, ResourceLoader.GetString(1856643387), RegexOptions.IgnoreCase);
        if (exponentMatch.Success)
            exponent = int.Parse(exponentMatch.Groups[1].Value);
        // The result is true when either pattern matched; the caller retries only when both
        // failed.
        return decimalMatch.Success || exponentMatch.Success;
    }

    internal static double ParseFloatWithPrecision(this float value) => CommonExtensions.ParseFloatWithPrecision(value, out int _);

    /// <summary>
    /// A null input stays null and skips the parse.
    /// </summary>
    internal static double? ParseFloatWithPrecision(this float? value)
    {
        float? nullable = value;
        return !nullable.HasValue ? new double?() : new double?(CommonExtensions.ParseFloatWithPrecision(nullable.Value));
    }

    /// <summary>
    /// Reads two bytes at offset as a big-endian value. BitConverter reads in the machine's byte
    /// order, so on a little-endian host the reversed slice decodes as big-endian: {0x01, 0x02}
    /// gives 258 and {0xFF, 0xFE} gives -2.
    /// </summary>
    internal static short ReadBigEndianInt16(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 2)
            throw new RawDataAccessException(MessageStore.ALROLIA501002, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643298), ResourceLoader.GetString(1856643803), 266);
        // The general path slices the needed bytes from offset, and any bytes after them are
        // ignored. The branch below reverses the whole array only when it is exactly two bytes and
        // offset is 0, with the same result.
        if (offset != 0 || bytes.Length != 2)
            return BitConverter.ToInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 2))), 0);
        return BitConverter.ToInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// Same pattern as ReadBigEndianInt16 but unsigned: {0xFF, 0xFE} gives 65534.
    /// </summary>
    internal static ushort ReadBigEndianUInt16(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 2)
            throw new RawDataAccessException(MessageStore.ALROLIA501003, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643317), ResourceLoader.GetString(1856643803), 276);
        if (offset != 0 || bytes.Length != 2)
            return BitConverter.ToUInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 2))), 0);
        return BitConverter.ToUInt16(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// Four-byte version of the same pattern: {0x00, 0x00, 0x01, 0x00} gives 256.
    /// </summary>
    internal static int ReadBigEndianInt32(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 4)
            throw new RawDataAccessException(MessageStore.ALROLIA501004, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643295), ResourceLoader.GetString(1856643803), 285);
        if (offset != 0 || bytes.Length != 4)
            return BitConverter.ToInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 4))), 0);
        return BitConverter.ToInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// Unsigned four-byte read: {0xFF, 0xFF, 0xFF, 0xFF} gives 4294967295 rather than -1.
    /// </summary>
    internal static uint ReadBigEndianUInt32(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 4)
            throw new RawDataAccessException(MessageStore.ALROLIA501005, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643234), ResourceLoader.GetString(1856643803), 294);
        if (offset != 0 || bytes.Length != 4)
            return BitConverter.ToUInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 4))), 0);
        return BitConverter.ToUInt32(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// Eight-byte version; the fast path applies only to an array of exactly eight bytes at offset
    /// 0.
    /// </summary>
    internal static long ReadBigEndianInt64(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 8)
            throw new RawDataAccessException(MessageStore.ALROLIA501006, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643252), ResourceLoader.GetString(1856643803), 303);
        if (offset != 0 || bytes.Length != 8)
            return BitConverter.ToInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 8))), 0);
        return BitConverter.ToInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// Unsigned eight-byte read, with the same bounds check and reversal as the signed version.
    /// </summary>
    internal static ulong ReadBigEndianUInt64(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 8)
            throw new RawDataAccessException(MessageStore.ALROLIA501007, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643231), ResourceLoader.GetString(1856643803), 312);
        if (offset != 0 || bytes.Length != 8)
            return BitConverter.ToUInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 8))), 0);
        return BitConverter.ToUInt64(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// The reversed four bytes are read as an IEEE single: {0x3F, 0x80, 0x00, 0x00} gives 1.0f.
    /// </summary>
    internal static float ReadBigEndianSingle(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 4)
            throw new RawDataAccessException(MessageStore.ALROLIA501008, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643169), ResourceLoader.GetString(1856643803), 321);
        if (offset != 0 || bytes.Length != 4)
            return BitConverter.ToSingle(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 4))), 0);
        return BitConverter.ToSingle(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }

    /// <summary>
    /// The reversed eight bytes are read as an IEEE double: 0x3F, 0xF0 followed by six zero bytes
    /// gives 1.0.
    /// </summary>
    internal static double ReadBigEndianDouble(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset < 8)
            throw new RawDataAccessException(MessageStore.ALROLIA501009, (Exception) null, (string) null, new ArgumentException(ResourceLoader.GetString(1856643330)), ResourceLoader.GetString(1856643147), ResourceLoader.GetString(1856643803), 330);
        if (offset != 0 || bytes.Length != 8)
            return BitConverter.ToDouble(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(Enumerable.Take<byte>(Enumerable.Skip<byte>(bytes, offset), 8))), 0);
        return BitConverter.ToDouble(Enumerable.ToArray<byte>(Enumerable.Reverse<byte>(bytes)), 0);
    }
}
