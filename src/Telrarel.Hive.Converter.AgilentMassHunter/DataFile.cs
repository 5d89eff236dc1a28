using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>A node of the written file: begun, then its attributes committed, then ended.</summary>
internal interface RecordWriter
{
    /// <summary>Begins the node.</summary>
    void Begin();

    /// <summary>Ends the node.</summary>
    void End();
}

internal interface AttributeTarget : RecordWriter
{
    /// <summary>Commits the attributes set so far.</summary>
    void Commit();

    void SetAttribute(string key, object value);
}

/// <summary>The written file: the sample (1), and data sets numbered in one sequence.</summary>
internal interface DataFile
{
    CountSink CreateSample(int index);

    SectionWriter CreateSection(int index);

    ChromatogramWriter CreateChromatogram(int index);
}

/// <summary>The sample, with the number of data sets of each kind.</summary>
internal interface CountSink : AttributeTarget
{
    void SetMs1Count(int count);

    void SetMs2Count(int count);

    void SetPrecursorCount(int count);

    void SetProductCount(int count);
}

/// <summary>A spectrum data set.</summary>
internal interface SectionWriter : AttributeTarget
{
    void SetDetectorType(AlroliaDetectorTypes detectorType);

    void SetCount(uint count);

    SpectrumWriter CreateSpectrum(uint index);

    void SetName(string name);
}

internal interface SpectrumWriter : AttributeTarget
{
    void SetRetentionTime(double? retentionTime);

    /// <summary>Writes the points; x is null for a TOF profile given as calibration coefficients.</summary>
    void SetPoints(double[] x, double[] y, double[] coefficients, int kind);
}

/// <summary>A chromatogram data set.</summary>
internal interface ChromatogramWriter : AttributeTarget
{
    void SetTimeRange(AlroliaValueRange<double> timeRange);

    void SetDetectorType(AlroliaDetectorTypes detectorType);

    void SetQuanType(AlroliaQuanAnalysisTypes quanType);

    void SetPoints(double[] x, double[] y, double[] coefficients, int kind);
}

internal static class AttributeWriter
{
    internal static void SetAttribute<T>(AttributeTarget writer, string key, T value) => writer.SetAttribute(key, value);

    /// <summary>Sets the attribute only when the value is present.</summary>
    internal static void SetAttribute<T>(AttributeTarget writer, string key, T? value) where T : struct
    {
        if (value.HasValue)
        {
            writer.SetAttribute(key, value.Value);
        }
    }
}

internal static class SpectrumPoints
{
    internal static void WriteChromatogramPoints(ChromatogramWriter writer, double[] x, float[] y)
        => writer.SetPoints(x, ToDouble(y), null, 0);

    internal static void WriteSpectrumPoints(SpectrumWriter writer, double[] x, float[] y, bool centroid)
        => writer.SetPoints(x, ToDouble(y), null, centroid ? 1 : 0);

    private static double[] ToDouble(float[] values) => values == null ? new double[0] : Array.ConvertAll(values, v => (double)v);
}

/// <summary>What every node of the file holds: its attributes and its state.</summary>
internal abstract class MhNode : AttributeTarget
{
    internal readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();
    internal bool Ended { get; private set; }
    internal double[] X { get; private set; }
    internal double[] Y { get; private set; }
    internal double[] Coefficients { get; private set; }
    internal int Kind { get; private set; }
    internal AlroliaDetectorTypes DetectorType { get; private set; }

    public void Begin() => Ended = false;
    public virtual void End() => Ended = true;
    public void Commit() { }
    public void SetAttribute(string key, object value) => Attributes[key] = value;
    public void SetDetectorType(AlroliaDetectorTypes detectorType) => DetectorType = detectorType;

    public void SetPoints(double[] x, double[] y, double[] coefficients, int kind)
    {
        X = x;
        Y = y;
        Coefficients = coefficients;
        Kind = kind;
    }
}

internal sealed class MhSample : MhNode, CountSink
{
    internal readonly int[] Counts = new int[4];

    public void SetMs1Count(int count) => Counts[0] = count;
    public void SetMs2Count(int count) => Counts[1] = count;
    public void SetPrecursorCount(int count) => Counts[2] = count;
    public void SetProductCount(int count) => Counts[3] = count;
}

internal sealed class MhSection : MhNode, SectionWriter
{
    private readonly Dictionary<uint, MhSpectrum> spectra = new Dictionary<uint, MhSpectrum>();

    internal uint Count { get; private set; }
    internal string Name { get; private set; }

    public void SetCount(uint count) => Count = count;
    public SpectrumWriter CreateSpectrum(uint index) => spectra[index] = new MhSpectrum();
    public void SetName(string name) => Name = name;

    internal IEnumerable<MhSpectrum> GetSpectra() => spectra.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Ended);
}

internal sealed class MhSpectrum : MhNode, SpectrumWriter
{
    internal double? RetentionTime { get; private set; }

    public void SetRetentionTime(double? retentionTime) => RetentionTime = retentionTime;
}

internal sealed class MhChromatogram : MhNode, ChromatogramWriter
{
    internal AlroliaValueRange<double> TimeRange { get; private set; }
    internal AlroliaQuanAnalysisTypes QuanType { get; private set; }

