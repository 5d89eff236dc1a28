using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the WIFF2 reader: holds the writer and answers the option questions the reader asks.
/// </summary>
internal abstract class DataWriterBase : IDisposable
{
    protected string _absolutePathToWiffFile;
    private IRawDataWriter _dataWriter;
    private bool _idaToFt;

    internal IRawDataWriter GetDataWriter() => _dataWriter;
    internal void SetDataWriter(IRawDataWriter dataWriter) => _dataWriter = dataWriter;

    public abstract void WriteData(string path);

    private RawDataConversionOptionsAbs Options => _dataWriter.GetOptions();

    protected void ThrowIfCanceled() => _dataWriter.ThrowIfCanceled();

    /// <summary>
    /// MS experiments are read when the options ask for qualitative (MS) analyses.
    /// </summary>
    protected bool IsTargetExperiment() => (Options.DesiredAnalysisType & AlroliaAnalysisTypes.Qual) != 0;

    protected bool IsMs1Mode() => IsTargetExperiment();

    protected bool IsMs1OnlyMode() => Options.KeepOnlyMs1Spectra;

    protected bool IsProfileOutputEnabled() => Options.KeepProfileSpectra;

    /// <summary>
    /// IDA-to-FT output (no extra chromatogram and spectrum files); no option of this build sets it.
    /// </summary>
    protected bool IsIdaToFtFlag() => _idaToFt;

    /// <summary>
    /// Experiments are plain records here; nothing is held open per experiment.
    /// </summary>
    protected void ReleaseExperiment() { }

    /// <summary>
    /// Asks for a TIC of the given MS level, built from the spectra written for the sample.
    /// </summary>
    protected void AddChromatogramDataList(int msLevel) => _dataWriter.AddTotalIonChromatogram(msLevel);

    /// <summary>
    /// Asks for the total ion chromatogram over all spectra of the sample (level 0).
    /// </summary>
    protected void AddTicChromatogramModeChromatogram(ISampleWriter sampleWriter) => _dataWriter.AddTotalIonChromatogram(0);

    /// <summary>
    /// Writes the requested TICs of the sample.
    /// </summary>
    protected void WriteChromatogramFile() => _dataWriter.WriteTotalIonChromatograms();

    /// <summary>
    /// Spectra are already written one by one as the experiment writer ends each cycle.
    /// </summary>
    protected void WriteSpectrumFile() { }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }
}
