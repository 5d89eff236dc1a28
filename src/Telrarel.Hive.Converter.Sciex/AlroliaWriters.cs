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
    internal static void pg(IMetadataTarget target, string key, string value)
    {
        if (value != null) target.SetProperty(key, value);
    }

    internal static void pg<T>(IMetadataTarget target, string key, T? value) where T : struct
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

    internal void __n93663d32fa1862eee41085b9() => BeginExperiment();
    internal void __n2dead27ede28b1a5ccc22671() => EndExperiment();
    internal void __n020a6e516c6b4f1cd3439a54() => FlushRecordCache();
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

    internal void __n741b343de79e85892ee7229b(int sampleCount) => SetProgressBarMaxValue(sampleCount);
    internal int __n4aaf8931a218a703d548af09() => GetProgressBarMaxValue();
    internal AlroliaSampleWriter __n3929d78d2df7bb7b5e45e7a1(int sampleNumber) => (AlroliaSampleWriter)CreateAppendSampleSpotInformationRecord(sampleNumber);
    internal AlroliaDetectorWriter __n054c6a3c7d05a0df484966c8(int detectorIndex) => (AlroliaDetectorWriter)CreateExperimentWriter(detectorIndex);
    internal AlroliaChromatogramWriter __nf06f635439c168f2f614a9ee(int detectorIndex) => (AlroliaChromatogramWriter)CreateDetectorWriter(detectorIndex);
}

/// <summary>
/// A sample and its named values; it also holds the number of detectors declared for it.
/// </summary>
internal abstract class AlroliaSampleWriter : AlroliaWriterBase, ISampleWriter, IMetadataTarget
{
    private int _detectorCount;

    public abstract void SetProperty(string key, object value);

    internal int __nf4ee50908345f8425ebd652e() => _detectorCount;
    internal void __n32cb5d9184459823a3d1ca5a(int detectorCount) => _detectorCount = detectorCount;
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

    internal void __n83c411b5785005c9b4b6d17d(AlroliaDetectorTypes detectorType) => SetDetectorType(detectorType);
    internal void __n97ad56ca5cb448c67c1976dd(uint spectrumCount) => SetSpectrumCount(spectrumCount);
    internal void __nb2497e6c4e350926d129c4ba(string tag) => SetOutputTag(tag);
    internal AlroliaSpectrumWriter __ne5b373179915477edae8c80c(uint spectrumNumber) => (AlroliaSpectrumWriter)BeginCycle(spectrumNumber);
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

    internal void __n235c8df96fa90bb34db9a6f4(uint? scanNumber) => ScanNumber = scanNumber;
    internal void __naf74f9531bc9a36bb711559d(AlroliaValueRange<double> massRange) => MassRange = massRange;
    internal void __nf4f04cc66c2c36dbd892ad8e(AlroliaPolarityTypes polarity) => SetPolarity(polarity);
    internal void __n8c8aaba861aa6433a5da7ca4(AlroliaValueRange<double> window) => SetIsolationWindow(window);
    internal void __nb6b19b8db23028b1f3794b5c(double[] xValues, double[] yValues, bool isProfile) => WriteSpectrumData(xValues, yValues, isProfile);
    internal void __n5ca48a9d0c48ac3c27d3ec48(double[] xValues, double[] yValues) => WriteProfileData(xValues, yValues);

    internal void __n2ed70ab378f0a7e134a2afc6(double? collisionEnergy)
    {
        if (collisionEnergy.HasValue) SetCollisionEnergy(collisionEnergy.Value);
    }

    internal void __n609cfb96720337ca982517de(double? retentionTime)
    {
        if (retentionTime.HasValue) SetRetentionTime(retentionTime.Value);
    }

    internal void __n8bf53d734634f8cc373beb70(ushort? msLevel)
    {
        if (msLevel.HasValue) SetMsLevel(msLevel.Value);
    }

    internal void __nfa119619a53c21fce528361b(double? precursorMz)
    {
        if (precursorMz.HasValue) SetPrecursorMz(precursorMz.Value);
    }

    /// <summary>
    /// The spectrum was centroided by the reader.
    /// </summary>
    internal void __naf235401f3ef3649a819597e(bool? centroided)
    {
        if (centroided.HasValue) SetIsProfile(!centroided.Value);
    }

    /// <summary>
    /// Profile data as flight-time index steps (each from the previous kept index) and intensities; the TOF
    /// calibration (A, T0, time resolution) inverts CentroidProcessor's index: m/z = ((index * resolution - T0) * A)^2.
    /// </summary>
    internal void __n7d370caa4b98e7a9df4bdec0(int[] timeDeltas, double[] intensities, double[] calibration, byte kind)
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

    internal void __n83c411b5785005c9b4b6d17d(AlroliaDetectorTypes detectorType) => SetDetectorType(detectorType);
    internal void __n52f3f396563888e32f698920(AlroliaQuanAnalysisTypes quanAnalysisType) => SetQuanAnalysisType(quanAnalysisType);
    internal void __n4fa881b8cbbd9477d2894a0d(AlroliaValueRange<double> timeRange) => TimeRange = timeRange;
    internal void __nbe76bb8026151c24474cbb76(double[] times, double[] intensities) => WriteChromatogramData(times, intensities);
}
