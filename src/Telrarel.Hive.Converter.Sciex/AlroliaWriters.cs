using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// A writer that takes named values: the same SetProperty as the WIFF2 reader's IMetadataWriter.
/// </summary>
internal interface IMetadataTarget : IMetadataWriter
{
}

internal static class MetadataHelper
{
    /// <summary>
    /// Sets a named value on the writer; a null value is not written.
    /// </summary>
    internal static void SetProperty(IMetadataTarget target, string key, string value)
    {
        if (value != null) target.SetProperty(key, value);
    }

    internal static void SetProperty<T>(IMetadataTarget target, string key, T? value) where T : struct
    {
        if (value.HasValue) target.SetProperty(key, value.Value);
    }
}

/// <summary>
/// The WIFF reader's names for the writer records of the WIFF2 reader (IWriteSession, IRecordWriter):
/// begin, end and commit of the values set so far.
/// </summary>
internal abstract class AlroliaWriterBase : IWriteSession, IRecordWriter
{
    public abstract void BeginExperiment();
    public abstract void EndExperiment();
    public abstract void FlushRecordCache();
}

/// <summary>
/// The output file: sample count (progress), one sample writer a sample, and the detector writers of the
/// current sample (spectrum detectors are the WIFF2 experiment writers, chromatogram detectors its detector writers).
/// </summary>
internal abstract class AlroliaFileWriter : AlroliaWriterBase
{
    public abstract RawDataConversionOptionsAbs GetOptions();
    public abstract void ThrowIfCanceled();
    internal abstract AlroliaConversionResultDetail GetResult();
    internal abstract int GetProgressBarMaxValue();
    public abstract void SetProgressBarMaxValue(int maxValue);
    public abstract ISampleWriter CreateAppendSampleSpotInformationRecord(int sampleIndex);
    public abstract IExperimentWriter CreateExperimentWriter(int chromatogramIndex);
    public abstract IDetectorWriter CreateDetectorWriter(int chromatogramIndex);

    internal AlroliaSampleWriter CreateSampleWriter(int sampleNumber) => (AlroliaSampleWriter)CreateAppendSampleSpotInformationRecord(sampleNumber);
    internal AlroliaDetectorWriter CreateSpectrumDetectorWriter(int detectorIndex) => (AlroliaDetectorWriter)CreateExperimentWriter(detectorIndex);
    internal AlroliaChromatogramWriter CreateChromatogramWriter(int detectorIndex) => (AlroliaChromatogramWriter)CreateDetectorWriter(detectorIndex);
}

/// <summary>
/// A sample and its named values; it also holds the number of detectors declared for it.
/// </summary>
internal abstract class AlroliaSampleWriter : AlroliaWriterBase, ISampleWriter, IMetadataTarget
{
    private int _detectorCount;

    public abstract void SetProperty(string key, object value);

    internal int GetDetectorCount() => _detectorCount;
    internal void SetDetectorCount(int detectorCount) => _detectorCount = detectorCount;
}

/// <summary>
/// A spectrum detector (MS or DAD): its type, declared spectrum count, output tag and one writer a spectrum.
/// </summary>
internal abstract class AlroliaDetectorWriter : AlroliaWriterBase, IExperimentWriter
{
    public abstract void SetDetectorType(AlroliaDetectorTypes detectorType);
    public abstract void SetSpectrumCount(uint value);
    public abstract void SetOutputTag(string value);
    public abstract ISpectrumWriter BeginCycle(uint cycleIndex);

    internal AlroliaSpectrumWriter BeginSpectrum(uint spectrumNumber) => (AlroliaSpectrumWriter)BeginCycle(spectrumNumber);
}

/// <summary>
/// One spectrum: scan values, named values, the centroid data and the profile data (plain or as sparse TOF
/// indices, turned back into m/z here).
/// </summary>
internal abstract class AlroliaSpectrumWriter : AlroliaWriterBase, ISpectrumWriter, IMetadataTarget
{
    internal uint? ScanNumber { get; private set; }
    internal AlroliaValueRange<double> MassRange { get; private set; }

    public abstract void SetProperty(string key, object value);
    public abstract void SetMsLevel(ushort msLevel);
    public abstract void SetPolarity(AlroliaPolarityTypes polarity);
    public abstract void SetRetentionTime(double retentionTime);
    public abstract void SetCollisionEnergy(double collisionEnergy);
    public abstract void SetPrecursorMz(double precursorMz);
    public abstract void SetIsolationWindow(AlroliaValueRange<double> window);
    public abstract void SetIsProfile(bool isProfile);
    public abstract void WriteSpectrumData(double[] xValues, double[] yValues, bool isProfile);
    public abstract void WriteProfileData(double[] xValues, double[] yValues);

    internal void SetScanNumber(uint? scanNumber) => ScanNumber = scanNumber;
    internal void SetMassRange(AlroliaValueRange<double> massRange) => MassRange = massRange;

    internal void SetCollisionEnergy(double? collisionEnergy)
    {
        if (collisionEnergy.HasValue) SetCollisionEnergy(collisionEnergy.Value);
    }

    internal void SetRetentionTime(double? retentionTime)
    {
        if (retentionTime.HasValue) SetRetentionTime(retentionTime.Value);
    }

    internal void SetMsLevel(ushort? msLevel)
    {
        if (msLevel.HasValue) SetMsLevel(msLevel.Value);
    }

    internal void SetPrecursorMz(double? precursorMz)
    {
        if (precursorMz.HasValue) SetPrecursorMz(precursorMz.Value);
    }

    /// <summary>
    /// The spectrum was centroided by the reader.
    /// </summary>
    internal void SetCentroided(bool? centroided)
    {
        if (centroided.HasValue) SetIsProfile(!centroided.Value);
    }

    /// <summary>
    /// Profile data as flight-time index steps (each from the previous kept index) and intensities; the TOF
    /// calibration (A, T0, time resolution) inverts CentroidProcessor's index: m/z = ((index * resolution - T0) * A)^2.
    /// </summary>
    internal void WriteTofProfileData(int[] timeDeltas, double[] intensities, double[] calibration, byte kind)
    {
        double[] masses = new double[timeDeltas.Length];
        long index = 0;
        for (int i = 0; i < timeDeltas.Length; i++)
        {
            index += timeDeltas[i];
            double root = (index * calibration[2] - calibration[1]) * calibration[0];
            masses[i] = root * root;
        }
        WriteProfileData(masses, intensities);
    }
}

/// <summary>
/// A chromatogram detector (SIM/MRM trace or analog channel): the WIFF2 reader's detector writer with named
/// values, a time range and the trace data.
/// </summary>
internal abstract class AlroliaChromatogramWriter : AlroliaWriterBase, IDetectorWriter, IMetadataTarget
{
    internal AlroliaValueRange<double> TimeRange { get; private set; }

    public abstract void SetProperty(string key, object value);
    public abstract void SetDetectorType(AlroliaDetectorTypes detectorType);
    public abstract void SetQuanAnalysisType(AlroliaQuanAnalysisTypes quanAnalysisType);
    public abstract void WriteChromatogramData(double[] times, double[] intensities);

    internal void SetTimeRange(AlroliaValueRange<double> timeRange) => TimeRange = timeRange;
}
