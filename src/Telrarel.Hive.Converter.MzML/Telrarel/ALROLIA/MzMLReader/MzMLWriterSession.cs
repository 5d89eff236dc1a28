/*
 * Collects the spectra and chromatograms of one mzML run in memory and writes them to an
 * HmdFileWriter when the session is committed. RawCommonData exposes the conversion options.
 * SpectrumInfo and ChromatogramInfo hold one scan each, and RawMSData pushes each scan through
 * WriteTo into a per-index AcquisitionRecord of channel 1 (MS) or channel 2 (DAD) of an
 * MzMLSession. The session creates scan settings, channels and analyses on first request and keeps
 * them in sorted dictionaries, so Commit emits them in index order. Settings entries reach the
 * output only after their record's Commit has moved them into Committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using CVID = Telrarel.ALROLIA.PWizXML.PWizCV.CVID;

namespace Telrarel.ALROLIA.MzMLReader
{
    /// <summary>The conversion options as the parser reads them.</summary>
    internal sealed class RawCommonData
    {
        private readonly RawDataConversionOptionsAbs options;

        internal RawCommonData(RawDataConversionOptionsAbs options)
        {
            this.options = options;
        }

        internal RawDataConversionOptionsAbs GetOptions() => options;

        /// <summary>Keep only MS1 spectra (MS2 and higher are counted, not written).</summary>
        internal bool IsTmsOnly() => options.KeepOnlyMs1Spectra;

        /// <summary>Whether a centroided profile spectrum is written without its profile (else the profile is kept beside it).</summary>
        internal bool SaveCentroid() => !options.KeepProfileSpectra;
    }

    /// <summary>What an MS spectrum and a DAD spectrum carry: index, scan number, retention time (s) and arrays.</summary>
    internal abstract class ScanData : IOptionalSettings
    {
        private uint index;
        private uint? optionalIndex;
        private double? optionalLevel;
        /// <summary>
        /// Empty rather than null, so WriteTo never hands null arrays to the target even for a scan
        /// whose data setter was never called.
        /// </summary>
        protected double[] xValues = new double[0];
        protected double[] yValues = new double[0];

        public uint GetIndex() => index;
        public void SetIndex(uint value) => index = value;
        public uint? GetOptionalIndex() => optionalIndex;
        public void SetOptionalIndex(uint? value) => optionalIndex = value;
        public double? GetOptionalLevel() => optionalLevel;
        public void SetOptionalLevel(double? value) => optionalLevel = value;
        internal void SetDataIndex(uint value) => index = value;

        /// <summary>
        /// Null input gives an empty array; a count above the length keeps every value and a
        /// negative count keeps none, e.g. count 3 of [1,2,3,4,5] gives [1,2,3].
        /// </summary>
        protected static double[] Take(int count, double[] values) => values == null ? new double[0] : values.Take(count).ToArray();

        /// <summary>Writes the scan into its slot of a channel.</summary>
        internal virtual void WriteTo(IAcquisitionSettings target)
        {
            // Scan number, retention time and arrays are written with mode true, i.e. as
            // centroided peaks; SpectrumInfo calls this first and then rewrites the arrays with
            // its own mode.
            target.SetOptionalIndex(optionalIndex);
            target.SetOptionalLevel(optionalLevel);
            target.CorrectWithMode(xValues, yValues, true);
        }
    }

    internal sealed class SpectrumInfo : ScanData
    {
        private ushort? msLevel;
        private AlroliaPolarityTypes polarity;
        private double? lowerMz, upperMz, precursorMz, isolationLower, isolationUpper;
        /// <summary>
        /// Stays Unknown unless a non-null cvParam is given, and WriteTo adds an activation entry
        /// only for a known value.
        /// </summary>
        private CVID activation = CVID.CVID_Unknown;
        private bool profile;
        private bool centroid = true;
        private double[] profileX, profileY;

        internal void MSLevel(ushort value) => msLevel = value;
        internal void Polarity(AlroliaPolarityTypes value) => polarity = value;
        internal void MSSpecScanLowerMz1(double value) => lowerMz = value;
        internal void MSSpecScanUpperMz1(double value) => upperMz = value;
        internal void SetPrecursorMZ1(double value) => precursorMz = value;
        internal void SetActivationType(CvParam method) => activation = method?.GetCvid() ?? CVID.CVID_Unknown;
        internal void PrecursorIsolationLower(double? value) => isolationLower = value;
        internal void PrecursorIsolationUpper(double? value) => isolationUpper = value;

        /// <summary>True when the spectrum was profile data that is centroided on import.</summary>
        internal void MSSpecPrecCentroid(bool value) => profile = value;

        /// <summary>
        /// Stores count peaks. With centroid set the profile is centroided by the solver; unless saveCentroid,
        /// the profile is kept beside the centroided peaks.
        /// </summary>
        internal void SetMSSpecDataPeaksOut(int count, double[] mz, double[] intensity, bool centroid, bool saveCentroid, FilterSettings solver)
        {
            xValues = Take(count, mz);
            yValues = Take(count, intensity);
            // The arrays end up marked centroided unless centroiding was asked for and no solver
            // is given: centroid false gives true, centroid true with solver gives true, centroid
            // true without solver gives false.
            this.centroid = !centroid || solver != null;
            // The profile references are taken before solving; the solver's results are new
            // arrays, so profileX and profileY keep the original points.
            if (centroid && !saveCentroid)
            {
                profileX = xValues;
                profileY = yValues;
            }
            if (centroid && solver != null)
            {
                // The solver's peak lists replace the stored arrays, so only the solved peaks are
                // written as the spectrum itself.
                solver.SolveCurve(xValues, yValues, out IList<double> peakX, out IList<double> peakY);
                xValues = peakX.ToArray();
                yValues = peakY.ToArray();
            }
        }

        internal override void WriteTo(IAcquisitionSettings target)
        {
            // The base call must come first: the CorrectWithMode call below overwrites the arrays
            // and mode it sets, replacing the fixed true with this spectrum's centroid flag.
            base.WriteTo(target);
            target.SetSmallIndex(msLevel);
            target.SetPolarity(polarity);
            target.SetOptionalOffset(precursorMz);
            // A window is set only when both bounds are present; a lone bound is dropped.
            if (lowerMz.HasValue && upperMz.HasValue)
                target.SetValueRange(new AlroliaValueRange<double>(lowerMz.Value, upperMz.Value));
            if (isolationLower.HasValue && isolationUpper.HasValue)
                target.SetGainRange(new AlroliaValueRange<double>(isolationLower.Value, isolationUpper.Value));
            target.SetOptionalFlag(profile);
            target.CorrectWithMode(xValues, yValues, centroid);
            if (profileX != null)
                target.Correct(profileX, profileY);
            // The entry is keyed by the CVID member's name as text, and ToSpectrum later reads it
            // back as the first CVID-valued entry.
            if (activation != CVID.CVID_Unknown)
                target.SetEntry(nameof(CVID.MS_dissociation_method), activation);
        }
    }

    /// <summary>A DAD (electromagnetic radiation) spectrum: wavelengths and absorbances.</summary>
    internal sealed class ChromatogramInfo : ScanData
    {
        /// <summary>
        /// DAD scans have no mode of their own, so the base WriteTo marks them as centroided.
        /// </summary>
        internal void SetDADScData(int count, double[] wavelength, double[] intensity)
        {
            xValues = Take(count, wavelength);
            yValues = Take(count, intensity);
        }
    }

    /// <summary>
    /// The spectrum store of one run: MS spectra go to channel 1 and DAD spectra to channel 2 of the
    /// session, each in its data-index slot; items are numbered on from itemCount.
    /// </summary>
    internal sealed class RawMSData
    {
        internal const int MsChannel = 1, DadChannel = 2;
        private readonly IDeviceSession session;
        private readonly IScanSettings scanSettings;
        private readonly int itemCount;
        private int counted;

        /// <summary>
        /// The scan count becomes the scan settings' limit; a channel whose flag is false still
        /// gets created on its first write, only without a detector type set here.
        /// </summary>
        internal RawMSData(IDeviceSession session, IScanSettings scanSettings, int itemCount, int scanCount, bool ms, bool emr)
        {
            this.session = session;
            this.scanSettings = scanSettings;
            this.itemCount = itemCount;
            scanSettings.SetLimit(scanCount);
            if (ms)
                session.GetChannelSettings(MsChannel).SetDetectorType(AlroliaDetectorTypes.MS);
            if (emr)
                session.GetChannelSettings(DadChannel).SetDetectorType(AlroliaDetectorTypes.DAD);
        }

        /// <summary>Counts a spectrum that is not written.</summary>
        internal void Create_SPEC_NumberOfPeaks() => counted++;

        internal void Create_SPEC_NumberOfPeaks(SpectrumInfo spectrum) => Write(MsChannel, spectrum);

        internal void Create_SPEC_NumberOfPeaks(ChromatogramInfo spectrum) => Write(DadChannel, spectrum);

        /// <summary>
        /// The slot is looked up by the scan's data index and created if absent; a second scan with
        /// the same index rewrites that same record instead of adding one.
        /// </summary>
        private void Write(int channel, ScanData scan)
        {
            IChannelSettings settings = session.GetChannelSettings(channel);
            scan.WriteTo(settings.GetChannelDetail(scan.GetIndex()));
            // The channel id tracks the highest data index written, e.g. indices 0, 5, 3 leave it
            // at 5.
            settings.SetChannelId(Math.Max(settings.GetChannelId(), scan.GetIndex()));
            // Each write is counted, duplicates included, and FinalizeMSData and
            // GetLastMSScanNumber read this count.
            counted++;
        }

        /// <summary>Records the number of spectra read in the scan settings.</summary>
        internal void FinalizeMSData() => scanSettings.SetCount(counted);

        /// <summary>Spectra are stored as they are read, so no file-list task runs.</summary>
        internal Task GetFileListTaskRunner() => null;

        /// <summary>
        /// Numbering continues after the preceding items, e.g. itemCount 10 with 4 spectra counted
        /// gives 14.
        /// </summary>
        internal int GetLastMSScanNumber() => itemCount + counted;

        /// <summary>
        /// Only an MzMLSession carries a token, so any other session is never reported as canceled.
        /// </summary>
        internal bool IsCanceled() => session is MzMLSession s && s.Cancellation.IsCancellationRequested;
    }

    /// <summary>
    /// The writer session of one mzML conversion (IDeviceSession): it collects the run settings, the
    /// spectrum channels and the chromatogram analyses the parser writes, and hands them to the program's
    /// Hive writer (HmdFileWriter) as one measurement on Commit.
    /// </summary>
    internal sealed class MzMLSession : IDeviceSession
    {
        private readonly string sourcePath;
        private readonly HmdFileWriter writer;
        /// <summary>
        /// Sorted by index, so Commit walks settings, channels and analyses in ascending index
        /// order.
        /// </summary>
        private readonly SortedDictionary<int, ScanSettingsRecord> settings = new SortedDictionary<int, ScanSettingsRecord>();
        private readonly SortedDictionary<int, ChannelRecord> channels = new SortedDictionary<int, ChannelRecord>();
        private readonly SortedDictionary<int, AnalysisRecord> analyses = new SortedDictionary<int, AnalysisRecord>();
        private int selected;
        internal readonly CancellationToken Cancellation;

        internal MzMLSession(string sourcePath, HmdFileWriter writer, CancellationToken cancellation)
        {
            this.sourcePath = sourcePath;
            this.writer = writer;
            Cancellation = cancellation;
        }

        internal AlroliaConversionResultDetail GetResult() => writer.Result;

        /// <summary>
        /// Each getter returns the record for the index, creating an empty one on first request;
        /// later calls with that index get the same instance.
        /// </summary>
        public IScanSettings GetScanSettings(int index) => Get(settings, index, () => new ScanSettingsRecord());
        public IChannelSettings GetChannelSettings(int index) => Get(channels, index, () => new ChannelRecord(index));
        public IAnalysisSettings GetAnalysisSettings(int index) => Get(analyses, index, () => new AnalysisRecord(index));
        public int GetDeviceCount() => 1;
        public void Select(int index) => selected = index;

        private static T Get<T>(SortedDictionary<int, T> records, int index, Func<T> create)
        {
            if (!records.TryGetValue(index, out T record))
                records[index] = record = create();
            return record;
        }

        /// <summary>Starts a new session: nothing collected so far is written.</summary>
        public void Flush()
        {
            // Only the session's own dictionaries are emptied; the records' own Flush is not
            // called here.
            settings.Clear();
            channels.Clear();
            analyses.Clear();
        }

        /// <summary>Writes the collected run to the destination.</summary>
        public void Commit()
        {
            // Throws OperationCanceledException before anything has been handed to the writer.
            Cancellation.ThrowIfCancellationRequested();
            var measurement = new HmdMeasurement { Name = Path.GetFileNameWithoutExtension(sourcePath) };
            measurement.SampleName = measurement.Name;
            // Only committed entries count, taken in settings index order; typed manufacturer and
            // start-time entries set their fields, a later one replacing an earlier one, and every
            // other entry is stored by name with its description.
            foreach (IDisplayItem item in settings.Values.SelectMany(s => s.Committed))
            {
                if (item is IValueHolder<AlroliaInstrumentManufacturers> manufacturer)
                    measurement.Manufacturer = manufacturer.GetValue();
                else if (item is IValueHolder<DateTime> start)
                    measurement.StartTime = start.GetValue();
                else
                    measurement.Properties[item.GetName()] = item.GetDescription();
            }
            // All spectra and chromatograms are written between BeginMeasurement and
            // EndMeasurement, after which the writer is completed and progress is set to 100%.
            writer.BeginMeasurement(measurement);
            foreach (ChannelRecord channel in channels.Values)
            {
                foreach (AcquisitionRecord scan in channel.Details.Values)
                {
                    // The channel's detector type decides the analysis type, so scans of a DAD
                    // channel become DAD spectra and all others qualitative ones.
                    HmdSpectrum spectrum = scan.ToSpectrum(channel.GetDetectorType());
                    // A kept profile follows its spectrum, named from level and polarity, e.g.
                    // level 2 negative gives "MS2- profile", any other polarity "+"; it reuses the
                    // spectrum's retention time, already in minutes.
                    writer.WriteSpectrum(spectrum);
                    // A kept profile is written beside its centroided spectrum, in a function of its own.
                    if (scan.ProfileX != null)
                        writer.WriteSpectrum(new HmdSpectrum { Function = $"MS{spectrum.MsLevel}{(spectrum.Polarity == AlroliaPolarityTypes.Negative ? "-" : "+")} profile", MsLevel = spectrum.MsLevel, Polarity = spectrum.Polarity, RetentionTime = spectrum.RetentionTime, PrecursorMz = spectrum.PrecursorMz, Mz = scan.ProfileX, Intensity = scan.ProfileY });
                }
            }
            // An analysis whose Commit was never called is left out.
            foreach (AnalysisRecord analysis in analyses.Values.Where(a => a.IsCommitted))
                writer.WriteChromatogram(analysis.ToChromatogram());
            writer.EndMeasurement();
            writer.Complete();
            writer.ReportProgress(1f);
        }

        /// <summary>
        /// The session owns the writer it was built with and disposes it with itself.
        /// </summary>
        public void Dispose() => writer.Dispose();

        /// <summary>Entries of a settings record: Flush starts a clean set, ClearEntries closes it, Commit keeps it.</summary>
        internal abstract class EntryRecord : IEntryList, IUpdatable
        {
            /// <summary>
            /// Not readonly because ClearEntries swaps in a fresh list, so a list returned earlier
            /// by GetEntries keeps its old items.
            /// </summary>
            private List<IDisplayItem> entries = new List<IDisplayItem>();
            private readonly List<IDisplayItem> closed = new List<IDisplayItem>();
            internal readonly List<IDisplayItem> Committed = new List<IDisplayItem>();

            public List<IDisplayItem> GetEntries() => entries;
            public void AddEntry(IDisplayItem entry) => entries.Add(entry);

            /// <summary>
            /// Moves the open entries into the closed set; they become visible to Commit but no
            /// longer to Value until committed.
            /// </summary>
            public void ClearEntries()
            {
                closed.AddRange(entries);
                entries = new List<IDisplayItem>();
            }

            /// <summary>
            /// Drops open and closed entries; entries already committed stay.
            /// </summary>
            public virtual void Flush()
            {
                entries.Clear();
                closed.Clear();
            }

            /// <summary>
            /// Closes the open entries first, so anything added since the last ClearEntries is
            /// committed too.
            /// </summary>
            public virtual void Commit()
            {
                ClearEntries();
                Committed.AddRange(closed);
                closed.Clear();
            }

            /// <summary>
            /// Searches committed entries, then open ones, for a holder of type T passing match,
            /// and returns the first value or absent; closed but uncommitted entries are not
            /// searched.
            /// </summary>
            internal T Value<T>(Func<IDisplayItem, bool> match, T absent = default) => Committed.Concat(entries).OfType<IValueHolder<T>>().Where(e => match(e)).Select(e => e.GetValue()).DefaultIfEmpty(absent).First();
        }

        internal sealed class ScanSettingsRecord : EntryRecord, IScanSettings
        {
            private int length, step, count, limit;

            /// <summary>
            /// Always 1, whatever length or step are set.
            /// </summary>
            public int GetOffset() => 1;
            public int GetLength() => length;
            public void SetLength(int value) => length = value;
            public int GetStep() => step;
            public void SetStep(int value) => step = value;
            public int GetCount() => count;
            public void SetCount(int value) => count = value;
            public int GetLimit() => limit;
            public void SetLimit(int value) => limit = value;
        }

        internal abstract class DetectorRecord : EntryRecord, IDetectorSettings
        {
            private readonly int index;
            private AlroliaValueRange<double> range;
            private AlroliaDetectorTypes detectorType;

            protected DetectorRecord(int index)
            {
                this.index = index;
            }

            public int GetDetectorIndex() => index;
            public AlroliaValueRange<double> GetRange() => range;
            public void SetRange(AlroliaValueRange<double> value) => range = value;
            public AlroliaDetectorTypes GetDetectorType() => detectorType;
            public void SetDetectorType(AlroliaDetectorTypes value) => detectorType = value;
        }

        /// <summary>A spectrum channel: its spectra by data index.</summary>
        internal sealed class ChannelRecord : DetectorRecord, IChannelSettings
        {
            /// <summary>
            /// Set by RawMSData to the highest data index written to this channel.
            /// </summary>
            private uint channelId;
            private string label;
            internal readonly SortedDictionary<uint, AcquisitionRecord> Details = new SortedDictionary<uint, AcquisitionRecord>();

            internal ChannelRecord(int index) : base(index)
            {
            }

            public uint GetChannelId() => channelId;
            public void SetChannelId(uint value) => channelId = value;
            public string GetLabel() => label;
            public void SetLabel(string value) => label = value;

            /// <summary>
            /// Same get-or-create as the session's Get, keyed by the unsigned data index.
            /// </summary>
            public IAcquisitionSettings GetChannelDetail(uint index) => Get(Details, index, () => new AcquisitionRecord(index));

            private static T Get<T>(SortedDictionary<uint, T> records, uint index, Func<T> create)
            {
                if (!records.TryGetValue(index, out T record))
                    records[index] = record = create();
                return record;
            }
        }

        /// <summary>One spectrum of a channel.</summary>
        internal sealed class AcquisitionRecord : EntryRecord, IAcquisitionSettings
        {
            private readonly uint index;
            private uint? scanNumber;
            private double? retentionTime, precursorMz, gain;
            private AlroliaPolarityTypes polarity;
            private ushort? msLevel;
            private AlroliaValueRange<double> scanWindow, isolationWindow;
            private bool? profile;
            /// <summary>
            /// Starts as centroided; only CorrectWithMode changes it.
            /// </summary>
            private bool centroid = true;
            /// <summary>
            /// X and Y start empty, while ProfileX and ProfileY stay null until Correct is called,
            /// which is the test Commit uses for writing a profile.
            /// </summary>
            internal double[] X = new double[0], Y = new double[0], ProfileX, ProfileY;

            internal AcquisitionRecord(uint index)
            {
                this.index = index;
            }

            public uint GetIndex() => index;
            public uint? GetOptionalIndex() => scanNumber;
            public void SetOptionalIndex(uint? value) => scanNumber = value;
            /// <summary>Retention time in seconds.</summary>
            public double? GetOptionalLevel() => retentionTime;
            public void SetOptionalLevel(double? value) => retentionTime = value;
            public AlroliaPolarityTypes GetPolarity() => polarity;
            public void SetPolarity(AlroliaPolarityTypes value) => polarity = value;
            /// <summary>MS level.</summary>
            public ushort? GetSmallIndex() => msLevel;
            public void SetSmallIndex(ushort? value) => msLevel = value;
            /// <summary>Precursor m/z.</summary>
            public double? GetOptionalOffset() => precursorMz;
            public void SetOptionalOffset(double? value) => precursorMz = value;
            /// <summary>Scan window.</summary>
            public AlroliaValueRange<double> GetValueRange() => scanWindow;
            public void SetValueRange(AlroliaValueRange<double> value) => scanWindow = value;
            public double? GetOptionalGain() => gain;
            public void SetOptionalGain(double? value) => gain = value;
            /// <summary>Precursor isolation window.</summary>
            public AlroliaValueRange<double> GetGainRange() => isolationWindow;
            public void SetGainRange(AlroliaValueRange<double> value) => isolationWindow = value;
            /// <summary>Whether the spectrum was profile data.</summary>
            public bool? GetOptionalFlag() => profile;
            public void SetOptionalFlag(bool? value) => profile = value;

            /// <summary>The spectrum's arrays; mode tells whether they are centroided peaks.</summary>
            public void CorrectWithMode(double[] xValues, double[] yValues, bool mode)
            {
                // Null arrays are stored as empty ones, so ToSpectrum never emits null data.
                X = xValues ?? new double[0];
                Y = yValues ?? new double[0];
                centroid = mode;
            }

            /// <summary>The profile arrays kept beside the spectrum.</summary>
            public void Correct(double[] xValues, double[] yValues)
            {
                // Stored as given, null included; a null ProfileX means no profile spectrum is
                // written.
                ProfileX = xValues;
                ProfileY = yValues;
            }

            /// <summary>The first count points of the given indices.</summary>
            public void Integrate(int[] indices, double[] xValues, double[] yValues, int count)
                => CorrectWithMode(indices.Take(count).Select(i => xValues[i]).ToArray(), indices.Take(count).Select(i => yValues[i]).ToArray(), centroid);

            /// <summary>
            /// Missing values take defaults: MS level 1, retention time 0; seconds become minutes,
            /// e.g. 90 s gives 1.5.
            /// </summary>
            internal HmdSpectrum ToSpectrum(AlroliaDetectorTypes detector)
            {
                // The first CVID-valued entry, committed before open, is taken as the activation;
                // none gives Unknown and a null ScanType, otherwise the name is looked up through
                // CvTermTable.
                CVID activation = Value(e => true, CVID.CVID_Unknown);
                return new HmdSpectrum
                {
                    AnalysisType = detector == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Qual,
                    MsLevel = msLevel ?? 1,
                    Polarity = polarity,
                    RetentionTime = (retentionTime ?? 0d) / 60d,
                    IsCentroid = centroid,
                    Mz = X,
                    Intensity = Y,
                    PrecursorMz = precursorMz,
                    ScanType = activation == CVID.CVID_Unknown ? null : CvTermTable.Find(activation).GetAlroliaName(),
                };
            }
        }

        /// <summary>A chromatogram written as an analysis: its kind, settings and trace.</summary>
        internal sealed class AnalysisRecord : DetectorRecord, IAnalysisSettings
        {
            private AlroliaQuanAnalysisTypes analysisType;
            private double[] times = new double[0], intensities = new double[0];
            /// <summary>
            /// Set by Commit and read by the session's Commit as the test for writing this
            /// analysis.
            /// </summary>
            internal bool IsCommitted;

            internal AnalysisRecord(int index) : base(index)
            {
            }

            public AlroliaQuanAnalysisTypes GetAnalysisType() => analysisType;
            public void SetAnalysisType(AlroliaQuanAnalysisTypes value) => analysisType = value;

            /// <summary>The trace: times in the file's unit (minutes in mzML's usual time arrays) and intensities.</summary>
            public void Analyze(double[] xValues, double[] yValues)
            {
                // Null arrays become empty, so ToChromatogram always produces arrays.
                times = xValues ?? new double[0];
                intensities = yValues ?? new double[0];
            }

            /// <summary>
            /// Marks the analysis for output after moving its entries into Committed.
            /// </summary>
            public override void Commit()
            {
                base.Commit();
                IsCommitted = true;
            }

            /// <summary>
            /// The settings are told apart by type: polarity, the id (text), and the m/z and collision
            /// energy values under the parser's own keys.
            /// </summary>
            internal HmdChromatogram ToChromatogram()
            {
                // Only committed double entries are looked at, so values still open are ignored
                // for the m/z and energy fields.
                var doubles = Committed.OfType<IValueHolder<double>>().ToList();
                // Compares each entry's name with the text StringResources returns for the key;
                // the first match wins, else null.
                double? Find(int key) => doubles.Where(e => e.GetName() == StringResources.Get(key)).Select(e => (double?)e.GetValue()).FirstOrDefault();
                // Name is the first string entry, else e.g. "Chromatogram 3" for index 3; DAD and
                // Analog detectors map to their analysis types, anything else to Quan; precursor
                // m/z tries the first key, then the second; times and intensities are narrowed to
                // float with no unit change.
                return new HmdChromatogram
                {
                    Name = Value<string>(e => true) ?? "Chromatogram " + GetDetectorIndex(),
                    AnalysisType = GetDetectorType() == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : GetDetectorType() == AlroliaDetectorTypes.Analog ? AlroliaAnalysisTypes.Analog : AlroliaAnalysisTypes.Quan,
                    QuanType = analysisType,
                    Polarity = Value<AlroliaPolarityTypes>(e => true),
                    PrecursorMz = doubles.Count == 0 ? null : Find(822779381) ?? Find(822779340),
                    ProductMz = doubles.Count == 0 ? null : Find(822779297),
                    CollisionEnergy = doubles.Count == 0 ? null : Find(822778958),
                    Times = times.Select(t => (float)t).ToArray(),
                    Intensities = intensities.Select(i => (float)i).ToArray(),
                };
            }
        }
    }
}
