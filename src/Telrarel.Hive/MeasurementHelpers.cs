using System.Collections.Generic;
using System.Linq;
using Telrarel.Hive.DataAccess.Common;

/// <summary>
/// Tagged field writers of the descriptor blocks and the key/value text codec of their
/// attribute strings (tag 55).
/// </summary>
internal static class MeasurementHelpers
{
    private const char RecordSeparator = '\u001E';
    private const char UnitSeparator = '\u001F';
    private const char RecordSeparatorSymbol = '␞';
    private const char UnitSeparatorSymbol = '␟';

    /// <summary>Null or empty text writes nothing, not even the tag.</summary>
    public static void WriteField(AnnotationWriter writer, uint tag, string value)
    {
        if (string.IsNullOrEmpty(value)) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(value);
    }

    public static void WriteField(AnnotationWriter writer, uint tag, int? value)
    {
        if (value == null) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(value.Value);
    }

    public static void WriteField(AnnotationWriter writer, uint tag, ushort? value)
    {
        if (value == null) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(value.Value);
    }

    public static void WriteField(AnnotationWriter writer, uint tag, double? value)
    {
        if (value == null) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(value.Value);
    }

    /// <summary>A bool is always written, false included.</summary>
    public static void WriteField(AnnotationWriter writer, uint tag, bool value)
    {
        writer.Write(new FixedUInt(tag));
        writer.Write(value);
    }

    public static void WriteField(AnnotationWriter writer, uint tag, FixedUInt value)
    {
        writer.Write(new FixedUInt(tag));
        writer.Write(value);
    }

    /// <summary>Writes Min then Max, the order in which the readers take them.</summary>
    public static void WriteField(AnnotationWriter writer, uint tag, ValueRange<double> value)
    {
        if (value == null) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(value.Min);
        writer.Write(value.Max);
    }

    public static void WriteField(AnnotationWriter writer, uint tag, Dictionary<string, string> value)
    {
        if (value == null || value.Count == 0) return;
        writer.Write(new FixedUInt(tag));
        writer.Write(string.Join(RecordSeparatorSymbol.ToString(), value.Select(pair => pair.Key + UnitSeparatorSymbol + pair.Value)));
    }

    /// <summary>Reads the attribute text of a version 3 block ("key␟value␞key␟value").</summary>
    public static Dictionary<string, string> ParseKeyValuePairs(string contents) => Parse(contents, RecordSeparatorSymbol, UnitSeparatorSymbol);

    /// <summary>Reads the attribute text of a version 2 block, separated by U+001E and U+001F.</summary>
    public static Dictionary<string, string> ParseControlPairs(string contents) => Parse(contents, RecordSeparator, UnitSeparator);

    /// <summary>
    /// Entries that do not split into exactly one key and one value are dropped; a repeated key
    /// fails the read.
    /// </summary>
    private static Dictionary<string, string> Parse(string contents, char record, char unit)
    {
        if (string.IsNullOrEmpty(contents)) return new Dictionary<string, string>();
        return contents.Split(record)
            .Select(entry => entry.Split(unit))
            .Where(parts => parts.Length == 2)
            .ToDictionary(parts => parts[0], parts => parts[1]);
    }
}
