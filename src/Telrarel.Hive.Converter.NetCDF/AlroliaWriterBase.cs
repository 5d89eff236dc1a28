using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the importers that read a source file into a Conversion: it holds the source path, the
/// conversion, and the counts and analysis choices that the conversion options allow.
/// </summary>
internal abstract class AlroliaWriterBase : IDisposable
{
    private Conversion _conversion;
    private int _qualAnalysisCount;
    private int _scanCount;

    internal string FilePath { get; set; }

    internal Conversion GetConversion() => _conversion;
    internal void SetConversion(Conversion conversion) => _conversion = conversion;

    public abstract void Import(string path);

    private bool Wants(AlroliaAnalysisTypes type) => (_conversion.GetOptions().DesiredAnalysisType & type) != 0;

    /// <summary>
    /// True when the options ask for qualitative (MS scan) analyses.
    /// </summary>
    internal bool PrepareQualAnalyses() => Wants(AlroliaAnalysisTypes.Qual);

    /// <summary>
    /// True when the options ask for PDA (DAD) scan detectors.
    /// </summary>
    internal bool PrepareScans() => Wants(AlroliaAnalysisTypes.DAD);

    internal bool SkipScans() => !PrepareScans();

    internal bool PrepareSupplementalDetectors() => PrepareScans();

    internal void SetQualAnalysisCount(int count) => _qualAnalysisCount = count;

    internal void SetScanCount(int count) => _scanCount = count;

    internal bool IncludeQualAnalyses() => PrepareQualAnalyses() && _qualAnalysisCount > 0;

    /// <summary>
    /// When the options leave out every analysis the file holds, the device still gets one empty detector.
    /// </summary>
    internal bool IncludeBlankDetector() => !PrepareQualAnalyses() && _scanCount == 0;

    internal bool HasSupplementalDetectors() => _scanCount > 0;

    /// <summary>
    /// Hands the detector counts to the device, which sizes its measurement from them.
    /// </summary>
    internal void WriteDeviceDetails(DeviceComponentBase device) => device.SetCounts(_qualAnalysisCount, _scanCount);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }
}
