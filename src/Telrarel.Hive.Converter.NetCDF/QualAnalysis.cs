using System.Collections.Generic;
using Telrarel.ALROLIA.NetCdfReader;

/// <summary>
/// The qualitative (scan) analysis of an ANDI-MS file: one data point per scan, read from the scan
/// arrays of the dataset (scan index, point count, acquisition time) and the two point tables.
/// </summary>
internal sealed class QualAnalysis
{
    /// <summary>
    /// ANDI-MS acquisition times are seconds; the Hive file keeps retention times in minutes.
    /// </summary>
    private const double SecondsPerMinute = 60.0;

    private readonly MeasurementRecord _record;
    private readonly QualAnalysisType _type;

    internal QualAnalysis(MeasurementRecord record, QualAnalysisType type)
    {
        _record = record;
        _type = type;
    }

    internal QualAnalysisType GetAnalysisType() => _type;

    /// <summary>
    /// Number of data points, one per scan.
    /// </summary>
    internal long GetPointCount() => _record.Source().GetPrimaryIntData()?.Length ?? 0;

    /// <summary>
    /// Reads scan i from position scan_index[i], point_count[i] values long, of both point tables.
    /// </summary>
    internal IEnumerable<AlroliaPeakInfo> GetPeaks()
    {
        NetCdfDataset source = _record.Source();
        int[] starts = source.GetPrimaryIntData();
        int[] counts = source.GetSecondaryIntData();
        double[] times = source.GetPrimaryDoubleData();
        for (int i = 0; i < starts.Length; i++)
        {
            double[] masses = source.PrimaryTable.ReadDoubles(starts[i], counts[i]);
            double[] intensities = source.SecondaryTable.ReadDoubles(starts[i], counts[i]);
            yield return new AlroliaPeakInfo(times[i] / SecondsPerMinute, masses, intensities);
        }
    }
}

/// <summary>
/// One scan: retention time (minutes) with its mass and intensity arrays.
/// </summary>
internal sealed class AlroliaPeakInfo
{
    private readonly double _retentionTime;
    private readonly double[] _masses;
    private readonly double[] _intensities;

    internal AlroliaPeakInfo(double retentionTime, double[] masses, double[] intensities)
    {
        _retentionTime = retentionTime;
        _masses = masses;
        _intensities = intensities;
    }

    internal double GetRetentionTime() => _retentionTime;
    internal double[] GetMasses() => _masses;
    internal double[] GetIntensities() => _intensities;
}
