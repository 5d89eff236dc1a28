using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the WIFF reader: holds the file writer, the source path, the detector counts of the
/// sample being prepared and answers the option questions the reader asks.
/// </summary>
internal abstract class SampleProcessorBase : IDisposable
{
    private AlroliaFileWriter _fileWriter;
    private int _spectrumDetectors;
    private int _chromatogramDetectors;
    private int _dadChannels;
    private int _analogChannels;

    /// <summary>
    /// The absolute path of the .wiff file being read.
    /// </summary>
    protected string _absolutePathToWiffFile;

    /// <summary>
    /// True once the reader has been disposed.
    /// </summary>
    protected bool _disposed;

    /// <summary>
    /// Reads the file at path and writes all its samples.
    /// </summary>
    public abstract void WriteData(string path);

    internal void SetFileWriter(AlroliaFileWriter fileWriter) => _fileWriter = fileWriter;
    internal AlroliaFileWriter GetFileWriter() => _fileWriter;
    internal AlroliaConversionResultDetail GetResult() => _fileWriter.GetResult();
    internal void ThrowIfCanceled() => _fileWriter.ThrowIfCanceled();

    private RawDataConversionOptionsAbs Options => _fileWriter.GetOptions();
    private bool Wants(AlroliaAnalysisTypes type) => (Options.DesiredAnalysisType & type) != 0;

    /// <summary>MS (qualitative) spectra are read.</summary>
    internal bool IsTargetExperiment() => Wants(AlroliaAnalysisTypes.Qual);
    /// <summary>SIM/MRM chromatograms (quantitative analyses) are read.</summary>
    internal bool IsQuanRequested() => Wants(AlroliaAnalysisTypes.Quan);
    internal bool IsDadRequested() => Wants(AlroliaAnalysisTypes.DAD);
    internal bool IsAnalogRequested() => Wants(AlroliaAnalysisTypes.Analog);
    internal bool IsSimRequested() => (Options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SIM) != 0;
    internal bool IsSrmRequested() => (Options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SRM) != 0;
    /// <summary>Neither DAD nor analog channels are asked for.</summary>
    internal bool IsNeitherDadNorAnalogRequested() => !IsDadRequested() && !IsAnalogRequested();
    internal bool HasDadChannels() => _dadChannels > 0;
    internal bool HasAnalogChannels() => _analogChannels > 0;
    internal bool IsProfileOutputEnabled() => Options.KeepProfileSpectra;
    internal bool IsMs1OnlyMode() => Options.KeepOnlyMs1Spectra;

    internal int GetSpectrumDetectorCount() => _spectrumDetectors;
    internal void SetSpectrumDetectorCount(int count) => _spectrumDetectors = count;
    internal int GetChromatogramDetectorCount() => _chromatogramDetectors;
    internal void SetChromatogramDetectorCount(int count) => _chromatogramDetectors = count;
    internal void SetDadChannelCount(int count) => _dadChannels = count;
    internal int GetAnalogChannelCount() => _analogChannels;
    internal void SetAnalogChannelCount(int count) => _analogChannels = count;

    /// <summary>
    /// Declares the detectors counted for the sample on its writer.
    /// </summary>
    internal void DeclareDetectorCount(AlroliaSampleWriter sampleWriter) => sampleWriter.SetDetectorCount(_spectrumDetectors + _chromatogramDetectors + _dadChannels + _analogChannels);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) => _disposed = true;
}
