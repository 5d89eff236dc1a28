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
    void __n2f03526f0ddf7c2fa4e62511();

    /// <summary>Ends the node.</summary>
    void __n6ebf9cd66f9248206805f63c();
}

internal interface AttributeTarget : RecordWriter
{
    /// <summary>Commits the attributes set so far.</summary>
    void __n657ad17127047bcece207941();

    void SetAttribute(string key, object value);
}

/// <summary>The written file: the sample (1), and data sets numbered in one sequence.</summary>
internal interface DataFile
{
    CountSink __ne0765961e2bee89a0c4825a9(int index);

    SectionWriter __n68378737facf772080e17e31(int index);

    ChromatogramWriter __nc3e6b3ba19634e7ce6531707(int index);
}

/// <summary>The sample, with the number of data sets of each kind.</summary>
internal interface CountSink : AttributeTarget
{
    void __nf87673fd3acc00ad41ab7ece(int count);

    void __nd0415b85eafb9e71ca4c8d4e(int count);

    void __n34ea5ba090d0ed0c996a1683(int count);

    void __n133e244e2fa31aceab0b9641(int count);
}

/// <summary>A spectrum data set.</summary>
internal interface SectionWriter : AttributeTarget
{
    void __nbc4a8cdd82996b89e8544733(AlroliaDetectorTypes detectorType);

    void __ncac088748b9114acd52785b8(uint count);

    SpectrumWriter __n8f50bd0bf35e39d512ecd939(uint index);

    void __necfbd190ce3211326a66b8d5(string name);
}

internal interface SpectrumWriter : AttributeTarget
{
    void __ne148eccc6e36a80cdfe28538(double? retentionTime);

    /// <summary>Writes the points; x is null for a TOF profile given as calibration coefficients.</summary>
    void __n7e948691bdf1cb328360c664(double[] x, double[] y, double[] coefficients, int kind);
}

/// <summary>A chromatogram data set.</summary>
internal interface ChromatogramWriter : AttributeTarget
{
    void __neccb73496ba3e8fb4f4a97c1(AlroliaValueRange<double> timeRange);

    void __nbc4a8cdd82996b89e8544733(AlroliaDetectorTypes detectorType);

    void __nbfc4f056821b95d32da4a2b0(AlroliaQuanAnalysisTypes quanType);

    void __n7e948691bdf1cb328360c664(double[] x, double[] y, double[] coefficients, int kind);
}

internal static class AttributeWriter
{
    internal static void adi<T>(AttributeTarget writer, string key, T value) => writer.SetAttribute(key, value);

    /// <summary>Sets the attribute only when the value is present.</summary>
    internal static void adi<T>(AttributeTarget writer, string key, T? value) where T : struct
    {
        if (value.HasValue)
        {
            writer.SetAttribute(key, value.Value);
        }
    }
}

internal static class SpectrumPoints
{
    internal static void hs(ChromatogramWriter writer, double[] x, float[] y)
        => writer.__n7e948691bdf1cb328360c664(x, ToDouble(y), null, 0);

    internal static void hq(SpectrumWriter writer, double[] x, float[] y, bool centroid)
        => writer.__n7e948691bdf1cb328360c664(x, ToDouble(y), null, centroid ? 1 : 0);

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

    public void __n2f03526f0ddf7c2fa4e62511() => Ended = false;
    public virtual void __n6ebf9cd66f9248206805f63c() => Ended = true;
    public void __n657ad17127047bcece207941() { }
    public void SetAttribute(string key, object value) => Attributes[key] = value;
    public void __nbc4a8cdd82996b89e8544733(AlroliaDetectorTypes detectorType) => DetectorType = detectorType;

    public void __n7e948691bdf1cb328360c664(double[] x, double[] y, double[] coefficients, int kind)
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

    public void __nf87673fd3acc00ad41ab7ece(int count) => Counts[0] = count;
    public void __nd0415b85eafb9e71ca4c8d4e(int count) => Counts[1] = count;
    public void __n34ea5ba090d0ed0c996a1683(int count) => Counts[2] = count;
    public void __n133e244e2fa31aceab0b9641(int count) => Counts[3] = count;
}

internal sealed class MhSection : MhNode, SectionWriter
{
    private readonly Dictionary<uint, MhSpectrum> spectra = new Dictionary<uint, MhSpectrum>();

    internal uint Count { get; private set; }
    internal string Name { get; private set; }

    public void __ncac088748b9114acd52785b8(uint count) => Count = count;
    public SpectrumWriter __n8f50bd0bf35e39d512ecd939(uint index) => spectra[index] = new MhSpectrum();
    public void __necfbd190ce3211326a66b8d5(string name) => Name = name;

    internal IEnumerable<MhSpectrum> GetSpectra() => spectra.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Ended);
}

internal sealed class MhSpectrum : MhNode, SpectrumWriter
{
    internal double? RetentionTime { get; private set; }

    public void __ne148eccc6e36a80cdfe28538(double? retentionTime) => RetentionTime = retentionTime;
}

internal sealed class MhChromatogram : MhNode, ChromatogramWriter
{
    internal AlroliaValueRange<double> TimeRange { get; private set; }
    internal AlroliaQuanAnalysisTypes QuanType { get; private set; }

    public void __neccb73496ba3e8fb4f4a97c1(AlroliaValueRange<double> timeRange) => TimeRange = timeRange;
    public void __nbfc4f056821b95d32da4a2b0(AlroliaQuanAnalysisTypes quanType) => QuanType = quanType;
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

    public CountSink __ne0765961e2bee89a0c4825a9(int index) => Sample = new MhSample();
    public SectionWriter __n68378737facf772080e17e31(int index) => (SectionWriter)(dataSets[index] = new MhSection());
    public ChromatogramWriter __nc3e6b3ba19634e7ce6531707(int index) => (ChromatogramWriter)(dataSets[index] = new MhChromatogram());

    /// <summary>The data sets that were ended, in number order.</summary>
    internal IEnumerable<MhNode> GetDataSets() => dataSets.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Ended);

    public override void __n6ebf9cd66f9248206805f63c()
    {
        base.__n6ebf9cd66f9248206805f63c();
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
