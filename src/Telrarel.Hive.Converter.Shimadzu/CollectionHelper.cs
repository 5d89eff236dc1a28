/*
 * Extension helpers for converting paths to their Windows short form, testing for Latin-1 text,
 * mapping a missing-assembly or missing-DLL exception to a dependency name, looping over and
 * wrapping sequences, and matching a manufacturer in free text. They also convert a float to
 * double while counting its decimal places, and read big-endian numbers out of byte arrays.
 * Failures in the path helper and the byte readers are raised as RawDataAccessException, with a
 * MessageStore code and an inner Win32Exception or ArgumentException. The nullable and plain float
 * overloads both funnel into the out-parameter form, which relies on TryParseNotation.
 */
using System.Runtime.InteropServices;
using Telrarel.ALROLIA.Common;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
#nullable enable

internal static class CollectionHelper
{
    /// <summary>
    /// Windows API call that writes the short form of an existing path into the buffer and returns
    /// 0 on failure.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetShortPathName", SetLastError = true, CharSet = CharSet.Auto)]
    static extern int GetShortPathName(string longPath, System.Text.StringBuilder shortPath, int bufferLength);

    internal static string ToShortPath(this string path)
    {
        // Paths with this prefix are first expanded with Path.GetFullPath, so the native call gets
        // an absolute path and the fallback below returns the expanded form.
        if (path.StartsWith(ResourceStrings.GetString(-1556083743)))
        {
            path = Path.GetFullPath(path);
        }

        StringBuilder buffer = new StringBuilder(260);
        // A zero return becomes a RawDataAccessException whose inner Win32Exception message ends
        // with the path.
        if (GetShortPathName(path, buffer, buffer.Capacity) == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA501001, (Exception)null, (string?)null, (Exception)new Win32Exception(ResourceStrings.GetString(-1556083719) + path), ResourceStrings.GetString(-1556083750), ResourceStrings.GetString(-1556083793), 121);
        }

        string shortPath = buffer.ToString();
        // A short result that is neither an existing file nor an existing directory is discarded,
        // and the input path, expanded if it was, is returned instead.
        if (!File.Exists(shortPath) && !Directory.Exists(shortPath))
        {
            return path;
        }

