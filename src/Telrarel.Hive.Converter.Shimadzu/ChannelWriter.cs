using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

/// <summary>
/// The writer calls the builder makes on a channel (chromatogram, spectrum set or PDA set), besides
/// the settings of ChartSource and ChromatogramWriter. Implemented by Telrarel.Hive.Converter.Base.HiveChannel.
/// </summary>
internal interface ChannelWriter
{
    void Initialize();
    void InitializeHeader();
    void Complete();
    void SetMassChromatogramType();
    void SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes type);
    void SetData(string tag, object value);
    void UpdateMetadata(string key, object value);
    void SetOrdinal(uint ordinal);
    void SetScanRange(AlroliaValueRange<double> range);
    void SetPointCount(uint count);
    void BeginUpdate();
    /// <summary>Times in ms.</summary>
    void SetValues(double[] times, double[] intensities);
    void EndUpdate();
    void BeginDataSet();
    /// <summary>Times in minutes.</summary>
    void SetChromatogram(double[] times, double[] intensities);
    void EndDataSet();
    SpectrumRecord GetSpectrum(uint number);
    Telrarel.Hive.Converter.Base.ScanWriter AppendBlankScan(uint scanNumber);
}
