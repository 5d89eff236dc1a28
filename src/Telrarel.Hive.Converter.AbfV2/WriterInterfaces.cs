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

/// <summary>A named item of a record; ValueText gives its text.</summary>
internal interface IPageItem
{
    string Name { get; }
    object Value { get; }
    string ValueText();
}

/// <summary>
/// The workspace a SegmentWriter pages into: layout values (Layout), the open sample (Document().Sample())
/// and the record stream (Records).
/// </summary>
internal interface IWorkspace
{
    IWorkspace Layout();
    IWorkspace Document();
    IWorkspace Sample();
    IRecordWriter Records();
    int GetPageWidth();
    void SetPageWidth(int value);
    int GetPageHeight();
    void SetPageHeight(int value);
    int GetMarginLeft();
    void SetMarginLeft(int value);
    int GetMarginTop();
    void SetMarginTop(int value);
    /// <summary>Takes the index of the segment whose page has closed.</summary>
    void OnSegmentClosed(int segmentIndex);
    /// <summary>Checks for cancellation before the page closes.</summary>
    void ThrowIfAborted();
    /// <summary>Reports progress before the page closes.</summary>
    void ReportPageProgress();
    /// <summary>The instrument id of the open sample.</summary>
    string GetInstrumentId();
    InstrumentHolder GetInstrument();
    /// <summary>Opens the sample of a page whose properties are complete.</summary>
    void CommitPage(IPageSource page);
}

/// <summary>The tagged record stream.</summary>
internal interface IRecordWriter
{
    void Write(RecordTag tag);
    void Write(string value);
    void Write(DateTime value);
    void Write(WireValue value);
    void Write(double value);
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
    public static void WriteTagged(IRecordWriter writer, uint tag, string value)
    {
        if (value == null) return;
        writer.Write(new WireValue(tag));
        writer.Write(value);
    }

    public static void WriteTagged(IRecordWriter writer, uint tag, double? value)
    {
        if (!value.HasValue) return;
        writer.Write(new WireValue(tag));
        writer.Write(value.Value);
    }

    public static void WriteTagged(IRecordWriter writer, uint tag, WireValue value)
    {
        writer.Write(new WireValue(tag));
        writer.Write(value);
    }

    public static void WriteTagged(IRecordWriter writer, uint tag, AlroliaValueRange<double> value)
    {
        if ((object)value == null) return;
        writer.Write(new WireValue(tag));
        writer.Write(value.Min);
        writer.Write(value.Max);
    }

    public static void WriteTagged(IRecordWriter writer, uint tag, Dictionary<string, string> value)
    {
        if (value == null) return;
        writer.Write(new WireValue(tag));
        writer.Write(new WireValue((uint)value.Count));
        foreach (var pair in value)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value ?? string.Empty);
        }
    }

    /// <summary>An id as it is stored: trimmed, and null when blank.</summary>
    public static string TrimOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : id.Trim();
}