        return shortPath;
    }

    internal static bool IsLatin1String(this string text)
    {
        // A char passes only if masking with 0xFF leaves it unchanged, meaning its code is 0 to
        // 255: 'é' (0xE9) passes and '€' (0x20AC) fails. An empty string returns true.
        return text.All((character) => (character & 0xFF) == character);
    }

    /// <summary>
    /// Returns true only for a FileNotFoundException or DllNotFoundException whose message matches
    /// its pattern, and sets dependencyName from the file name. Any other exception gives false and
    /// null.
    /// </summary>
    internal static bool TryGetDependencyName(this Exception exception, out string? dependencyName)
    {
        dependencyName = null;
        FileNotFoundException? notFound = exception as FileNotFoundException;
        if (notFound != null && Regex.IsMatch(notFound.Message, ResourceStrings.GetString(-1556083896)))
        {
            // The file name is lower-cased before each comparison below. A null FileName matches
            // none of them.
            string? fileName = notFound.FileName?.ToLower();
            if (fileName == ResourceStrings.GetString(-1556083918))
            {
                dependencyName = ResourceStrings.GetString(-1556084542);
            }
            else if (fileName == ResourceStrings.GetString(-1556083964))
            {
                dependencyName = ResourceStrings.GetString(-1556084523);
            }
            else if (fileName == ResourceStrings.GetString(-1556084498) || fileName == ResourceStrings.GetString(-1556084493))
            {
                dependencyName = ResourceStrings.GetString(-1556084572);
            }
            else
            {
                // With no exact match, these three prefix checks can each set the same name. If
                // none of them matches, the method still returns true, with dependencyName left
                // null.
                if (notFound.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-1556084553)) ?? false)
                {
                    dependencyName = ResourceStrings.GetString(-1556084572);
                }

                if (notFound.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-1556084604)) ?? false)
                {
                    dependencyName = ResourceStrings.GetString(-1556084572);
                }

                if (notFound.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-1556084587)) ?? false)
                {
                    dependencyName = ResourceStrings.GetString(-1556084572);
                }
            }

            return true;
        }

        // This is also reached when a FileNotFoundException's message failed its pattern; the cast
        // then gives null and the method returns false.
        DllNotFoundException? dllNotFound = exception as DllNotFoundException;
        if (dllNotFound != null && Regex.IsMatch(dllNotFound.Message, ResourceStrings.GetString(-1556084626)))
        {
            dependencyName = ResourceStrings.GetString(-1556084572);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the action on each item in order. A null sequence or a null action makes the call do
    /// nothing instead of throwing.
    /// </summary>
    internal static void ForEachItem<T>(this IEnumerable<T> items, Action<T> action)
    {
        if (items == null || action == null)
        {
            return;
        }

        foreach (T item in items)
        {
            action(item);
        }
    }

    /// <summary>
    /// Also passes a zero-based index that goes up once per item, so the third item gets 2.
    /// </summary>
    internal static void ForEachItem<T>(this IEnumerable<T> items, Action<T, int> action)
    {
        if (items == null || action == null)
        {
            return;
        }

        int index = 0;
        foreach (T item in items)
        {
            action(item, index++);
        }
    }

    /// <summary>
    /// Returns a new one-element list holding the item, even when the item is null.
    /// </summary>
    internal static List<T> WrapInList<T>(this T item)
    {
        List<T> list = new List<T>();
        list.Add(item);
        return list;
    }

    /// <summary>
    /// Returns null for null, empty or whitespace-only text, and otherwise returns the text
    /// unchanged.
    /// </summary>
    internal static string? NullIfBlank(this string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        return null;
    }

    /// <summary>
    /// Returns the first enum value whose name occurs anywhere in the text, ignoring case. Values
    /// are tried in the order Enum.GetValues gives them, after skipping the first two. Blank text,
    /// or text with no match, gives the zero value.
    /// </summary>
    public static AlroliaInstrumentManufacturers ToManufacturer(this string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            // Because matching is by substring, when one name is contained in another, whichever
            // comes first in that order wins for text holding the longer name.
            return (from n in Enum.GetValues(typeof(AlroliaInstrumentManufacturers)).Cast<AlroliaInstrumentManufacturers>().Skip(2)
                    where 0 <= text.IndexOf(n.ToString(), StringComparison.OrdinalIgnoreCase)
                    select n).FirstOrDefault();
        }

        return default(AlroliaInstrumentManufacturers);
    }

    /// <summary>
    /// Converts through the float's string form instead of a direct cast, so the double keeps the
    /// short decimal value: 0.1f gives 0.1, not 0.100000001490116.
    /// </summary>
    internal static double ToDoubleCountingDecimals(this float value, out int decimals)
    {
        decimals = 0;
        string text = value.ToString();
        int fractionLength, exponent;
        // If the default string shows neither a fraction nor an exponent, the value is formatted
        // again with a fixed format just for counting. The returned double still comes from the
        // default string.
        if (!TryParseNotation(text, out fractionLength, out exponent))
        {
            TryParseNotation(value.ToString(ResourceStrings.GetString(-1556083425)), out fractionLength, out exponent);
        }

        double result = double.Parse(text);
        // For example, three fraction digits and no exponent give 0 - 3 = -3. If neither pass
        // matches anything, both counts stay 0 and decimals is 0.
        decimals = exponent - fractionLength;
        return result;
    }

    /// <summary>
    /// Sets fractionLength to the length of the fraction pattern's first group and exponent to the
    /// integer parsed from the exponent pattern's first group. Each stays 0 when its pattern fails,
    /// and the result is true if either pattern matched.
    /// </summary>
    private static bool TryParseNotation(string text, out int fractionLength, out int exponent)
    {
        fractionLength = 0;
        exponent = 0;
        Match fractionMatch = Regex.Match(text, ResourceStrings.GetString(-1556084687));
        if (fractionMatch.Success)
        {
            fractionLength = fractionMatch.Groups[1].Value.Length;
        }

        Match exponentMatch = Regex.Match(text, ResourceStrings.GetString(-1556084721), RegexOptions.IgnoreCase);
        if (exponentMatch.Success)
        {
            exponent = int.Parse(exponentMatch.Groups[1].Value);
        }

        if (!fractionMatch.Success)
        {
            return exponentMatch.Success;
        }

        return true;
    }

    internal static double ToDoubleCountingDecimals(this float value)
    {
        int decimals;
        return value.ToDoubleCountingDecimals(out decimals);
    }

    /// <summary>
    /// A null input gives null. Otherwise the value goes through the float overload and its decimal
    /// count is dropped.
    /// </summary>
    internal static double? ToDoubleCountingDecimals(this float? value)
    {
        if (value.HasValue)
        {
            return new double?(value.Value.ToDoubleCountingDecimals());
        }

        return null;
    }

    /// <summary>
    /// The bytes are reversed before BitConverter reads them, so on a little-endian host {0x01,
    /// 0x02} gives 258. Fewer than two bytes from the offset to the end raises
    /// RawDataAccessException with an inner ArgumentException.
    /// </summary>
    internal static short ReadInt16BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 2)
        {
            // When offset is 0 and the array is exactly two bytes long, the whole array is
            // reversed directly instead of being sliced.
            if (offset != 0 || bytes.Length != 2)
            {
                return BitConverter.ToInt16(bytes.Skip(offset).Take(2).Reverse().ToArray(), 0);
            }

            return BitConverter.ToInt16(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501002, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084234), ResourceStrings.GetString(-1556083793), 266);
    }

    /// <summary>
    /// Unsigned, so {0xFF, 0xFE} gives 65534 rather than the -2 the signed reader returns.
    /// </summary>
    internal static ushort ReadUInt16BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 2)
        {
            if (offset != 0 || bytes.Length != 2)
            {
                return BitConverter.ToUInt16(bytes.Skip(offset).Take(2).Reverse().ToArray(), 0);
            }

            return BitConverter.ToUInt16(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501003, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084259), ResourceStrings.GetString(-1556083793), 276);
    }

    /// <summary>
    /// Uses the same length check and fast path with four bytes, so {0x00, 0x00, 0x01, 0x00} gives
    /// 256.
    /// </summary>
    internal static int ReadInt32BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 4)
        {
            if (offset != 0 || bytes.Length != 4)
            {
                return BitConverter.ToInt32(bytes.Skip(offset).Take(4).Reverse().ToArray(), 0);
            }

            return BitConverter.ToInt32(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501004, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084317), ResourceStrings.GetString(-1556083793), 285);
    }

    internal static uint ReadUInt32BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 4)
        {
            if (offset != 0 || bytes.Length != 4)
            {
                return BitConverter.ToUInt32(bytes.Skip(offset).Take(4).Reverse().ToArray(), 0);
            }

            return BitConverter.ToUInt32(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501005, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084298), ResourceStrings.GetString(-1556083793), 294);
    }

    /// <summary>
    /// Needs at least eight bytes from the offset to the end of the array.
    /// </summary>
    internal static long ReadInt64BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 8)
        {
            if (offset != 0 || bytes.Length != 8)
            {
                return BitConverter.ToInt64(bytes.Skip(offset).Take(8).Reverse().ToArray(), 0);
            }

            return BitConverter.ToInt64(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501006, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084324), ResourceStrings.GetString(-1556083793), 303);
    }

    internal static ulong ReadUInt64BigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 8)
        {
            if (offset != 0 || bytes.Length != 8)
            {
                return BitConverter.ToUInt64(bytes.Skip(offset).Take(8).Reverse().ToArray(), 0);
            }

            return BitConverter.ToUInt64(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501007, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084381), ResourceStrings.GetString(-1556083793), 312);
    }

    /// <summary>
    /// Reads an IEEE 754 single in big-endian order, so {0x3F, 0x80, 0x00, 0x00} gives 1.0.
    /// </summary>
    internal static float ReadSingleBigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 4)
        {
            if (offset != 0 || bytes.Length != 4)
            {
                return BitConverter.ToSingle(bytes.Skip(offset).Take(4).Reverse().ToArray(), 0);
            }

            return BitConverter.ToSingle(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501008, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084407), ResourceStrings.GetString(-1556083793), 321);
    }

    /// <summary>
    /// Reads an IEEE 754 double in big-endian order, so {0x3F, 0xF0, 0, 0, 0, 0, 0, 0} gives 1.0.
    /// </summary>
    internal static double ReadDoubleBigEndian(this byte[] bytes, int offset)
    {
        if (bytes.Length - offset >= 8)
        {
            if (offset != 0 || bytes.Length != 8)
            {
                return BitConverter.ToDouble(bytes.Skip(offset).Take(8).Reverse().ToArray(), 0);
            }

            return BitConverter.ToDouble(Enumerable.Reverse(bytes).ToArray(), 0);
        }

        throw new RawDataAccessException(MessageStore.ALROLIA501009, (Exception)null, (string?)null, (Exception)new ArgumentException(ResourceStrings.GetString(-1556084714)), ResourceStrings.GetString(-1556084385), ResourceStrings.GetString(-1556083793), 330);
    }
}
