/*
 * Collects what a TIMS reader reports and writes it to a Hive file. The factory wraps an
 * HmdFileWriter, built from the converter's options, progress action and cancellation token, in a
 * TimsDataSet that owns and disposes it. The reader fetches containers by index, fills them
 * through setters, and marks each one with Clear (commit) or Flush. TimsDataSet.Flush then hands
 * HiveOutput only the committed or flushed samples and the flushed data sets and spectra. A
 * container that is left unmarked is kept but never written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// Creates the data set a TIMS reader writes to, for an output file or stream.
/// </summary>
internal static class DataReaderFactory
{
    /// <summary>
    /// The writer is created at once for the path and handed to the data set, which disposes it in
    /// Dispose.
    /// </summary>
    internal static ITimsDataSet Create(string src, string dest, IRawDataConverter converter, bool updateTimestamp)
        => new TimsDataSet(new HmdFileWriter(dest, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));

    /// <summary>
    /// Works like the path overload, but the writer targets the given stream.
    /// </summary>
    internal static ITimsDataSet Create(string src, Stream dest, IRawDataConverter converter, bool updateTimestamp)
        => new TimsDataSet(new HmdFileWriter(dest, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));
}

/// <summary>
/// Holds the sources (named attribute values) of one settings object. Clear commits the attributes
/// set so far; Reset begins the object anew.
/// </summary>
internal abstract class SourceContainer : ISourceContainer, IResettable
{
    private readonly List<INamed> sources = new List<INamed>();

    /// <summary>
    /// Set by Clear and set back only by Reset; for a sample this alone is enough to have it
    /// written.
    /// </summary>
    internal bool Committed { get; private set; }

    /// <summary>
    /// Data sets and spectra are written only when this is set; committing them is not enough.
    /// </summary>
    internal bool Flushed { get; private set; }

    /// <summary>
    /// Returns the live list, so a caller's changes alter what GetAttributes reads.
    /// </summary>
    public List<INamed> GetSources() => sources;

    public void AddSource(INamed source) => sources.Add(source);

    public void Clear() => Committed = true;

    public virtual void Reset()
    {
        sources.Clear();
        // Both flags go back to false, so a reused container is left out of the output until it is
        // committed or flushed again.
        Committed = Flushed = false;
    }

    public virtual void Flush() => Flushed = true;

    /// <summary>The attribute values by name; a later value of a name wins.</summary>
    internal Dictionary<string, object> GetAttributes()
    {
        var result = new Dictionary<string, object>();
        foreach (var source in sources)
        {
            // Each source yields its object value, else its double value, else its display name; a
            // holder whose object value is null falls through the same way. For example, a double
            // holder with 12.5 stores a boxed 12.5, and a plain INamed stores its display name.
            result[source.GetName()] = (source as IValueHolder<object>)?.Value()
                ?? (source as IValueHolder<double>)?.Value() ?? (object)source.GetDisplayName();
        }
        return result;
    }
}

/// <summary>The written file: one sample (scan settings) and its data sets (frame infos).</summary>
internal sealed class TimsDataSet : ITimsDataSet
{
    private readonly HmdFileWriter writer;
    /// <summary>
    /// Each dictionary maps an index to its container, and entries stay until Reset.
    /// </summary>
    private readonly Dictionary<int, ScanSettings> samples = new Dictionary<int, ScanSettings>();
    private readonly Dictionary<int, FrameInfo> frameInfos = new Dictionary<int, FrameInfo>();
    private readonly Dictionary<int, QuantSettings> quanSettings = new Dictionary<int, QuantSettings>();
    private int activeSegment;

    internal TimsDataSet(HmdFileWriter writer) => this.writer = writer;

    public IScanSettings GetScanSettings(int index) => Get(samples, index);

    public IFrameInfo GetFrameInfo(int index) => frameInfos[index] = new FrameInfo(index);

    public IQuantSettings GetQuanSettings(int index) => Get(quanSettings, index);

    /// <summary>
    /// Counts every index ever passed to GetScanSettings, whether written or not, so it can exceed
    /// the number of measurements written.
    /// </summary>
    public int GetSegmentCount() => samples.Count;

    public void SetActiveSegment(int index) => activeSegment = index;

    /// <summary>
    /// A sample needs only Clear or Flush, and no data set check is made here, so a committed
    /// sample is written as a measurement even if no data set was flushed.
    /// </summary>
    internal IEnumerable<ScanSettings> GetSamples() => samples.Values.Where(x => x.Committed || x.Flushed);

    /// <summary>The data sets that were ended, in index order.</summary>
    internal IEnumerable<FrameInfo> GetDataSets() => frameInfos.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Flushed);

    public void Reset()
    {
        // The writer is kept; only Dispose releases it.
        samples.Clear();
        frameInfos.Clear();
        quanSettings.Clear();
    }

    /// <summary>Writes the collected sample and data sets to the Hive output.</summary>
    public void Flush() => HiveOutput.Write(this, writer);

    public void Dispose() => writer.Dispose();

    /// <summary>
    /// Creates the item on the first request for an index and returns that same instance
    /// afterwards, so calling GetScanSettings(2) twice gives one object.
    /// </summary>
    private static T Get<T>(Dictionary<int, T> items, int index) where T : new()
    {
        if (!items.TryGetValue(index, out var item))
        {
            items[index] = item = new T();
        }
        return item;
    }
}

/// <summary>The sample: its metadata and the data set counts per kind.</summary>
internal sealed class ScanSettings : SourceContainer, IScanSettings
{
    /// <summary>
    /// Stored as given, with no range checks.
    /// </summary>
    private int count, first, last, step, offset;

    public int GetCount() => count;
    public void SetCount(int value) => count = value;
    public int GetFirstIndex() => first;
    public void SetFirstIndex(int value) => first = value;
    public int GetLastIndex() => last;
    public void SetLastIndex(int value) => last = value;
    public int GetStep() => step;
    public void SetStep(int value) => step = value;
    public int GetOffset() => offset;
    public void SetOffset(int value) => offset = value;
}

/// <summary>One data set: the number of spectra (Id), its name, detector and spectra.</summary>
internal sealed class FrameInfo : SourceContainer, IFrameInfo
{
    /// <summary>
    /// Keyed by spectrum index; GetSpectra returns them ordered by that key, not by insertion
    /// order.
    /// </summary>
    private readonly Dictionary<uint, FrameSettings> frames = new Dictionary<uint, FrameSettings>();
    private uint id;
    private string name;
    private AlroliaValueRange<double> mzRange;
    private AlroliaDetectorTypes detectorType;

    internal FrameInfo(int index) => Index = index;

    /// <summary>
    /// Also returned as the detector id; HiveOutput builds the function name "Dataset 3" from it
    /// when the data set at index 3 has no name.
    /// </summary>
    internal int Index { get; }

    public uint GetId() => id;
    public void SetId(uint value) => id = value;
    public string GetName() => name;
    public void SetName(string value) => name = value;
    public int GetDetectorId() => Index;
    public AlroliaValueRange<double> GetMzRange() => mzRange;
    public void SetMzRange(AlroliaValueRange<double> value) => mzRange = value;
    public AlroliaDetectorTypes GetDetectorType() => detectorType;
    public void SetDetectorType(AlroliaDetectorTypes value) => detectorType = value;

    public IFrameSettings GetFrame(uint index) => frames[index] = new FrameSettings(index);

    /// <summary>The spectra that were ended, in index order.</summary>
    internal IEnumerable<FrameSettings> GetSpectra() => frames.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Flushed);
}

/// <summary>One spectrum: its attributes, centroid peaks and profile.</summary>
internal sealed class FrameSettings : SourceContainer, IFrameSettings
{
    internal FrameSettings(uint index) => Index = index;

    internal uint Index { get; }
    internal ushort MsLevel { get; private set; }
    internal uint? PrecursorScanId { get; private set; }
    internal double? CollisionEnergy { get; private set; }
    internal AlroliaPolarityTypes Polarity { get; private set; }
    internal ushort? PrecursorCharge { get; private set; }
    internal double? IsolationWidth { get; private set; }
    internal AlroliaValueRange<double> MzRange { get; private set; }
    internal double? RetentionTime { get; private set; }
    internal AlroliaValueRange<double> IntensityRange { get; private set; }
    internal bool? IsValid { get; private set; }
    /// <summary>
    /// These stay null until ApplyMassCalibration or Accumulate runs; HiveOutput then writes a
    /// centroid spectrum with empty arrays.
    /// </summary>
    internal double[] Mz { get; private set; }
    internal double[] Intensities { get; private set; }
    /// <summary>
    /// When set, HiveOutput writes a second spectrum for this frame whose function name ends in "
    /// profile".
    /// </summary>
    internal double[] ProfileMz { get; private set; }
    internal double[] ProfileIntensities { get; private set; }

    /// <summary>
    /// The ushort level widens to uint without change.
    /// </summary>
    public uint GetMsLevel() => MsLevel;
    public void SetMsLevel(ushort value) => MsLevel = value;
    public uint? GetPrecursorScanId() => PrecursorScanId;
    public void SetPrecursorScanId(uint? value) => PrecursorScanId = value;
    public double? GetCollisionEnergy() => CollisionEnergy;
    public void SetCollisionEnergy(double? value) => CollisionEnergy = value;
    public AlroliaPolarityTypes GetPolarity() => Polarity;
    public void SetPolarity(AlroliaPolarityTypes value) => Polarity = value;
    public ushort? GetPrecursorCharge() => PrecursorCharge;
    public void SetPrecursorCharge(ushort? value) => PrecursorCharge = value;
    public double? GetIsolationWidth() => IsolationWidth;
    public void SetIsolationWidth(double? value) => IsolationWidth = value;
    public AlroliaValueRange<double> GetMzRange() => MzRange;
    public void SetMzRange(AlroliaValueRange<double> value) => MzRange = value;
    public double? GetRetentionTime() => RetentionTime;
    public void SetRetentionTime(double? value) => RetentionTime = value;
    public AlroliaValueRange<double> GetIntensityRange() => IntensityRange;
    public void SetIntensityRange(AlroliaValueRange<double> value) => IntensityRange = value;
    public bool? GetIsValid() => IsValid;
    public void SetIsValid(bool? value) => IsValid = value;

    /// <summary>Sets the centroid peaks.</summary>
    public void ApplyMassCalibration(double[] mzValues, double[] intensities, bool flag)
    {
        // The arrays are stored by reference, so later changes made by the caller show up when the
        // data set is written.
        Mz = mzValues;
        Intensities = intensities;
    }

    /// <summary>Sets the profile.</summary>
    public void Normalize(double[] mzValues, double[] intensities)
    {
        // Stored by reference, as the centroid arrays are.
        ProfileMz = mzValues;
        ProfileIntensities = intensities;
    }

    /// <summary>Sets the centroid peaks from the first count entries of the arrays.</summary>
    public void Accumulate(int[] indices, double[] mzValues, double[] intensities, int count)
        => ApplyMassCalibration(mzValues.Take(count).ToArray(), intensities.Take(count).ToArray(), false);
}

/// <summary>Quantitation settings of a data set.</summary>
internal sealed class QuantSettings : SourceContainer, IQuantSettings
{
    private AlroliaValueRange<double> mzRange;
    private AlroliaDetectorTypes detectorType;
    private AlroliaQuanAnalysisTypes quanType;

    /// <summary>
    /// Always 0, whatever data set the settings belong to.
    /// </summary>
    public int GetDetectorId() => 0;
    public AlroliaValueRange<double> GetMzRange() => mzRange;
    public void SetMzRange(AlroliaValueRange<double> value) => mzRange = value;
    public AlroliaDetectorTypes GetDetectorType() => detectorType;
    public void SetDetectorType(AlroliaDetectorTypes value) => detectorType = value;
    public AlroliaQuanAnalysisTypes GetQuanAnalysisType() => quanType;
    public void SetQuanAnalysisType(AlroliaQuanAnalysisTypes value) => quanType = value;
    public void ApplyCalibration(double[] mzValues, double[] intensities) { }
}
