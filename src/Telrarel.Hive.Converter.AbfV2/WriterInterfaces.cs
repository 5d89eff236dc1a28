using System;
using System.Collections.Generic;
using System.IO;
using Telrarel.ALROLIA.Common;

/// <summary>The document (one .hmd file) that RawObjectWriter fills: data sets and their volumes.</summary>
internal interface IDocumentWriter
{
    RawDataConversionOptionsAbs Options { get; }
    void ThrowIfAborted();
    void BeginUpdate();
    void EndUpdate();
    void SetNumberOfSets(int count);
    IMeasurementWriter GetDataSet(int index);
    QualitativeVolumeWriter GetQualitativeVolume(int number);
    QuantitativeVolumeWriter GetQuantitativeVolume(int number);
}

/// <summary>One data set (measurement): a page of property items, then its volumes.</summary>
internal interface IMeasurementWriter : IPageSource, IPageRenderer
{
    void CommitProperties();
}

/// <summary>A record holding named items.</summary>
internal interface IPageSource
{
    List<IPageItem> Items { get; }
    void AddItem(IPageItem item);
}

internal interface IPageRenderer
{
    void BeginPage();
    void EndPage();
}

/// <summary>A named item of a record; the obfuscated member gives its text.</summary>
internal interface IPageItem
{
    string Name { get; }
    object Value { get; }
    string __n9d3f37284314fc83544fec56();
}

/// <summary>
/// The workspace a SegmentWriter pages into: layout values (awg), the open sample (aws().amm()) and
/// the record stream (awu).
/// </summary>
internal interface IWorkspace
{
    IWorkspace awg();
    IWorkspace aws();
    IWorkspace amm();
    IRecordWriter awu();
    int azb();
    void azc(int value);
    int azd();
    void aze(int value);
    int azf();
    void azg(int value);
    int azh();
    void azi(int value);
    /// <summary>Takes the index of the segment whose page has closed.</summary>
    void azs(int segmentIndex);
    /// <summary>Checks for cancellation before the page closes.</summary>
    void beg();
    /// <summary>Reports progress before the page closes.</summary>
    void bef();
    /// <summary>The instrument id of the open sample.</summary>
    string bei();
    InstrumentHolder bdm();
    /// <summary>Opens the sample of a page whose properties are complete.</summary>
    void CommitPage(IPageSource page);
}

/// <summary>The tagged record stream.</summary>
internal interface IRecordWriter
{
    void abb(RecordTag tag);
    void abb(string value);
    void abb(DateTime value);
    void abb(WireValue value);
    void abb(double value);
}

internal enum RecordTag : ushort
{
    PageBegin = 1,
    PageEnd,
    InstrumentBegin,
    InstrumentEnd,
    ValueRecordBegin,
    ValueRecordEnd,
}

internal enum MeasurementKind : byte
{
}

/// <summary>An unsigned value of the record stream (a field tag or a code).</summary>
internal readonly struct WireValue
{
    public WireValue(uint value)
    {
        this.Value = value;
    }

    public uint Value { get; }
}

/// <summary>Tagged fields of the record stream: the tag, then the value; a missing value writes nothing.</summary>
internal static class BinaryHelpers
{
    public static void mj(IRecordWriter writer, uint tag, string value)
    {
        if (value == null) return;
        writer.abb(new WireValue(tag));
        writer.abb(value);
    }

    public static void mj(IRecordWriter writer, uint tag, double? value)
    {
        if (!value.HasValue) return;
        writer.abb(new WireValue(tag));
        writer.abb(value.Value);
    }

    public static void mj(IRecordWriter writer, uint tag, WireValue value)
    {
        writer.abb(new WireValue(tag));
        writer.abb(value);
    }

    public static void mj(IRecordWriter writer, uint tag, AlroliaValueRange<double> value)
    {
        if ((object)value == null) return;
        writer.abb(new WireValue(tag));
        writer.abb(value.Min);
        writer.abb(value.Max);
    }

    public static void mj(IRecordWriter writer, uint tag, Dictionary<string, string> value)
    {
        if (value == null) return;
        writer.abb(new WireValue(tag));
        writer.abb(new WireValue((uint)value.Count));
        foreach (var pair in value)
        {
            writer.abb(pair.Key);
            writer.abb(pair.Value ?? string.Empty);
        }
    }

    /// <summary>An id as it is stored: trimmed, and null when blank.</summary>
    public static string mn(string id) => string.IsNullOrWhiteSpace(id) ? null : id.Trim();
}
