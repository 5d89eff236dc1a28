/*
 * Wraps one AnalysisSession that either writes to a file path or writes to a caller's stream, and
 * hands out the helper objects that read and export its data. Both constructors build the session
 * first, then configure it, then create the PropertyExporter over the configured session.
 * Initialize opens the session's index, and Shutdown closes it and disposes the session. The
 * channel and quant-channel getters each reuse one lazily built instance, so every call repoints
 * that same object.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.IO;
using System.Threading;

internal sealed class ConversionSession : IChannelBank, ILifecycle, IDisposable
{
    private readonly PropertyExporter _exporter;
    private DetectorAnalysisStep _analysis;
    private QuanAnalyzer _spectrum;
    private AnalysisSession _session;

    public ConversionSession(string path, string outputPath, Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options, bool isReady = false)
    {
        _session = new AnalysisSession(path, outputPath);
        Configure(progress, cancellationToken, options, isReady);
        _exporter = new PropertyExporter(_session);
    }

    public ConversionSession(string path, Stream output, Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options, bool isReady = false)
    {
        _session = new AnalysisSession(path, output);
        Configure(progress, cancellationToken, options, isReady);
        _exporter = new PropertyExporter(_session);
    }

    /// <summary>
    /// Order matters here: the settings built from options are stored on the index first, then read
    /// back, so the writer's m/z, retention-time and chromatogram-precision values come from the
    /// stored AnalysisSettings.
    /// </summary>
    private void Configure(Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options, bool isReady)
    {
        _session.SetProgress(new ProgressTracker(progress, cancellationToken));
        _session.SetIsReady(isReady);
        _session.GetIndex().SetSettings(new AnalysisSettings(options));
        AnalysisSettings settings = _session.GetIndex().GetSettings();
        _session.GetWriter().SetMzAccuracyPower(settings.GetMzAccuracyPower());
        _session.GetWriter().SetRtAccuracyPower(settings.GetRtAccuracyPower());
        _session.GetWriter().SetUseSpecifiedChromatogramIntensityPrecision(settings.GetUseSpecifiedChromatogramIntensityPrecision());
    }

    public DetectorAnalysisStep GetAnalysis()
    {
        return _analysis ??= new DetectorAnalysisStep(_session);
    }

    public QuanAnalyzer GetSpectrum()
    {
        return _spectrum ??= new QuanAnalyzer(_session);
    }

    /// <summary>
    /// The channel count is kept as the progress tracker's denominator, and SetActiveChannel
    /// overwrites that same value.
    /// </summary>
    public int ChannelCount()
    {
        return _session.GetProgress().GetDenominator();
    }

    public void SetActiveChannel(int value)
    {
        _session.GetProgress().SetDenominator(value);
    }

    public void Initialize()
    {
        _session.GetProgress().Report(0f);
        _session.GetIndex().Open();
    }

    public void Shutdown()
    {
        _session.GetIndex().Close();
        _session.Dispose();
        _session.GetProgress().Report(100f);
    }

    /// <summary>
    /// The reported step is index - 1, so index 1 reports step 0; the single exporter is reused for
    /// every index, with only its phase changed.
    /// </summary>
    public IRegionBounds GetRegionBounds(int index)
    {
        _exporter.SetPhase(index);
        _session.GetProgress().SetReportedStep(index - 1);
        return _exporter;
    }

    /// <summary>
    /// Each call moves the one cached DetectorAnalysisStep to the new index, so a channel returned
    /// earlier now points at this index too.
    /// </summary>
    public IChannel GetChannel(int index)
    {
        GetAnalysis().SetIndex(index);
        return GetAnalysis();
    }

    public IQuantChannel GetQuantChannel(int index)
    {
        GetSpectrum().SetIndex(index);
        return GetSpectrum();
    }

    public void Dispose()
    {
        _session.Dispose();
    }
}
