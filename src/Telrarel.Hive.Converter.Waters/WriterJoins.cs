// Members that this copy of the Hive writer calls under names its classes do not hold. Each one
// joins the caller to the member of the same role that the class has (same type, same field);
// HiveSaver.Open/Close and the chunk-writer store run the writer's own header, index and
// table-of-contents writers in the order the file needs them.
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed partial class HiveSaver
{
    /// <summary>Writes the file header; the one entry (chunk writer) of the file starts after it.</summary>
    internal void Open()
    {
        WriteFileHeader();
        SetCurrentEntry(new ChunkWriter(Writer, GetFileBytes()));
        GetEntries().Add(GetCurrentEntry());
    }

    /// <summary>Writes the table of contents and the timing index after the last entry.</summary>
    internal void Close() => WriteContents();

    internal AnalysisSettings GetSettings() => GetContentInfo();

    internal void SetSettings(AnalysisSettings settings) => SetContentInfo(settings);

    internal ChunkWriter GetChunkWriter() => GetCurrentEntry();

    internal ChunkWriter GetWriter() => GetCurrentEntry();

    internal ChunkWriter Store() => GetCurrentEntry();
}

internal sealed partial class AnalysisSettings
{
    internal ushort GetSpectrumFormat() => GetMsIntensityAccuracyPower();

    internal ushort GetSampleFormat() => GetDadIntensityAccuracyPower();
}

internal sealed partial class ChunkWriter
{
    /// <summary>Writes the spectrum index groups of the entry.</summary>
    public void Commit() => WriteAllRecords();

    /// <summary>Writes the block index of the entry.</summary>
    public void Close() => WriteBlockIndex();

    public string GetContent() => BuildSignature();

    public Sample GetSample() => GetHeader();

    public List<Session> GetSessions() => GetRecords();

    public void WriteSpectrum(Session session, double[] x, double[] y, ushort decimals, PeakSummary summary) => WriteTaggedRecord(session, x, y, decimals, summary);

    public void WriteSamples(Session session, double[] y, ushort decimals) => WriteSmallRecord(session, y, decimals);

    public void WriteCalibration(Session session, double[] x, double[] y, ushort decimals, bool isFloatValues) => WriteFlaggedRecord(session, x, y, decimals, isFloatValues);

    public void WriteIndexedSegments(Session session, int[] a, double[] b, double[] c, ushort decimals) => WriteIndexedRecord(session, a, b, c, decimals);

    public void WriteSegments(Session session, double[] values, double[] calibration, ushort decimals) => WriteSimpleRecord(session, values, calibration, decimals);
}

internal sealed partial class ResultDispatcher
{
    /// <summary>A spectrum block dispatches to its detector settings, a chromatogram block to its analysis options.</summary>
    public void SetEnabled(bool value) => SetUseFallback(value);

    public void SetDetectorSettings(DetectorSettings value) => SetPrimaryTarget(value);

    public bool IsChromatogram() => !GetUseFallback();

    public DetectorSettings GetHeader() => GetPrimaryTarget();

    public AlroliaAnalysisOptions GetChromatogramHeader() => GetFallbackTarget() ?? SetAndGet(new AlroliaAnalysisOptions());

    public void WriteTo(CompressedHiveWriter writer) => Dispatch(writer);

    private AlroliaAnalysisOptions SetAndGet(AlroliaAnalysisOptions value)
    {
        SetFallbackTarget(value);
        return value;
    }
}

internal sealed partial class AlroliaAnalysisOptions
{
    public AlroliaQuanAnalysisTypes GetChromatogramType() => GetQuanAnalysisType();
}

internal sealed partial class DetectorSettings
{
    public AlroliaDetectorTypes GetIndex() => DetectorType();

    public int GetScanFunction() => Entries().Count;

    public int GetChannel() => Channels().Count;

    public Dictionary<string, string> GetMetadata() => Metadata();

