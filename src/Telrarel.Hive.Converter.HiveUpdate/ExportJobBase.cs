using System;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter.Core;

/// <summary>
/// The base of an export job: it holds the export context (the writer), takes the output options from the
/// conversion options and runs the job's ExportFile on the source.
/// </summary>
internal abstract class ExportJobBase : IDisposable
{
    protected bool _isOutQualData;
    protected bool _isOutQuanData;
    protected bool _isOutDadData;
    protected bool _isOutAnalogData;
    protected int _qualPreviewCount;
    protected int _quanPreviewCount;
    protected int _dadPreviewCount;
    protected int _analogPreviewCount;
    private int[] _writtenPreviewCounts = new int[4];
    private int _processedMeasurements;

    public ExportContext Settings { get; protected set; }

    public ExportContext Writer => Settings;

    public string InputFilePath { get; protected set; }

    public bool IsCreateQualPreview { get; set; }

    public bool IsCreateQuanPreview { get; set; }

    public bool IsCreateDADPreview { get; set; }

    public bool IsCreateAnalogPreview { get; set; }

    /// <summary>Only MS level 1 spectra are written (the MS1-only option).</summary>
    public bool IsOutQualDataAllFragmentorMSLevelOfSpectrum { get; set; }

    public bool IsOutputSimData { get; set; }

    public bool IsOutputMrmData { get; set; }

    /// <summary>The profile points of centroid spectra are written too (the profile option).</summary>
    public bool IsQuanCentroid { get; set; }

    public abstract void ExportFile(string hiveFilePath);

    /// <summary>
    /// Takes the output flags from the options; a preview (collection count) is made of each kind that is written.
    /// </summary>
    public void CheckAndBeginUpdate(RawDataConversionOptionsAbs options)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        IsCreateQualPreview = _isOutQualData = (options.DesiredAnalysisType & AlroliaAnalysisTypes.Qual) != 0;
        IsCreateQuanPreview = _isOutQuanData = (options.DesiredAnalysisType & AlroliaAnalysisTypes.Quan) != 0;
        IsCreateDADPreview = _isOutDadData = (options.DesiredAnalysisType & AlroliaAnalysisTypes.DAD) != 0;
        IsCreateAnalogPreview = _isOutAnalogData = (options.DesiredAnalysisType & AlroliaAnalysisTypes.Analog) != 0;
        IsOutQualDataAllFragmentorMSLevelOfSpectrum = options.KeepOnlyMs1Spectra;
        IsOutputSimData = (options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SIM) != 0;
        IsOutputMrmData = (options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SRM) != 0;
        IsQuanCentroid = options.KeepProfileSpectra;
        _processedMeasurements = 0;
    }

    public void Update(string script)
    {
        ExportFile(script);
    }

    public AlroliaConversionResultDetail GetResult()
    {
        return Settings.Hmd.Result;
    }

    protected void IncrementProcessedMeasurements()
    {
        _processedMeasurements++;
        Settings.Hmd.ReportProgress((float)_processedMeasurements / Math.Max(1, Writer.MeasurementCount));
    }

    /// <summary>
    /// Writes the measurement's collection counts: what the preview counters gained since the last measurement.
    /// </summary>
    protected void AddCollectionCount(SampleWriter measurement)
    {
        int[] counts = { _qualPreviewCount, _quanPreviewCount, _dadPreviewCount, _analogPreviewCount };
        bool[] flags = { IsCreateQualPreview, IsCreateQuanPreview, IsCreateDADPreview, IsCreateAnalogPreview };
        string[] tags = { AlroliaFileTags.QUAL_ANALYSIS_COUNT, AlroliaFileTags.QUAN_ANALYSIS_COUNT, AlroliaFileTags.DAD_ANALYSIS_COUNT, AlroliaFileTags.ANALOG_ANALYSIS_COUNT };
        for (var i = 0; i < counts.Length; i++)
        {
            if (flags[i])
            {
                _ = measurement.WriteItem(tags[i], counts[i] - _writtenPreviewCounts[i]);
            }
        }

        _writtenPreviewCounts = counts;
    }

    /// <summary>
    /// Releases the context; its owner disposes it.
    /// </summary>
    public void Dispose()
    {
        Settings = null;
    }
}
