/*
 * Bridges a record-style importer to HmdFileWriter: AlroliaWriter hands out one Sample at a time,
 * and function records created for it, such as SpectrumOrChromatogram, write through that sample's
 * writer. A sample collects its values in a dictionary and turns them into one measurement the
 * first time Open runs. That happens when its first function record begins, or when the sample
 * ends without any. Function records share the sample's XyList; on EndRecord each writes as
 * chromatograms only the XY lists appended since it began, and spectrum timepoints write one
 * spectrum each. Calls must nest: BeginSample, then the values, then records inside it, then the
 * sample's EndRecord, which also reports progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telrarel.Hive.Converter;

namespace Telrarel.ALROLIA.Common.Hive
{
    /// <summary>A record that is begun and ended.</summary>
    internal interface IRecordScope
    {
        void BeginRecord();
        void EndRecord();
    }

    /// <summary>A record of a quantitative function (MRM or a trace) with its quan type.</summary>
    internal interface QuanFunctionRecord
    {
        /// <summary>
        /// HiveDataCore.EndRecord finds this through a type test; records that do not implement it
        /// are written with quan type NA.
        /// </summary>
        AlroliaQuanAnalysisTypes QuanType { get; set; }
    }

    /// <summary>
    /// The Hive document of the ABF V1 plug-in: joins the importer's samples and records to the
    /// program's Hive writer (HmdFileWriter). A sample becomes a measurement, a spectrum record one
    /// function of spectra, an XY record one chromatogram.
    /// </summary>
    internal sealed class AlroliaWriter : IRecordScope
    {
        /// <summary>
        /// The sample that AddSpectrum and AddMs3dData attach new records to; null until
        /// BeginSample, and replaced without being ended by the next BeginSample.
        /// </summary>
        private Sample current;

        public AlroliaWriter(HmdFileWriter writer)
        {
            this.Writer = writer;
            // The flags are computed once here; nothing reads writer.Options again afterwards.
            this.Option = new AlroliaWriterOption(writer.Options);
        }

        public HmdFileWriter Writer { get; }

        public AlroliaWriterOption Option { get; }

        /// <summary>
        /// Used as the divisor for per-sample progress in Sample.EndRecord; while it is zero that
        /// report is skipped.
        /// </summary>
        public int SampleCount { get; private set; }

        /// <summary>
        /// Starts the document by reporting zero progress; nothing is written to the file yet.
        /// </summary>
        public void BeginRecord() => this.Writer.ReportProgress(0f);

        /// <summary>Ends the document: writes the index of the .hmd file.</summary>
        public void EndRecord() => this.Writer.Complete();

        public void BeginSamples(int count) => this.SampleCount = count;

        /// <summary>
        /// Nothing here ends the previous sample, so the caller must call its EndRecord before
        /// beginning the next one.
        /// </summary>
        public Sample BeginSample(int number) => this.current = new Sample(this, number);

        /// <summary>
        /// Records attach to current, so this must follow BeginSample; otherwise the record holds a
        /// null sample and throws once it begins.
        /// </summary>
        public SpectrumOrChromatogram AddSpectrum(int number) => new SpectrumOrChromatogram(this.current, number);

        public QuantitativeAnalysis AddMs3dData(int number) => new QuantitativeAnalysis(this.current) { Number = number };
    }

    /// <summary>The extraction settings, read from the conversion options.</summary>
    internal sealed class AlroliaWriterOption
    {
        public AlroliaWriterOption(RawDataConversionOptionsAbs options)
        {
            // Missing options fall back to All for both selections.
            var analysis = options?.DesiredAnalysisType ?? AlroliaAnalysisTypes.All;
            var quan = options?.DesiredQuanAnalysisType ?? AlroliaQuanAnalysisTypes.All;
            // Each flag tests one bit of the flag enum; for example, Qual together with DAD turns
            // on AlroliaMsExtract and Tc_AlroliaStaExtract and leaves the other two analysis flags
            // off.
            this.AlroliaMsExtract = (analysis & AlroliaAnalysisTypes.Qual) != 0;
            this.Tc_AlroliaMsExtract = (analysis & AlroliaAnalysisTypes.Quan) != 0;
            this.Tc_AlroliaRecScanExtract = (analysis & AlroliaAnalysisTypes.Analog) != 0;
            this.Tc_AlroliaStaExtract = (analysis & AlroliaAnalysisTypes.DAD) != 0;
            // SIM drives Tc_GetMrmQual and SRM drives Tc_GetMrmQuan; no other quan bit has a flag.
            this.Tc_GetMrmQual = (quan & AlroliaQuanAnalysisTypes.SIM) != 0;
            this.Tc_GetMrmQuan = (quan & AlroliaQuanAnalysisTypes.SRM) != 0;
        }

        public bool AlroliaMsExtract { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays false unless a caller sets it.
        /// </summary>
        public bool ConvertPosNegWavelengthData { get; set; }
        public bool Tc_AlroliaMsExtract { get; set; }
        public bool Tc_GetMrmQual { get; set; }
        public bool Tc_GetMrmQuan { get; set; }
        public bool Tc_AlroliaRecScanExtract { get; set; }
        public bool Tc_AlroliaStaExtract { get; set; }
    }

    /// <summary>Base of the importers: the Hive document, the settings, cancellation and the data counts.</summary>
    internal abstract class AlroliaBaseWriter : IDisposable
    {
        protected bool _disposed;

        /// <summary>
        /// Null until Init runs, so CancelCheck and anything else that reads Hive or Controller
        /// needs Init first.
        /// </summary>
        protected AlroliaWriter Hive { get; private set; }

        /// <summary>
        /// The same object as Hive, under a second name.
        /// </summary>
        protected AlroliaWriter Controller => this.Hive;

        protected int WavelengthDataCount { get; set; }
        protected int ChromatogramCount { get; set; }
        protected int SpectrumCount { get; set; }
        protected int Ms3dCount { get; set; }

        protected void Init(AlroliaWriter writer) => this.Hive = writer;

        /// <summary>
        /// Throws from the Hive writer once cancellation has been requested, which ends the
        /// conversion step that is running.
        /// </summary>
        protected void CancelCheck() => this.Hive.Writer.ThrowIfCancellationRequested();

        public abstract void OpenFile(string originalData);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets _disposed; the Hive document is neither completed nor disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this._disposed = true;
        }
    }

    /// <summary>
    /// One sample (measurement). Its values become the measurement written when its first record
    /// begins (or when it ends without records).
    /// </summary>
    internal sealed class Sample : IRecordScope
    {
        /// <summary>
        /// Keyed by SampleDataKeys names; setting a key again overwrites it, and every entry also
        /// becomes a measurement property in Open.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Guards Open so the measurement begins only once, however many records begin.
        /// </summary>
        private bool opened;

        public Sample(AlroliaWriter hive, int number)
        {
            this.Hive = hive;
            this.Number = number;
        }

        public AlroliaWriter Hive { get; }

        public int Number { get; }

        public SampleData Data { get; } = new SampleData();

        public Configuration SampleConfig { get; } = new Configuration();

        /// <summary>
        /// Clears the values, so sample values must be set after BeginRecord and before Open to
        /// reach the measurement.
        /// </summary>
        public void BeginRecord() => this.values.Clear();

        public void SetIfNotNull(string key, string value)
        {
            if (value != null) this.values[key] = value;
        }

        /// <summary>
        /// An enum cannot be null, so this always stores; Open unboxes the value from the
        /// InstrumentManufacturers key.
        /// </summary>
        public void SetIfNotNull(string key, AlroliaInstrumentManufacturers value) => this.values[key] = value;

        /// <summary>Stores the converted text; a null text or a failed conversion stores nothing.</summary>
        public void SetIfNotNull<T>(string key, string value, Func<string, T?> convert) where T : struct
        {
            // convert runs only on non-null text; if it returns null for text such as "abc",
            // nothing is stored and any earlier value for the key stays.
            var converted = value == null ? null : convert(value);
            if (converted.HasValue) this.values[key] = converted.Value;
        }

        public void Commit()
        {
        }

        /// <summary>Begins the measurement of this sample once.</summary>
        public void Open()
        {
            // Later calls return at once, so values set after the first Open never reach the
            // measurement.
            if (this.opened) return;
            this.opened = true;
            // Named fields take text values, and a missing key or a non-string value gives null;
            // StartTime is set only when MeasurementDate holds a DateTime.
            var measurement = new HmdMeasurement
            {
                Name = this.Text(SampleDataKeys.FileNameWithoutPath),
                SampleName = this.Text(SampleDataKeys.SampleName),
                SampleId = this.Text(SampleDataKeys.SampleID),
                OperatorName = this.Text(SampleDataKeys.MeasurementOperator),
                InstrumentModel = this.Text(SampleDataKeys.InstrumentName),
                VialNumber = this.Text(SampleDataKeys.VialPosition),
                StartTime = this.values.TryGetValue(SampleDataKeys.MeasurementDate, out var date) ? date as DateTime? : null,
            };
            if (this.values.TryGetValue(SampleDataKeys.InstrumentManufacturers, out var maker))
            {
                // Unboxing cast: the key must hold an AlroliaInstrumentManufacturers, as stored by
                // the enum overload of SetIfNotNull; a value of another type here throws
                // InvalidCastException.
                measurement.Manufacturer = (AlroliaInstrumentManufacturers)maker;
            }
            foreach (var pair in this.values)
            {
                // Each value is also copied as text; dates use the round-trip "o" form so they
                // parse back exactly, and other values use invariant culture, so decimals are
                // written with a dot.
                measurement.Properties[pair.Key] = pair.Value is DateTime time ? time.ToString("o", CultureInfo.InvariantCulture) : System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            this.Hive.Writer.BeginMeasurement(measurement);
        }

        public void EndRecord()
        {
            // Opening here means a sample with no records still yields a measurement, with no
            // data, before it is ended.
            this.Open();
            this.Hive.Writer.EndMeasurement();
            // Progress is Number divided by SampleCount; for example, sample 3 of 4 reports 0.75,
            // and with SampleCount zero nothing is reported.
            if (this.Hive.SampleCount > 0) this.Hive.Writer.ReportProgress((float)this.Number / this.Hive.SampleCount);
        }

        private string Text(string key) => this.values.TryGetValue(key, out var value) ? value as string : null;

        /// <summary>The size limits of the sample's XY lists.</summary>
        internal sealed class Configuration
        {
            /// <summary>
            /// int.MaxValue sets no cap, because XyStore.Put takes the smaller of this value and
            /// the array lengths.
            /// </summary>
            public int MassXyEntryMax { get; set; } = int.MaxValue;
            public int WavelengthXyEntryMax { get; set; } = int.MaxValue;
        }
    }

    /// <summary>The XY lists of a sample; Xy.Put fills one list.</summary>
    internal sealed class SampleData
    {
        /// <summary>
        /// Shared by every function record of the sample; each record writes, by index, only the
        /// lists appended while it is open.
        /// </summary>
        public List<Xy> XyList { get; } = new List<Xy>();

        public XyStore Xy { get; } = new XyStore();

        internal sealed class XyStore
        {
            /// <summary>Stores at most entryMax points into the list.</summary>
            public void Put(Xy xy, double[] x, double[] y, int entryMax)
            {
                // The point count is the shorter array capped by entryMax; for example, x of 5, y
                // of 4 and entryMax 3 give 3, and the extra points are dropped.
                int count = Math.Min(Math.Min(x.Length, y.Length), entryMax);
                // Take and ToArray copy into new arrays, so the caller can reuse its arrays after
                // Put.
                xy.X = x.Take(count).ToArray();
                xy.Y = y.Take(count).ToArray();
                // Put does not add xy to XyList; HiveDataCore.EndRecord writes the list only if
                // the caller has also added it there.
                xy.EntrySize.Set(count);
            }
        }
    }

    /// <summary>One XY list (a chromatogram trace).</summary>
    internal sealed class Xy
    {
        public EntryCount EntrySize { get; } = new EntryCount();

        /// <summary>
        /// Empty by default, so an XY list that is never filled converts to an empty chromatogram
        /// instead of passing null to Array.ConvertAll.
        /// </summary>
        public double[] X { get; set; } = new double[0];

        public double[] Y { get; set; } = new double[0];

        internal sealed class EntryCount
        {
            public int Value { get; private set; }

            public void Set(int value) => this.Value = value;
        }
    }

    /// <summary>
    /// A function record of a sample. EndRecord writes the XY lists put during the record as
    /// chromatograms named by its description.
    /// </summary>
    internal abstract class HiveDataCore : IRecordScope
    {
        protected readonly List<double> positions = new List<double>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        /// <summary>
        /// Index into the sample's shared XyList where this record's own lists begin; lists before
        /// it belong to earlier records and are not written again.
        /// </summary>
        private int firstXy;

        protected HiveDataCore(Sample sample)
        {
            this.Sample = sample;
        }

        public Sample Sample { get; }

        public int Number { get; set; }

        public AlroliaValueRange<double> RtRange { get; set; }

        public AlroliaDetectorTypes Detector { get; set; }

        /// <summary>The record's name: its description, or its kind and number.</summary>
        public string Type => this.Get(TcChromDataKeys.Description) ?? string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.Detector, this.Number);

        /// <summary>
        /// Null values are skipped, so a missing description, Q1 or Q3 leaves the key absent and
        /// Get returns null for it.
        /// </summary>
        public void SetIfNotNull(string key, string value)
        {
            if (value != null) this.values[key] = value;
        }

        public string Get(string key) => this.values.TryGetValue(key, out var value) ? value : null;

        public virtual void BeginRecord()
        {
            // Reset runs first, to drop the previous record's values and mark where this record's
            // XY lists start; Open then begins the sample's measurement, which must exist before
            // any chromatogram or spectrum is written.
            this.Reset();
            this.Sample.Open();
        }

        public virtual void Commit()
        {
        }

        public virtual void EndRecord()
        {
            var list = this.Sample.Data.XyList;
            // Writes each list appended since BeginRecord, all under the same name; for example,
            // with firstXy 2 and three lists in XyList, only index 2 is written.
            for (int i = this.firstXy; i < list.Count; i++)
            {
                // MS records go out as Quan, DAD as DAD and every other detector as Analog; Q1 and
                // Q3 become the precursor and product m/z, and times and values are narrowed to
                // float.
                this.Sample.Hive.Writer.WriteChromatogram(new HmdChromatogram
                {
                    Name = this.Type,
                    AnalysisType = this.Detector == AlroliaDetectorTypes.MS ? AlroliaAnalysisTypes.Quan : this.Detector == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Analog,
                    QuanType = (this as QuanFunctionRecord)?.QuanType ?? AlroliaQuanAnalysisTypes.NA,
                    PrecursorMz = ParseNumber(this.Get(TcChromDataKeys.Q1)),
                    ProductMz = ParseNumber(this.Get(TcChromDataKeys.Q3)),
                    Times = Array.ConvertAll(list[i].X, t => (float)t),
                    Intensities = Array.ConvertAll(list[i].Y, v => (float)v),
                });
            }
            // Moves the start past the written lists, so a second EndRecord without a new
            // BeginRecord writes nothing twice.
            this.firstXy = list.Count;
        }

        protected virtual void Reset()
        {
            this.values.Clear();
            // Detector goes back to NA, so a record whose detector is never set is written as
            // Analog and, without a description, named "NA" followed by its number.
            this.RtRange = null;
            this.Detector = AlroliaDetectorTypes.NA;
            this.firstXy = this.Sample.Data.XyList.Count;
        }

        /// <summary>
        /// Invariant parse: null text, unparsable text and a value of 0 all give null, so "0" gives
        /// null and "305.2" gives 305.2.
        /// </summary>
        private static double? ParseNumber(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value != 0 ? value : (double?)null;
    }

    /// <summary>A function record of spectra: each timepoint is written as one spectrum when it ends.</summary>
    internal sealed class SpectrumOrChromatogram : HiveDataCore
    {
        public SpectrumOrChromatogram(Sample sample, int number) : base(sample)
        {
            this.Number = number;
        }

        public uint EntrySize { get; set; }

        public Timepoint AddTimepoint(uint number) => new Timepoint(this);

        /// <summary>Makes the XY lists of records.</summary>
        internal static class SpectrumDataBase
        {
            public static Xy AddXy() => new Xy();
        }

        internal sealed class Timepoint : IRecordScope
        {
            private readonly SpectrumOrChromatogram owner;
            /// <summary>
            /// Each timepoint builds its own spectrum, filled by SetMzIntensityValues and finished
            /// in EndRecord.
            /// </summary>
            private readonly HmdSpectrum spectrum = new HmdSpectrum();

            public Timepoint(SpectrumOrChromatogram owner)
            {
                this.owner = owner;
            }

            public uint Nr { get; set; }
            public double Rt { get; set; }
            public int MsLevel { get; set; } = 1;
            public AlroliaPolarityTypes Polarity { get; set; }

            public void BeginRecord()
            {
            }

            public void SetMzIntensityValues(float[] mz, float[] intensity, bool isCentroid)
            {
                // The float arrays are widened into new double arrays, so the caller's buffers are
                // not kept.
                this.spectrum.Mz = Array.ConvertAll(mz, v => (double)v);
                this.spectrum.Intensity = Array.ConvertAll(intensity, v => (double)v);
                this.spectrum.IsCentroid = isCentroid;
            }

            public void EndRecord()
            {
                // The name, analysis type and detector are read from the owning record when the
                // timepoint ends, so the record's description and detector must be set before
                // then; MS gives Qual and any other detector gives DAD.
                this.spectrum.Function = this.owner.Type;
                this.spectrum.AnalysisType = this.owner.Detector == AlroliaDetectorTypes.MS ? AlroliaAnalysisTypes.Qual : AlroliaAnalysisTypes.DAD;
                this.spectrum.MsLevel = this.MsLevel;
                this.spectrum.Polarity = this.Polarity;
                this.spectrum.RetentionTime = this.Rt;
                // Written at once, inside the measurement that the owning record's BeginRecord
                // opened.
                this.owner.Sample.Hive.Writer.WriteSpectrum(this.spectrum);
            }
        }
    }

    /// <summary>The registry of the record types written, each with its analysis type once.</summary>
    internal sealed class HiveDataFileList
    {
        /// <summary>
        /// A single process-wide registry shared by every conversion.
        /// </summary>
        public static HiveDataFileList Instance { get; } = new HiveDataFileList();

        /// <summary>
        /// A set of (type, analysis type) pairs: the same pair added twice is kept once, while one
        /// type added with two analysis types is kept twice.
        /// </summary>
        private readonly HashSet<KeyValuePair<string, AlroliaAnalysisTypes>> entries = new HashSet<KeyValuePair<string, AlroliaAnalysisTypes>>();

        public IReadOnlyCollection<KeyValuePair<string, AlroliaAnalysisTypes>> Entries => this.entries;

        public void Add(string type, AlroliaAnalysisTypes analysisType)
        {
            // Locked so concurrent Adds through the shared instance are serialized.
            lock (this.entries) this.entries.Add(new KeyValuePair<string, AlroliaAnalysisTypes>(type, analysisType));
        }
    }

    /// <summary>Value names of a sample.</summary>
    internal static class SampleDataKeys
    {
        public const string FileNameWithoutPath = "FileNameWithoutPath";
        public const string AcquisitionMethod = "AcquisitionMethod";
        public const string InstrumentManufacturers = "InstrumentManufacturers";
        public const string InstrumentMaker = "InstrumentMaker";
        public const string InstrumentName = "InstrumentName";
        public const string MeasurementDate = "MeasurementDate";
        public const string MeasurementOperator = "MeasurementOperator";
        public const string OriginalPath = "OriginalPath";
        public const string PlateCode = "PlateCode";
        public const string PlatePosition = "PlatePosition";
        public const string ProcessMethod = "ProcessMethod";
        public const string RackCode = "RackCode";
        public const string RackPosition = "RackPosition";
        public const string SampleID = "SampleID";
        public const string SampleName = "SampleName";
        public const string TrayName = "TrayName";
        public const string VialPosition = "VialPosition";
        public const string FunctionCount = "FunctionCount";
    }

    /// <summary>Value names of a function record.</summary>
    internal static class TcChromDataKeys
    {
        public const string Description = "Description";
        /// <summary>
        /// Q1 and Q3 are parsed in HiveDataCore.EndRecord as the precursor and product m/z.
        /// </summary>
        public const string Q1 = "Q1";
        public const string Q3 = "Q3";
    }

    /// <summary>File names of source paths.</summary>
    internal static class AlroliaPath
    {
        /// <summary>The file name of a path; null for null, and the text itself when it is not a valid path.</summary>
        public static string GetFileName(string path)
        {
            try
            {
                // Path.GetFileName can throw ArgumentException for invalid path characters on some
                // runtimes; the catch then returns the input whole.
                return Path.GetFileName(path);
            }
            catch (ArgumentException)
            {
                return path;
            }
        }
    }
}

/// <summary>One point of a chromatogram.</summary>
internal readonly struct ChromaPoint
{
    public ChromaPoint(double time, double value)
    {
        this.Time = time;
        this.Value = value;
    }

    public double Time { get; }

    public double Value { get; }
}

/// <summary>
/// Has no named members; any value cast to it is written by ValueWriter in its uint form.
/// </summary>
internal enum ValueKind : uint
{
}

/// <summary>The value stream ValueHolder writes into.</summary>
internal sealed class ValueWriter
{
    private readonly BinaryWriter writer;

    public ValueWriter(Stream stream)
    {
        this.writer = new BinaryWriter(stream);
    }

    /// <summary>
    /// Each kind takes 4 bytes and each long 8 bytes, little-endian, written in call order with no
    /// framing.
    /// </summary>
    public void Write(ValueKind kind) => this.writer.Write((uint)kind);

    public void Write(long value) => this.writer.Write(value);
}
