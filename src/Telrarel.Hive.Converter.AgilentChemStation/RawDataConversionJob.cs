/*
 * Collects what the ChemStation reader produces in memory and hands it to an HmdFileWriter on
 * Save. The reader asks for a sample or a numbered data set, calls Load on it, sets values and
 * units, calls ClearUnits and then Save. Only items marked saved reach the output. Channel sets
 * (spectra) and quantitative analyses (chromatograms) share one number space, and HiveOutput
 * writes the data sets in that number order under each saved sample, then completes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// The data file a ChemStation export writes: one sample (interval settings), spectrum data sets
/// (channel sets) and chromatograms (quantitative analyses), numbered in one sequence. Save hands
/// the saved items to the Hive writer.
/// </summary>
internal sealed class RawDataConversionJob : IAlroliaDataFile
{
    /// <summary>
    /// The job owns this writer: Save writes through it and Dispose disposes it.
    /// </summary>
    private readonly HmdFileWriter writer;
    /// <summary>
    /// Samples are created on first request and reused after that, so a second request for the same
    /// number returns the object that already holds the earlier values.
    /// </summary>
    private readonly Dictionary<int, CsSample> samples = new Dictionary<int, CsSample>();
    /// <summary>
    /// Channel sets and chromatograms share this dictionary. If both kinds are given the same
    /// number, only the one created later is kept.
    /// </summary>
    private readonly Dictionary<int, CsNode> dataSets = new Dictionary<int, CsNode>();
    private int activeIndex;

    /// <summary>
    /// The progress callback, cancellation token and options go to both the writer and the job.
    /// </summary>
    internal RawDataConversionJob(string src, string dest, Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options, bool updateTimestamp)
        : this(new HmdFileWriter(dest, options, progress, cancellationToken), progress, cancellationToken, options) { }

    internal RawDataConversionJob(string src, Stream destStream, Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options, bool updateTimestamp)
        : this(new HmdFileWriter(destStream, options, progress, cancellationToken), progress, cancellationToken, options) { }

    internal RawDataConversionJob(HmdFileWriter writer, Action<float> progress, CancellationToken cancellationToken, RawDataConversionOptionsAbs options)
    {
        this.writer = writer;
        Progress = progress;
        CancellationToken = cancellationToken;
        Options = options;
    }

    internal Action<float> Progress { get; }
    internal CancellationToken CancellationToken { get; }
    internal RawDataConversionOptionsAbs Options { get; }

    /// <summary>
    /// Unlike the data-set getters, this one never replaces an existing entry, and it takes no
    /// lock.
    /// </summary>
    public IIntervalSettings GetIntervalSettings(int index)
    {
        if (!samples.TryGetValue(index, out var sample))
        {
            samples[index] = sample = new CsSample();
        }
        return sample;
    }

    public IChannelSet GetChannelSet(int index)
    {
        lock (dataSets)
        {
            // The assignment replaces any entry already at this number, of either kind, so a
            // repeated number drops the earlier data set. The lock serialises writes to the shared
            // dictionary.
            return (IChannelSet)(dataSets[index] = new CsChannelSet(index));
        }
    }

    public IQuantAnalysisSettings GetQuanAnalysis(int index)
    {
        lock (dataSets)
        {
            // Same replacement rule as GetChannelSet: a new chromatogram always overwrites
            // whatever is stored under the number.
            return (IQuantAnalysisSettings)(dataSets[index] = new CsQuanAnalysis(index));
        }
    }

    /// <summary>
    /// Counts every sample that was requested, whether or not it was saved.
    /// </summary>
    public int CountSegments() => samples.Count;

    public void SetActiveIndex(int index) => activeIndex = index;

    /// <summary>
    /// A sample that was requested but never saved is left out of the output.
    /// </summary>
    internal IEnumerable<CsSample> GetSamples() => samples.Values.Where(x => x.Saved);

    /// <summary>The saved data sets in number order.</summary>
    internal IEnumerable<CsNode> GetDataSets() => dataSets.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Saved);

    /// <summary>
    /// Empties both collections so that a new read starts with no items. The writer itself is not
    /// reset.
    /// </summary>
    public void Load()
    {
        samples.Clear();
        dataSets.Clear();
    }

    /// <summary>
    /// Writing ends with writer.Complete inside HiveOutput.Write.
    /// </summary>
    public void Save() => HiveOutput.Write(this, writer);

    public void Dispose() => writer.Dispose();
}

/// <summary>A named value of an item (IRecordCollection unit).</summary>
internal sealed class UnitDescriptor : IUnitDescriptor
{
    private readonly string name;

    /// <summary>
    /// Keeps the raw value rather than text, so GetProperties can hand typed values such as
    /// DateTime or the manufacturer enum to HiveOutput.
    /// </summary>
    internal UnitDescriptor(string name, object value)
    {
        this.name = name;
        Value = value;
    }

    internal object Value { get; }

    public string GetName() => name;

    /// <summary>
    /// Formats with the invariant culture. A null value gives an empty string.
    /// </summary>
    public string GetDescription() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>
/// What every item holds: its named values, and whether it was loaded, its values cleared in
/// (ClearUnits commits them) and saved.
/// </summary>
internal abstract class CsNode : IRecordCollection, IDataLoadable
{
    /// <summary>
    /// Units are kept in insertion order, and a repeated name adds a second entry rather than
    /// replacing the first.
    /// </summary>
    private readonly List<IUnitDescriptor> units = new List<IUnitDescriptor>();

    internal bool Saved { get; private set; }
    internal bool Committed { get; private set; }

    public List<IUnitDescriptor> GetUnits() => units;
    public void AddUnit(IUnitDescriptor unit) => units.Add(unit);
    /// <summary>
    /// This does not remove any units; it only sets the flag.
    /// </summary>
    public void ClearUnits() => Committed = true;

    /// <summary>
    /// Load is what actually clears the units and resets both flags. This matters for reused
    /// samples, which would otherwise keep the values of an earlier read.
    /// </summary>
    public virtual void Load()
    {
        units.Clear();
        Saved = Committed = false;
    }

    /// <summary>
    /// Only nodes that reach this call are written by HiveOutput.
    /// </summary>
    public void Save() => Saved = true;

    /// <summary>The values by name; a later value of a name wins.</summary>
    internal Dictionary<string, object> GetProperties()
    {
        var result = new Dictionary<string, object>();
        foreach (var unit in units)
        {
            // A UnitDescriptor contributes its raw value; any other unit contributes its
            // description text. For units ("A", 1) then ("A", 2), the result holds A = 2. A
            // UnitDescriptor whose value is null falls through to its description, which is an
            // empty string.
            result[unit.GetName()] = (unit as UnitDescriptor)?.Value ?? unit.GetDescription();
        }
        return result;
    }
}

internal abstract class CsDetectorNode : CsNode, IDetectorSettings
{
    private AlroliaValueRange<double> range;
    private AlroliaDetectorTypes detectorType;

    /// <summary>
    /// Index is the data-set number shared by channel sets and chromatograms.
    /// </summary>
    protected CsDetectorNode(int index) => Index = index;

    internal int Index { get; }

    public int GetDetectorIndex() => Index;
    public AlroliaValueRange<double> GetValueRange() => range;
    public void SetValueRange(AlroliaValueRange<double> value) => range = value;
    public AlroliaDetectorTypes GetDetectorType() => detectorType;
    public void SetDetectorType(AlroliaDetectorTypes value) => detectorType = value;
}

/// <summary>The sample, with the number of data sets of each kind.</summary>
internal sealed class CsSample : CsNode, IIntervalSettings
{
    private int minimum, maximum, step, repeat;

    internal HmdMeasurement Measurement { get; set; }

    /// <summary>
    /// Returns the sum of the four counts. RawDataExporter stores four counts in these fields: MS
    /// data sets, extracted chromatograms, DAD files and signal files. For example, 1 + 0 + 2 + 3
    /// gives 6.
    /// </summary>
    public int GetIntervalCount() => minimum + maximum + step + repeat;
    public int GetMinimumInterval() => minimum;
    public void SetMinimumInterval(int value) => minimum = value;
    public int GetMaximumInterval() => maximum;
    public void SetMaximumInterval(int value) => maximum = value;
    public int GetStepSize() => step;
    public void SetStepSize(int value) => step = value;
    public int GetRepeatCount() => repeat;
    public void SetRepeatCount(int value) => repeat = value;
}

/// <summary>A spectrum data set: its number of spectra and its spectra.</summary>
internal sealed class CsChannelSet : CsDetectorNode, IChannelSet
{
    /// <summary>
    /// Spectra are keyed by run number. GetSpectra sorts by this key, so the order in which spectra
    /// were created does not matter.
    /// </summary>
    private readonly Dictionary<uint, CsSpectrum> spectra = new Dictionary<uint, CsSpectrum>();
    private uint channelNumber;
    private string channelName;

    internal CsChannelSet(int index) : base(index) { }

    public uint GetChannelNumber() => channelNumber;
    public void SetChannelNumber(uint value) => channelNumber = value;
    public string GetChannelName() => channelName;
    public void SetChannelName(string value) => channelName = value;

    public IAcquisitionParameters GetParameters(uint index)
    {
        lock (spectra)
        {
            // A repeated run number replaces the earlier spectrum. The lock guards concurrent
            // writes into the dictionary.
            return spectra[index] = new CsSpectrum(index);
        }
    }

    internal IEnumerable<CsSpectrum> GetSpectra() => spectra.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Saved);
}

/// <summary>One spectrum: retention time, polarity and points.</summary>
internal sealed class CsSpectrum : CsNode, IAcquisitionParameters
{
    internal CsSpectrum(uint index) => Index = index;

    internal uint Index { get; }
    internal uint? StartIndex { get; private set; }
    internal double? TimeOffset { get; private set; }
    internal AlroliaPolarityTypes Polarity { get; private set; }
    internal ushort? SignalCode { get; private set; }
    internal double? ScaleFactor { get; private set; }
    internal AlroliaValueRange<double> OutputRange { get; private set; }
    internal double? Threshold { get; private set; }
    internal AlroliaValueRange<double> InputRange { get; private set; }
    internal bool? AutoZero { get; private set; }
    /// <summary>
    /// X and Y stay null until Integrate is called. HiveOutput writes a null array as an empty one.
    /// </summary>
    internal double[] X { get; private set; }
    internal double[] Y { get; private set; }
    internal bool Centroid { get; private set; }

    public uint GetRunNumber() => Index;
    public uint? GetStartIndex() => StartIndex;
    public void SetStartIndex(uint? value) => StartIndex = value;
    public double? GetTimeOffset() => TimeOffset;
    public void SetTimeOffset(double? value) => TimeOffset = value;
    public AlroliaPolarityTypes GetPolarity() => Polarity;
    public void SetPolarity(AlroliaPolarityTypes value) => Polarity = value;
    public ushort? GetSignalCode() => SignalCode;
    public void SetSignalCode(ushort? value) => SignalCode = value;
    public double? GetScaleFactor() => ScaleFactor;
    public void SetScaleFactor(double? value) => ScaleFactor = value;
    public AlroliaValueRange<double> GetOutputRange() => OutputRange;
    public void SetOutputRange(AlroliaValueRange<double> value) => OutputRange = value;
    public double? GetThreshold() => Threshold;
    public void SetThreshold(double? value) => Threshold = value;
    public AlroliaValueRange<double> GetInputRange() => InputRange;
    public void SetInputRange(AlroliaValueRange<double> value) => InputRange = value;
    public bool? GetAutoZero() => AutoZero;
    public void SetAutoZero(bool? value) => AutoZero = value;

    /// <summary>Sets the points of the spectrum.</summary>
    public void Integrate(double[] xValues, double[] yValues, bool centroid)
    {
        // The arrays are kept as given, not copied, so any later change the caller makes to them
        // shows up in the output.
        X = xValues;
        Y = yValues;
        Centroid = centroid;
    }

    /// <summary>Sets the points of the spectrum as a profile.</summary>
    public void Smooth(double[] xValues, double[] yValues) => Integrate(xValues, yValues, false);

    /// <summary>Sets the first count points as the peaks of the spectrum.</summary>
    public void AssignPeaks(int[] indices, double[] xValues, double[] yValues, int count)
        => Integrate(xValues.Take(count).ToArray(), yValues.Take(count).ToArray(), true);
}

/// <summary>A chromatogram: its quantitation type, time range and points.</summary>
internal sealed class CsQuanAnalysis : CsDetectorNode, IQuantAnalysisSettings
{
    private AlroliaQuanAnalysisTypes analysisType;

    internal CsQuanAnalysis(int index) : base(index) { }

    /// <summary>
    /// Times and Values are null until ApplyCalibration is called. HiveOutput writes null as an
    /// empty series.
    /// </summary>
    internal double[] Times { get; private set; }
    internal double[] Values { get; private set; }

    public AlroliaQuanAnalysisTypes GetAnalysisType() => analysisType;
    public void SetAnalysisType(AlroliaQuanAnalysisTypes value) => analysisType = value;

    /// <summary>Sets the points of the chromatogram.</summary>
    public void ApplyCalibration(double[] xValues, double[] yValues)
    {
        // The arrays are stored by reference, in the same way as CsSpectrum.Integrate.
        Times = xValues;
        Values = yValues;
    }
}

internal static class PropertyHelper
{
    /// <summary>
    /// Each call adds a unit, so setting a name twice keeps both entries, and the later one wins in
    /// GetProperties.
    /// </summary>
    internal static void SetProperty(IIntervalSettings target, string name, object value) => target.AddUnit(new UnitDescriptor(name, value));

    /// <summary>The sample's values whose role the exporter knows, as the measurement's fields.</summary>
    internal static void SetMeasurement(IIntervalSettings target, string sampleName, string sampleId, string operatorName, string instrumentName)
        => ((CsSample)target).Measurement = new HmdMeasurement { SampleName = sampleName, SampleId = sampleId, OperatorName = operatorName, InstrumentModel = instrumentName };
}

internal static class RecordHelper
{
    internal static void AddProperty(IRecordCollection target, string name, object value) => target.AddUnit(new UnitDescriptor(name, value));
}

/// <summary>
/// Both methods split the points into two parallel arrays. The value returned by GetRetentionTime
/// becomes X whatever it holds: for spectra, the exporter builds points from mass and intensity, so
/// X there is mass.
/// </summary>
internal static class MassChromatogramExporter
{
    /// <summary>Writes the points of a chromatogram (retention time, value).</summary>
    internal static void WriteLcChromatograms(IQuantAnalysisSettings analysis, List<ChromatogramDataPoint> points)
        => analysis.ApplyCalibration(points.Select(x => x.GetRetentionTime()).ToArray(), points.Select(x => x.GetValue()).ToArray());

    /// <summary>Writes the points of a selected-ion scan (m/z, intensity) as its spectrum.</summary>
    internal static void writeMassChromatogram(IAcquisitionParameters parameters, ChromatogramDataPoint[] points, bool centroid)
        => parameters.Integrate(points.Select(x => x.GetRetentionTime()).ToArray(), points.Select(x => x.GetValue()).ToArray(), centroid);
}

/// <summary>
/// Hands the saved data file to the Hive writer: the sample as the measurement, the spectra of
/// each channel set as one function (DAD or MS), and the chromatograms.
/// </summary>
internal static class HiveOutput
{
    /// <summary>
    /// For each saved sample this writes one measurement and then every saved data set inside it.
    /// If more than one sample were saved, the data sets would be written again under each sample.
    /// </summary>
    internal static void Write(RawDataConversionJob job, HmdFileWriter writer)
    {
        foreach (var sample in job.GetSamples())
        {
            // Uses the fields set by PropertyHelper.SetMeasurement, or a blank measurement when
            // none were set.
            var measurement = sample.Measurement ?? new HmdMeasurement();
            foreach (var pair in sample.GetProperties())
            {
                // Typed values are routed to their own fields: the manufacturer enum goes to
                // Manufacturer and a DateTime goes to StartTime. Everything else becomes invariant
                // text under its name, so sample name and operator appear both as measurement
                // fields and as properties.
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
            foreach (var dataSet in job.GetDataSets())
            {
                // The DAD flag is worked out once and used for both channel sets and
                // chromatograms.
                var dad = dataSet is CsDetectorNode node && node.GetDetectorType() == AlroliaDetectorTypes.DAD;
                if (dataSet is CsChannelSet channelSet)
                {
                    foreach (var spectrum in channelSet.GetSpectra())
                    {
                        // A non-DAD channel set gets no function name and is typed Qual. A
                        // spectrum without a time is written at 0.
                        writer.WriteSpectrum(new HmdSpectrum
                        {
                            Function = dad ? "DAD " + channelSet.Index : null,
                            AnalysisType = dad ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Qual,
                            Polarity = spectrum.Polarity,
                            RetentionTime = spectrum.TimeOffset ?? 0d,
                            IsCentroid = spectrum.Centroid,
                            Mz = spectrum.X ?? new double[0],
                            Intensity = spectrum.Y ?? new double[0],
                        });
                    }
                }
                else if (dataSet is CsQuanAnalysis analysis)
                {
                    // The analysis type is Quan for an MS detector, DAD for DAD and Analog for any
                    // other. For example, a chromatogram with detector type Analog is written as
                    // Analog. The times and values are narrowed to float.
                    var type = analysis.GetDetectorType();
                    var chromatogram = new HmdChromatogram
                    {
                        AnalysisType = type == AlroliaDetectorTypes.MS ? AlroliaAnalysisTypes.Quan : dad ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Analog,
                        QuanType = analysis.GetAnalysisType(),
                        Times = Array.ConvertAll(analysis.Times ?? new double[0], x => (float)x),
                        Intensities = Array.ConvertAll(analysis.Values ?? new double[0], x => (float)x),
                    };
                    // All chromatogram properties are written as invariant-culture text, with no
                    // typed routing as there is for the sample.
                    foreach (var pair in analysis.GetProperties())
                    {
                        chromatogram.Properties[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                    }
                    writer.WriteChromatogram(chromatogram);
                }
            }
            // The measurement is closed only after every data set has been written.
            writer.EndMeasurement();
        }
        // Complete is called once, after all samples, even when no sample was saved.
        writer.Complete();
    }
}
