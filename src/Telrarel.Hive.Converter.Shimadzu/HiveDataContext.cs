/*
 * Joins the chromatogram builder's writer interfaces to an HmdFileWriter. The builder gets a
 * HiveChannel per id from CreateChromatogram or AddChromatogram, sets attributes on it through
 * SetData, and passes arrays through SetValues or SetChromatogram. At EndUpdate or EndDataSet the
 * channel turns these into one HmdChromatogram. MS scans (ScanWriter.FixPeaks) and PDA spectra
 * (HiveSpectrum.EndUpdate) go through their channel to the context in the same way. The context
 * begins the measurement from the sample section's entries at the first write, so sample
 * information set after that point never reaches the measurement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;

namespace Telrarel.Hive.Converter.Base
{
    /// <summary>
    /// The builder's writer (DataSourceContext and its sections and channels) joined to the kernel's
    /// HmdFileWriter: the sample section becomes the measurement, each channel one chromatogram, and
    /// spectrum channels write their scans as MS or DAD spectra.
    /// </summary>
    internal sealed class HiveDataContext : DataSourceContext
    {
        /// <summary>
        /// Owned by this context: Dispose disposes it, and Complete finishes it.
        /// </summary>
        private readonly HmdFileWriter writer;
        private readonly HiveSection section = new HiveSection();
        /// <summary>
        /// Keyed by chromatogram id, and an id given a second time replaces the earlier channel.
        /// GetChannel with an id that was never created throws, because it uses the dictionary
        /// indexer.
        /// </summary>
        private readonly SortedDictionary<int, HiveChannel> channels = new SortedDictionary<int, HiveChannel>();
        /// <summary>
        /// Set once by EnsureMeasurement and never cleared, not even by Reset, so BeginMeasurement
        /// runs at most once per context.
        /// </summary>
        private bool begun;

        internal HiveDataContext(HmdFileWriter writer) { this.writer = writer; }

        /// <summary>
        /// Whatever index is passed, the same single sample section comes back.
        /// </summary>
        public ReportSection GetReportSection(int index) => section;
        public ChartSource GetChannel(int index) => channels[index];
        public ChromatogramWriter GetQuantitationSettings(int index) => channels[index];
        public int GetCount() => channels.Count;
        public void SetActiveIndex(int index) { }
        /// <summary>
        /// Clears channels and section entries but leaves the begun flag as it is.
        /// </summary>
        public void Reset() { channels.Clear(); section.Reset(); }
        public void Prepare() { }
        /// <summary>
        /// ChromatogramBuilder.WriteChromatogram passes ++index here and steps index back when
        /// reading the data fails, so the next chromatogram reuses that id and replaces the channel
        /// that was never filled.
        /// </summary>
        public ChartSource CreateChromatogram(int id) => channels[id] = new HiveChannel(this, id);
        public ChromatogramWriter AddChromatogram(int id) => channels[id] = new HiveChannel(this, id);
        public AlroliaConversionResultDetail GetResult() => writer.Result;

        public void Complete()
        {
            // Ensures a measurement exists even when no spectrum or chromatogram was written,
            // before the writer completes.
            EnsureMeasurement();
            writer.Complete();
        }

        public void Dispose() => writer.Dispose();

        /// <summary>
        /// Both write paths begin the measurement before passing data on.
        /// </summary>
        internal void Write(HmdSpectrum spectrum) { EnsureMeasurement(); writer.WriteSpectrum(spectrum); }
        internal void Write(HmdChromatogram chromatogram) { EnsureMeasurement(); writer.WriteChromatogram(chromatogram); }

        /// <summary>The measurement begins with the sample section as it stands at the first data written.</summary>
        private void EnsureMeasurement()
        {
            if (begun)
                return;
            // The flag is set before the entries are read, so this body runs only for the first
            // write.
            begun = true;
            var m = new HmdMeasurement();
            // Only UserParam entries are read, and other entry kinds are skipped. Values are added
            // by SetData or Attributes.SetUserParam.
            foreach (var entry in section.GetEntries().OfType<UserParam>())
            {
                object v = entry.GetValue();
                string text = entry.GetDescription();
                switch (entry.GetName())
                {
                    // The sample name fills both the sample name and the measurement name.
                    case "SAMPLE_NAME": m.SampleName = m.Name = text; break;
                    case "SAMPLE_ID": m.SampleId = text; break;
                    case "OPERATOR_NAME": m.OperatorName = text; break;
                    case "DEVICE_TYPE": m.InstrumentModel = text; break;
                    case "VIAL_POSITION": m.VialNumber = text; break;
                    // A value that is not a DateTime leaves StartTime null.
                    case "ACQUISITION_DATETIME": m.StartTime = v as DateTime?; break;
                    // A missing or non-manufacturer value falls back to Shimadzu.
                    case "INSTRUMENT_MAKER": m.Manufacturer = v is AlroliaInstrumentManufacturers maker ? maker : AlroliaInstrumentManufacturers.Shimadzu; break;
                }
                // Every entry with a value, mapped ones included, is also copied into Properties
                // under its own name as invariant text.
                if (text != null)
                    m.Properties[entry.GetName()] = text;
            }
            writer.BeginMeasurement(m);
        }
    }

    /// <summary>A named value written by Attributes.SetUserParam or a channel's SetData/UpdateMetadata.</summary>
    internal sealed class UserParam : IValueSource<object>
    {
        private readonly string name;
        private readonly object value;
        internal UserParam(string name, object value) { this.name = name; this.value = value; }
        public string GetName() => name;
        public object GetValue() => value;
        /// <summary>The value as invariant text (null for no value).</summary>
        public string GetDescription() => value switch
        {
            null => null,
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }

    /// <summary>Entries plus the settings every section and channel shares.</summary>
    internal abstract class EntryList : AttributeWriter, IResettable
    {
        private readonly List<INamedEntry> entries = new List<INamedEntry>();
        public List<INamedEntry> GetEntries() => entries;
        /// <summary>
        /// Removing earlier entries with the same name keeps each name at most once, with the
        /// latest value last in the list.
        /// </summary>
        public void AddEntry(INamedEntry entry) { entries.RemoveAll(e => e.GetName() == entry.GetName()); entries.Add(entry); }
        public void ClearEntries() => entries.Clear();
        public virtual void Reset() => entries.Clear();
        public void Prepare() { }
        /// <summary>
        /// Returns the value under that name, or null when there is none or the entry does not
        /// carry a value.
        /// </summary>
        internal object Value(string name) => (entries.LastOrDefault(e => e.GetName() == name) as IValueSource<object>)?.GetValue();
    }

    /// <summary>The sample section (sample information of the measurement).</summary>
    internal sealed class HiveSection : EntryList, ReportSection
    {
        /// <summary>
        /// These are only stored for their getters. The start index is fixed at 0.
        /// </summary>
        private int endIndex, stepSize, repeatCount, delay;
        public int GetStartIndex() => 0;
        public int GetEndIndex() => endIndex;
        public void SetEndIndex(int value) => endIndex = value;
        public int GetStepSize() => stepSize;
        public void SetStepSize(int value) => stepSize = value;
        public int GetRepeatCount() => repeatCount;
        public void SetRepeatCount(int value) => repeatCount = value;
        public int GetDelay() => delay;
        public void SetDelay(int value) => delay = value;
    }

    /// <summary>
    /// One channel: a chromatogram (SetValues/SetChromatogram, written at EndUpdate/EndDataSet), an MS
    /// spectrum set (AppendBlankScan; each scan written when fixed) or a PDA set (GetSpectrum; each
    /// spectrum written at EndUpdate, and the channel's trace, the summed absorbance, at EndDataSet).
    /// </summary>
    internal sealed class HiveChannel : EntryList, ChartSource, ChromatogramWriter
    {
        private readonly HiveDataContext owner;
        private readonly int id;
        /// <summary>
        /// The detector starts as MS, so a channel whose detector type is never set writes a Quan
        /// chromatogram.
        /// </summary>
        private AlroliaDetectorTypes detector = AlroliaDetectorTypes.MS;
        private AlroliaQuanAnalysisTypes quanType;
        private AlroliaValueRange<double> wavelengthRange;
        private string channelName;
        private double[] times, intensities;
        /// <summary>
        /// Holds one point per DAD spectrum written through this channel: its retention time and
        /// the sum of its intensities.
        /// </summary>
        private readonly List<(double Time, double Sum)> pdaTrace = new List<(double, double)>();
        /// <summary>
        /// Ensures the channel's trace is written only once, whether EndUpdate or EndDataSet is
        /// called, and however often.
        /// </summary>
        private bool written;

        internal HiveChannel(HiveDataContext owner, int id) { this.owner = owner; this.id = id; }

        public int GetDetectorIndex() => id;
        public AlroliaValueRange<double> GetWavelengthRange() => wavelengthRange;
        public void SetWavelengthRange(AlroliaValueRange<double> range) => wavelengthRange = range;
        public AlroliaDetectorTypes GetDetectorType() => detector;
        public void SetDetectorType(AlroliaDetectorTypes detectorType) => detector = detectorType;
        public uint GetChannelId() => (uint)id;
        public void SetChannelId(uint channelId) { }
        public string GetChannelName() => channelName;
        public void SetChannelName(string name) => channelName = name;
        public SpectrumRecord GetMethodSettings(uint channelId) => null;
        public AlroliaQuanAnalysisTypes GetAnalysisType() => quanType;
        public void SetAnalysisType(AlroliaQuanAnalysisTypes analysisType) => quanType = analysisType;
        public void SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes type) => quanType = type;
        public void RecalculateQuantities(double[] xValues, double[] yValues) => SetChromatogram(xValues, yValues);
        public void Initialize() { }
        public void InitializeHeader() { }
        public void Complete() { }
        public void SetMassChromatogramType() => detector = AlroliaDetectorTypes.MS;
        public void SetData(string tag, object value) => AddEntry(new UserParam(tag, value));
        public void UpdateMetadata(string key, object value) => AddEntry(new UserParam(key, value));
        /// <summary>
        /// These settings are stored as entries, but EndDataSet does not read them into the
        /// chromatogram.
        /// </summary>
        public void SetOrdinal(uint ordinal) => SetData("ordinal", ordinal);
        public void SetScanRange(AlroliaValueRange<double> range) => SetData("scanRange", range);
        public void SetPointCount(uint count) => SetData("pointCount", count);
        public void BeginUpdate() { }
        /// <summary>
        /// Each time is divided by 60000 to match the "min" retention-time label the builder sets,
        /// so 90000 becomes 1.5. SetChromatogram takes times without scaling.
        /// </summary>
        public void SetValues(double[] times, double[] intensities) => SetChromatogram(times.Select(t => t / 60000d).ToArray(), intensities);
        public void EndUpdate() => EndDataSet();
        public void BeginDataSet() { }
        /// <summary>
        /// The arrays are stored by reference and read only when the trace is written.
        /// </summary>
        public void SetChromatogram(double[] times, double[] intensities) { this.times = times; this.intensities = intensities; }
        public ScanWriter AppendBlankScan(uint scanNumber) => new ScanWriter(this, scanNumber);
        public SpectrumRecord GetSpectrum(uint number) => new HiveSpectrum(this);

        internal void Write(HmdSpectrum spectrum)
        {
            // Only DAD spectra add to the trace. MS scans are passed on without it.
            if (spectrum.AnalysisType == AlroliaAnalysisTypes.DAD)
                pdaTrace.Add((spectrum.RetentionTime, spectrum.Intensity.Sum()));
            owner.Write(spectrum);
        }

        /// <summary>Writes the channel's trace once: its chromatogram, or the summed PDA spectra.</summary>
        public void EndDataSet()
        {
            if (written)
                return;
            // A chromatogram set by SetValues or SetChromatogram takes precedence over the
            // collected PDA trace.
            if (times == null && pdaTrace.Count > 0)
            {
                times = pdaTrace.Select(p => p.Time).ToArray();
                intensities = pdaTrace.Select(p => p.Sum).ToArray();
            }
            // With no data nothing is written and the flag stays false, so a later call after data
            // arrives still writes.
            if (times == null)
                return;
            // The flag is set before the write, so the trace is not written a second time even if
            // a later call comes in.
            written = true;
            // Any detector other than MS counts as analog, apart from DAD, which keeps its own
            // analysis type below.
            bool analog = detector != AlroliaDetectorTypes.MS;
            // The name is the TITLE entry, then the precursor name, then a default: channel 3 with
            // an MS detector gives "TIC 3". Polarity and m/z values must be stored with exactly
            // these types. An m/z stored as an int or float, for example, becomes null. Times and
            // intensities are narrowed to float.
            owner.Write(new HmdChromatogram
            {
                Name = Value("TITLE") as string ?? Value(AlroliaDataTags.AlroliaPrecursorName) as string ?? (detector == AlroliaDetectorTypes.DAD ? "PDA TIC" : "TIC " + id),
                AnalysisType = detector == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : analog ? AlroliaAnalysisTypes.Analog : AlroliaAnalysisTypes.Quan,
                QuanType = quanType,
                Polarity = Value(AlroliaDataTags.AlroliaChromPolarityType) is AlroliaPolarityTypes p ? p : AlroliaPolarityTypes.NA,
                PrecursorMz = Value(AlroliaDataTags.AlroliaPrecursorMZ) as double?,
                ProductMz = Value(AlroliaDataTags.AlroliaProductMZ) as double?,
                CollisionEnergy = Value(AlroliaDataTags.AlroliaCollisionEnergy) as double?,
                Times = times.Select(t => (float)t).ToArray(),
                Intensities = intensities.Select(v => (float)v).ToArray(),
            });
        }
    }

    /// <summary>One PDA spectrum of a channel; written at EndUpdate.</summary>
    internal sealed class HiveSpectrum : EntryList, SpectrumRecord
    {
        /// <summary>
        /// Only the retention time and the points reach the written spectrum. The remaining
        /// settings are held just for their getters.
        /// </summary>
        private readonly HiveChannel channel;
        private double? retentionTime;
        private double[] x, y;
        private AlroliaPolarityTypes polarity;
        private uint? optionalCount; private double? threshold, tolerance, baseline; private ushort? windowSize; private bool? enabled;
        private AlroliaValueRange<double> range, limits;

        internal HiveSpectrum(HiveChannel channel) { this.channel = channel; }

        public void BeginUpdate() { }
        public void SetRetentionTime(double? minutes) => retentionTime = minutes;
        public void SetPoints(double[] xValues, double[] yValues, bool centroid) { x = xValues; y = yValues; }
        /// <summary>
        /// Each call writes a new spectrum, so calling it twice writes the spectrum twice. Missing
        /// points become empty arrays, and a missing retention time becomes 0.
        /// </summary>
        public void EndUpdate() => channel.Write(new HmdSpectrum
        {
            AnalysisType = AlroliaAnalysisTypes.DAD, RetentionTime = retentionTime ?? 0, Mz = x ?? new double[0], Intensity = y ?? new double[0],
        });

        /// <summary>
        /// A spectrum reports the id of the channel that created it.
        /// </summary>
        public uint GetId() => channel.GetChannelId();
        public uint? GetOptionalCount() => optionalCount;
        public void SetOptionalCount(uint? count) => optionalCount = count;
        public double? GetThreshold() => threshold;
        public void SetThreshold(double? value) => threshold = value;
        public AlroliaPolarityTypes GetPolarity() => polarity;
        public void SetPolarity(AlroliaPolarityTypes value) => polarity = value;
        public ushort? GetWindowSize() => windowSize;
        public void SetWindowSize(ushort? value) => windowSize = value;
        public double? GetTolerance() => tolerance;
        public void SetTolerance(double? value) => tolerance = value;
        public AlroliaValueRange<double> GetRange() => range;
        public void SetRange(AlroliaValueRange<double> value) => range = value;
        public double? GetBaseline() => baseline;
        public void SetBaseline(double? value) => baseline = value;
        public AlroliaValueRange<double> GetLimits() => limits;
        public void SetLimits(AlroliaValueRange<double> value) => limits = value;
        public bool? GetEnabledFlag() => enabled;
        public void SetEnabledFlag(bool? value) => enabled = value;
        public void ApplyCorrection(double[] xValues, double[] yValues, bool flag) => SetPoints(xValues, yValues, flag);
        public void ComputeResiduals(double[] xValues, double[] yValues) { }
        public void FitCurve(int[] indices, double[] xValues, double[] yValues, int order) { }
    }

    /// <summary>One MS scan of a spectrum channel; written when its peaks are fixed.</summary>
    internal sealed class ScanWriter
    {
        private readonly HiveChannel channel;
        /// <summary>
        /// One spectrum object is kept for the whole scan and is centroid unless SetProfilePeaks
        /// replaces the peaks.
        /// </summary>
        private readonly HmdSpectrum spectrum = new HmdSpectrum { IsCentroid = true };
        private readonly uint number;
        private ushort? msLevel;
        private readonly Dictionary<string, object> metadata = new Dictionary<string, object>();

        internal ScanWriter(HiveChannel channel, uint number) { this.channel = channel; this.number = number; }

        public void SetScanNoPointer() => metadata["scanNo"] = number;
        public void SetIonPolarPointer(AlroliaPolarityTypes polarity) => spectrum.Polarity = polarity;
        /// <summary>
        /// A null level is written as MS level 1, while GetMsLevel still returns null.
        /// </summary>
        public void SetMsLevelPointer(ushort? level) { msLevel = level; spectrum.MsLevel = level ?? 1; }
        public void SetRawScanNo(uint scanNo) => metadata["rawScanNo"] = scanNo;
        public void SetTimeMinPointer(double? minutes) => spectrum.RetentionTime = minutes ?? 0;
        /// <summary>The MS level stored for the scan.</summary>
        public ushort? GetMsLevel() => msLevel;
        public void SetCollisionEnergyPointer(double? ce) => spectrum.CollisionEnergy = ce;
        public void SetPrecursorMzPointer(double? mz) => spectrum.PrecursorMz = mz;
        public void SetPrecursorMzRangePointer(AlroliaValueRange<double> range) => metadata["precursorRange"] = range;
        public void SetHasProfile(bool? hasProfile) => metadata["hasProfile"] = hasProfile;
        public void UpdateMetadata(string key, object value) => metadata[key] = value;
        /// <summary>
        /// Resets both arrays to empty, so AddPeaks afterwards starts from nothing and any earlier
        /// peaks of this scan are dropped.
        /// </summary>
        public void DeclarePeaks() { spectrum.Mz = new double[0]; spectrum.Intensity = new double[0]; }
        public void AddPeaks(double[] mz, double[] intensity, bool profile)
        {
            // Each call copies the arrays and appends the new points, so calls with 3 and then 2
            // peaks leave 5. The profile flag is not used.
            spectrum.Mz = spectrum.Mz.Concat(mz).ToArray();
            spectrum.Intensity = spectrum.Intensity.Concat(intensity).ToArray();
        }
        /// <summary>Profile points, when kept, replace the centroid peaks in the written spectrum.</summary>
        public void SetProfilePeaks(double[] mz, double[] intensity) { spectrum.Mz = mz; spectrum.Intensity = intensity; spectrum.IsCentroid = false; }
        public void FixPeaks()
        {
            // The scan type comes from an "acqMode" value given to UpdateMetadata. A missing or
            // non-string value gives null. The other metadata entries are not written.
            spectrum.ScanType = metadata.TryGetValue("acqMode", out var mode) ? mode as string : null;
            // The spectrum goes through the channel, which passes it to the context. Calling
            // FixPeaks again writes the scan again.
            channel.Write(spectrum);
        }
    }
}
