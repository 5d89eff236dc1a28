using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the WIFF reader: holds the file writer (rd/rc), the source path (qn), the detector counts of the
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
    protected string qn;

    /// <summary>
    /// True once the reader has been disposed.
    /// </summary>
    protected bool rb;

    /// <summary>
    /// Reads the file at path and writes all its samples.
    /// </summary>
    public abstract void __n5af921f6259617320314baac(string path);

    internal void rd(AlroliaFileWriter fileWriter) => _fileWriter = fileWriter;
    internal AlroliaFileWriter rc() => _fileWriter;
    internal AlroliaConversionResultDetail sf() => _fileWriter.GetResult();
    internal void sm() => _fileWriter.ThrowIfCanceled();

    private RawDataConversionOptionsAbs Options => _fileWriter.GetOptions();
    private bool Wants(AlroliaAnalysisTypes type) => (Options.DesiredAnalysisType & type) != 0;

    /// <summary>MS (qualitative) spectra are read.</summary>
    internal bool re() => Wants(AlroliaAnalysisTypes.Qual);
    /// <summary>SIM/MRM chromatograms (quantitative analyses) are read.</summary>
    internal bool rg() => Wants(AlroliaAnalysisTypes.Quan);
    internal bool ri() => Wants(AlroliaAnalysisTypes.DAD);
    internal bool rk() => Wants(AlroliaAnalysisTypes.Analog);
    internal bool rm() => (Options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SIM) != 0;
    internal bool ro() => (Options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SRM) != 0;
    /// <summary>Neither DAD nor analog channels are asked for.</summary>
    internal bool ry() => !ri() && !rk();
    internal bool sb() => _dadChannels > 0;
    internal bool sc() => _analogChannels > 0;
    internal bool sg() => Options.KeepProfileSpectra;
    internal bool sh() => Options.KeepOnlyMs1Spectra;

    internal int rq() => _spectrumDetectors;
    internal void rr(int count) => _spectrumDetectors = count;
    internal int rs() => _chromatogramDetectors;
    internal void rt(int count) => _chromatogramDetectors = count;
    internal void rv(int count) => _dadChannels = count;
    internal int rw() => _analogChannels;
    internal void rx(int count) => _analogChannels = count;

    /// <summary>
    /// Declares the detectors counted for the sample on its writer.
    /// </summary>
    internal void sn(AlroliaSampleWriter sampleWriter) => sampleWriter.__n32cb5d9184459823a3d1ca5a(_spectrumDetectors + _chromatogramDetectors + _dadChannels + _analogChannels);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) => rb = true;
}
