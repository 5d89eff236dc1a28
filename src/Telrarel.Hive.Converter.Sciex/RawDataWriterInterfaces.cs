using Telrarel.ALROLIA.Common;

/// <summary>
/// Begin/end bracket of a written record (file, sample, experiment, spectrum, detector).
/// </summary>
internal interface IWriteSession
{
    void BeginExperiment();
    void EndExperiment();
}

/// <summary>
/// A record whose set values are committed by FlushRecordCache.
/// </summary>
internal interface IRecordWriter
{
    void FlushRecordCache();
}

/// <summary>
/// A sample (sample spot) record and its properties.
/// </summary>
internal interface ISampleWriter : IWriteSession, IRecordWriter
{
    void SetProperty(string key, object value);
}

/// <summary>
/// Metadata (named values) of a record.
/// </summary>
internal interface IMetadataWriter
{
    void SetProperty(string key, object value);
}

/// <summary>
/// An MS experiment (detector) record whose cycles are spectra.
/// </summary>
internal interface IExperimentWriter : IWriteSession, IRecordWriter
{
    void SetDetectorType(AlroliaDetectorTypes detectorType);
    void SetSpectrumCount(uint value);
    void SetOutputTag(string value);
    ISpectrumWriter BeginCycle(uint cycleIndex);
}

/// <summary>
/// One spectrum of an experiment.
/// </summary>
internal interface ISpectrumWriter : IWriteSession, IRecordWriter
{
    void SetMsLevel(ushort msLevel);
    void SetPolarity(AlroliaPolarityTypes polarity);
    void SetRetentionTime(double retentionTime);
    void SetCollisionEnergy(double collisionEnergy);
    void SetPrecursorMz(double precursorMz);
    void SetIsolationWindow(AlroliaValueRange<double> window);
    void SetIsProfile(bool isProfile);
    void WriteSpectrumData(double[] xValues, double[] yValues, bool isProfile);
    void WriteProfileData(double[] xValues, double[] yValues);
}

/// <summary>
/// A non-MS (e.g. UV) detector record.
/// </summary>
internal interface IDetectorWriter : IWriteSession, IRecordWriter
{
    void SetDetectorType(AlroliaDetectorTypes detectorType);
    void SetQuanAnalysisType(AlroliaQuanAnalysisTypes quanAnalysisType);
}

/// <summary>
/// The output of a WIFF2 conversion: samples, their experiments and detectors, progress, options and
/// cancellation.
/// </summary>
internal interface IRawDataWriter
{
    RawDataConversionOptionsAbs GetOptions();
    void ThrowIfCanceled();
    void SetProgressBarMaxValue(int maxValue);
    ISampleWriter CreateAppendSampleSpotInformationRecord(int sampleIndex);
    IExperimentWriter CreateExperimentWriter(int chromatogramIndex);
    IDetectorWriter CreateDetectorWriter(int chromatogramIndex);
    void AddTotalIonChromatogram(int msLevel);
    void WriteTotalIonChromatograms();
}

internal static class KnownPropertyWriter
{
    internal static void SetProperty(ISampleWriter writer, string key, object value) => writer.SetProperty(key, value);
}