    public void SetTimeRange(AlroliaValueRange<double> timeRange) => TimeRange = timeRange;
    public void SetQuanType(AlroliaQuanAnalysisTypes quanType) => QuanType = quanType;
}

/// <summary>
/// The file a MassHunter export writes: collects the sample and the data sets, and hands them to
/// the Hive writer when the file node ends.
/// </summary>
internal sealed class MhDataFile : MhNode, DataFile, IDisposable
{
    private readonly HmdFileWriter writer;
    internal MhSample Sample { get; private set; }
    private readonly Dictionary<int, MhNode> dataSets = new Dictionary<int, MhNode>();

    internal MhDataFile(HmdFileWriter writer) => this.writer = writer;

    internal static DataFile Create(string dest, IRawDataConverter converter)
        => new MhDataFile(new HmdFileWriter(dest, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));

    internal static DataFile Create(Stream destStream, IRawDataConverter converter)
        => new MhDataFile(new HmdFileWriter(destStream, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));

    public CountSink CreateSample(int index) => Sample = new MhSample();
    public SectionWriter CreateSection(int index) => (SectionWriter)(dataSets[index] = new MhSection());
    public ChromatogramWriter CreateChromatogram(int index) => (ChromatogramWriter)(dataSets[index] = new MhChromatogram());

    /// <summary>The data sets that were ended, in number order.</summary>
    internal IEnumerable<MhNode> GetDataSets() => dataSets.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Ended);

    public override void End()
    {
        base.End();
        HiveOutput.Write(this, writer);
    }

    public void Dispose() => writer.Dispose();
}

/// <summary>
/// Hands the finished file to the Hive writer: the sample as the measurement, the spectra of each
/// data set as one function, and the chromatograms.
/// </summary>
internal static class HiveOutput
{
    internal static void Write(MhDataFile file, HmdFileWriter writer)
    {
        var measurement = new HmdMeasurement();
        foreach (var pair in file.Sample?.Attributes ?? new Dictionary<string, object>())
        {
            if (pair.Value is AlroliaInstrumentManufacturers manufacturer)
            {
                measurement.Manufacturer = manufacturer;
            }
            else if (pair.Value is DateTime time)
            {
                measurement.StartTime = time;
            }
            else
            {
                measurement.Properties[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
        }
        writer.BeginMeasurement(measurement);
        foreach (var dataSet in file.GetDataSets())
        {
            if (dataSet is MhSection section)
            {
                var dad = section.DetectorType == AlroliaDetectorTypes.DAD;
                foreach (var item in section.GetSpectra())
                {
                    writer.WriteSpectrum(new HmdSpectrum
                    {
                        Function = section.Name,
                        AnalysisType = dad ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Qual,
                        MsLevel = item.Attributes.TryGetValue(nameof(Agilent.MassSpectrometry.DataAnalysis.MSLevel), out var level) ? System.Convert.ToInt32(level) : 1,
                        CollisionEnergy = item.Attributes.TryGetValue("CollisionEnergy", out var energy) ? System.Convert.ToDouble(energy) : (double?)null,
                        PrecursorMz = item.Attributes.TryGetValue("MZOfInterest", out var mz) ? System.Convert.ToDouble(mz) : (double?)null,
                        RetentionTime = item.RetentionTime ?? 0d,
                        IsCentroid = item.Kind == 1 && item.Coefficients == null,
                        Mz = item.Coefficients != null ? ToMz(item.Coefficients, item.Y.Length) : item.X ?? new double[0],
                        Intensity = item.Y ?? new double[0],
                    });
                }
            }
            else if (dataSet is MhChromatogram chromatogram)
            {
                writer.WriteChromatogram(new HmdChromatogram
                {
                    AnalysisType = chromatogram.DetectorType == AlroliaDetectorTypes.Analog ? AlroliaAnalysisTypes.Analog
                        : chromatogram.DetectorType == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Quan,
                    QuanType = chromatogram.QuanType,
                    Times = Array.ConvertAll(chromatogram.X ?? new double[0], x => (float)x),
                    Intensities = Array.ConvertAll(chromatogram.Y ?? new double[0], x => (float)x),
                });
            }
        }
        writer.EndMeasurement();
        writer.Complete();
    }

    /// <summary>
    /// The m/z of each point of a TOF profile written as its calibration (MsdrExporter.TryWriteTofCalibration, kind 1):
    /// point i lies at flight time t = (first bin + i * bin step) / 10^digits; m/z = (A * (t - To))^2 less the
    /// polynomial step's six coefficients times t, t^3 ... t^11 (power flags 2730), t clamped into [TMin, TMax],
    /// as the program's readers decode this layout (DataReader.ReadEfficientPolynomialSpectrum).
    /// </summary>
    private static double[] ToMz(double[] c, int count) => Enumerable.Range(0, count).Select(i => (c[10] + i * c[11]) / Math.Pow(10d, c[12]))
        .Select(t => Math.Pow(c[0] * (t - c[1]), 2) - Enumerable.Range(0, 6).Sum(k => c[k + 2] * Math.Pow(Math.Min(Math.Max(t, c[8]), c[9]), 2 * k + 1))).ToArray();
}