    /// <summary>A function's header holds no retention time, duration, start time or set values (its scans hold their times): each stays unset.</summary>
    public double? GetRetentionTime() => null;

    public AlroliaDetectorTypes GetSet1() => DetectorType();

    public double? GetSet1Duration() => null;

    public double? GetObservationStartTime() => null;

    public double? GetSet2() => null;

    public double? GetSet3() => null;
}

internal sealed partial class AnalysisOptions
{
    public int GetIndex() => TrackCount();

    public int? GetParentIndex() => StartOffset();

    public void SetChildIndices(int[] value) => SetChannelIndices(value);

    public AlroliaValueRange<double> GetRange() => AmplitudeRange();

    public AlroliaValueRange<double> GetIsolationRange() => FrequencyRange();

    public void SetIsolationRange(AlroliaValueRange<double> value) => SetFrequencyRange(value);

    public void SetTargetMass(double? value) => SetMidpoint(value);

    public ChannelInfo GetChannelInfo() => Target();

    public void SetChannelInfo(ChannelInfo value) => SetTarget(value);

    public int GetChannelIndex() => Level();

    public void SetChannelIndex(int value) => SetLevel(value);

    public void WriteTo(CompressedHiveWriter writer) => Write(writer);

    public ushort? GetPackedDataFormatCode() => ThresholdCode();

    public double? GetPackedDataAppendix() => Ratio();

    public double? GetAxisTime1() => LowerBound();

    public double GetAxisTime2() => WeightX();

    public double GetAxisTime3() => WeightY();
}

internal sealed partial class ChannelInfo
{
    public void SetIndex(int value) => SetOffset(value);

    public void SetScanIndices(int[] value) => SetCodes(value);

    public SignalSettings GetSettings() => GetSource();

    public void SetSettingsIndex(int value) => SetLevel(value);
}

internal sealed partial class Sample
{
    public long GetDataTypeId() => GetTimestamp();

    public HeaderMetadata GetContent() => GetDetails();
}

internal sealed partial class HeaderMetadata
{
    public bool IsLocalEpochTime() => GetRecordedAt()?.Kind == DateTimeKind.Local;

    public bool IsUniversalSampleIndex() => GetRecordedAt()?.Kind == DateTimeKind.Utc;

    public string GetInletAnalysisMethod() => GetDescription();

    public DateTime? GetVendorWriteTimestamp() => GetRecordedAt();
}

internal sealed partial class SignalSettings
{
    /// <summary>A ratio (collision energy) is kept as the nested record's measure.</summary>
    private void InitializeInnerBlock(AnalysisOptions options)
    {
        if (options.Ratio().HasValue)
        {
            var record = new NestedRecord();
            record.SetMeasure(options.Ratio());
            SetInnerBlock(record);
        }
    }

    /// <summary>An isolation window (precursor) becomes the extension record.</summary>
    private void InitializeExtension(AnalysisOptions options)
    {
        if (options.FrequencyRange() != null || options.Midpoint().HasValue)
        {
            var record = new ChildRecord();
            record.SetKind(RangeKind.Full);
            record.SetThreshold(options.Midpoint());
            record.SetPrimaryRange(options.FrequencyRange());
            SetExtension(record);
        }
    }
}

internal sealed partial class QuanAnalyzer
{
    /// <summary>A chromatogram block described by this channel's detector type, quan type and labels.</summary>
    private SessionState CreateSessionState()
    {
        var state = new SessionState();
        AlroliaAnalysisOptions options = state.GetScanData().GetChromatogramHeader();
        options.SetDetectorType((Telrarel.ALROLIA.Common.AlroliaDetectorTypes)DetectorType());
        options.SetQuanAnalysisType(QuanAnalysisType());
        var properties = new Dictionary<string, string>();
        foreach (INamed label in Labels())
        {
            properties[label.DisplayName()] = label.ValueText();
        }
        options.SetProperties(properties);
        return state;
    }
}
