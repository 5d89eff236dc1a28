/*
 * Collects what an mzXML reader writes during one conversion and writes it out as a single Hive
 * measurement. The reader asks for scan settings, channels, analyses and spectra by index or
 * number. Each record is created on first request under a lock and kept in a sorted dictionary, so
 * later writes to the same index land on the same record. Parameters count only after ClearItems
 * commits them. Stop throws if cancelled; otherwise it writes the header from the committed
 * settings items and every spectrum in ascending channel index and spectrum number, each followed
 * by any kept profile, then completes the writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// The writer session of one mzXML conversion (IAlroliaDevice): it collects the run settings, the
/// spectrum channels and the analyses the reader writes, and hands them to the program's Hive
/// writer (HmdFileWriter) as one measurement when the session stops.
/// </summary>
internal sealed class HiveFileConverter : IAlroliaDevice, IRunnable
{
    private readonly string sourcePath;
    private readonly HmdFileWriter writer;
    private readonly CancellationToken cancellation;
    private readonly bool needTic;
    /// <summary>
    /// These are keyed by the index the reader asks for. Because they are sorted, Stop walks
    /// settings and channels in ascending index order, whatever order the records were created in.
    /// </summary>
    private readonly SortedDictionary<int, ScanSettingsRecord> settings = new SortedDictionary<int, ScanSettingsRecord>();
    private readonly SortedDictionary<int, ChannelRecord> channels = new SortedDictionary<int, ChannelRecord>();
    private readonly SortedDictionary<int, AnalysisRecord> analyses = new SortedDictionary<int, AnalysisRecord>();
    private bool disposed;

    /// <summary>
    /// One constructor builds the writer on a destination path and the next on a destination
    /// stream. Both forward the same progress callback and cancellation token to the writer.
    /// </summary>
    internal HiveFileConverter(string sourcePath, string destPath, Action<float> progress, CancellationToken cancellation, RawDataConversionOptionsAbs options, bool needTic)
        : this(sourcePath, new HmdFileWriter(destPath, options, progress, cancellation), cancellation, needTic)
    {
    }

    internal HiveFileConverter(string sourcePath, Stream destStream, Action<float> progress, CancellationToken cancellation, RawDataConversionOptionsAbs options, bool needTic)
        : this(sourcePath, new HmdFileWriter(destStream, options, progress, cancellation), cancellation, needTic)
    {
    }

    /// <summary>The session over a writer already made; the two above make it from the destination.</summary>
    internal HiveFileConverter(string sourcePath, HmdFileWriter writer, CancellationToken cancellation, bool needTic)
    {
        this.sourcePath = sourcePath;
        this.writer = writer;
        this.cancellation = cancellation;
        this.needTic = needTic;
    }

    /// <summary>
    /// These hand out the live dictionaries through a read-only interface rather than copies, so
    /// records added later still show through.
    /// </summary>
    internal IReadOnlyDictionary<int, ScanSettingsRecord> GetSettings() => settings;
    internal IReadOnlyDictionary<int, ChannelRecord> GetChannels() => channels;
    internal IReadOnlyDictionary<int, AnalysisRecord> GetAnalyses() => analyses;

    public IAlroliaScanSettings GetScanSettings(int index) => Get(settings, index, () => new ScanSettingsRecord());

    public IAlroliaChannel GetChannel(int index) => Get(channels, index, () => new ChannelRecord(this));

    /// <summary>
    /// This returns the same record as GetChannel, so spectra added through either call end up in
    /// one channel.
    /// </summary>
    public IAlroliaChannel BufferSpect(int index) => GetChannel(index);

    public IAlroliaQuanAnalysis GetAnalysis(int index) => Get(analyses, index, () => new AnalysisRecord());

    /// <summary>
    /// This is the get-or-create shared by the three accessors. The lock on the dictionary makes
    /// two concurrent calls with the same index receive one record, and create runs only on a miss.
    /// For example, GetChannel(2) called twice returns the same ChannelRecord.
    /// </summary>
    private static T Get<T>(SortedDictionary<int, T> records, int index, Func<T> create)
    {
        lock (records)
        {
            if (!records.TryGetValue(index, out T record))
                records[index] = record = create();
            return record;
        }
    }

    public void Start()
    {
        writer.ReportProgress(0f);
    }

    /// <summary>Writes the collected run to the destination.</summary>
    public void Stop()
    {
        // A cancelled conversion throws here, before the measurement is begun or anything is
        // written.
        cancellation.ThrowIfCancellationRequested();
        var measurement = new HmdMeasurement { Name = Path.GetFileNameWithoutExtension(sourcePath) };
        measurement.SampleName = measurement.Name;
        // Settings are read in index order and Properties is assigned by name. So a name committed
        // again, by the same record or a later one, replaces the earlier description. A
        // manufacturer item fills Manufacturer instead of a property.
        foreach (ScanSettingsRecord record in settings.Values)
        {
            foreach (INamedItem item in record.GetCommitted())
            {
                if (item is IAlroliaValueProvider<AlroliaInstrumentManufacturers> manufacturer)
                    measurement.Manufacturer = manufacturer.GetValue();
                else
                    measurement.Properties[item.GetName()] = item.GetDescription();
            }
        }
        // The measurement is begun before any spectrum is written, and EndMeasurement closes it
        // before Complete.
        writer.BeginMeasurement(measurement);
        foreach (ChannelRecord channel in channels.Values)
        {
            foreach (SpectrumRecord spectrum in channel.Spectra.Values)
            {
                // A missing MS level becomes 1 and a missing retention time becomes 0.
                var written = new HmdSpectrum
                {
                    MsLevel = spectrum.MsLevel ?? 1,
                    Polarity = spectrum.Polarity,
                    RetentionTime = spectrum.RetentionTime ?? 0d,
                    IsCentroid = spectrum.WasProfile.HasValue,
                    PrecursorMz = spectrum.PrecursorMz,
                    Mz = spectrum.Mz,
                    Intensity = spectrum.Intensity,
                };
                writer.WriteSpectrum(written);
                // A kept profile is written beside its centroided spectrum, in a function of its own.
                if (spectrum.RawMz != null)
                {
                    // The function name is built from level and polarity. For example, MS level 2
                    // with Negative polarity gives "MS2- profile", and any other polarity gives
                    // "+".
                    writer.WriteSpectrum(new HmdSpectrum
                    {
                        Function = string.Format(CultureInfo.InvariantCulture, "MS{0}{1} profile", written.MsLevel, written.Polarity == AlroliaPolarityTypes.Negative ? "-" : "+"),
                        MsLevel = written.MsLevel,
                        Polarity = written.Polarity,
                        RetentionTime = written.RetentionTime,
                        PrecursorMz = written.PrecursorMz,
                        Mz = spectrum.RawMz,
                        Intensity = spectrum.RawIntensity,
                    });
                }
            }
        }
        writer.EndMeasurement();
        writer.Complete();
        // Full progress is reported only after Complete returns.
        writer.ReportProgress(1f);
    }

    public void Dispose()
    {
        // This guard makes repeated Dispose calls release the writer only once.
        if (disposed)
            return;
        disposed = true;
        writer.Dispose();
    }

    /// <summary>Items added to a record; ClearItems commits them.</summary>
    internal abstract class ItemRecord : IItemContainer
    {
        /// <summary>
        /// These are the pending items. ClearItems moves them to committed and starts a fresh list,
        /// so a list obtained earlier from GetItems keeps its old items and no longer receives
        /// additions.
        /// </summary>
        private List<INamedItem> items = new List<INamedItem>();
        private readonly List<INamedItem> committed = new List<INamedItem>();

        public void AddItem(INamedItem item) => items.Add(item);

        public List<INamedItem> GetItems() => items;

        internal IReadOnlyList<INamedItem> GetCommitted() => committed;

        /// <summary>
        /// Stop reads only the committed items of scan settings. Items added after the last
        /// ClearItems are never written.
        /// </summary>
        public void ClearItems()
        {
            committed.AddRange(items);
            items = new List<INamedItem>();
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }
    }

    internal sealed class ScanSettingsRecord : ItemRecord, IAlroliaScanSettings
    {
        internal int Index;
        /// <summary>
        /// Slots 0 to 3 hold the MS1 to MS4 counts set below.
        /// </summary>
        internal readonly int[] ScanCounts = new int[4];
        internal int DetectorCount;

        public void SetIndex(int index) => Index = index;
        public void SetMs1Count(int count) => ScanCounts[0] = count;
        public void SetMs2Count(int count) => ScanCounts[1] = count;
        public void SetMs3Count(int count) => ScanCounts[2] = count;
        public void SetMs4Count(int count) => ScanCounts[3] = count;
        /// <summary>
        /// Interlocked keeps concurrent increments from losing counts.
        /// </summary>
        public void IncrementCounters(int count) => Interlocked.Add(ref DetectorCount, count);
    }

    internal sealed class ChannelRecord : ItemRecord, IAlroliaChannel
    {
        private readonly HiveFileConverter owner;
        private uint count;
        internal AlroliaDetectorTypes DetectorType;
        internal readonly SortedDictionary<uint, SpectrumRecord> Spectra = new SortedDictionary<uint, SpectrumRecord>();

        internal ChannelRecord(HiveFileConverter owner)
        {
            this.owner = owner;
        }

        public void SetDetectorType(AlroliaDetectorTypes type) => DetectorType = type;
        public uint GetChannelId() => count;
        public void SetChannelId(uint count) => this.count = count;

        public IAlroliaChannelParams GetChannelParams(uint number)
        {
            // Cancellation is checked on every spectrum request, so a cancelled run throws to the
            // reader at its next spectrum.
            owner.cancellation.ThrowIfCancellationRequested();
            lock (Spectra)
            {
                // Spectra are keyed by spectrum number, so a repeated number returns the same
                // record and Stop writes spectra in ascending number.
                if (!Spectra.TryGetValue(number, out SpectrumRecord record))
                    Spectra[number] = record = new SpectrumRecord(number);
                return record;
            }
        }
    }

    internal sealed class SpectrumRecord : ItemRecord, IAlroliaChannelParams
    {
        internal readonly uint Number;
        internal uint? ScanNumber;
        internal ushort? MsLevel;
        internal AlroliaPolarityTypes Polarity;
        internal double? RetentionTime;
        internal double? PrecursorMz;
        internal double? HighMz;
        internal AlroliaValueRange<double> ScanWindow;
        internal bool? WasProfile;
        /// <summary>
        /// These default to empty arrays, so Stop has arrays to write even for a spectrum that was
        /// never calibrated.
        /// </summary>
        internal double[] Mz = new double[0];
        internal double[] Intensity = new double[0];
        /// <summary>
        /// These stay null unless SetRawData is called. Stop writes a profile spectrum only when
        /// RawMz is not null.
        /// </summary>
        internal double[] RawMz;
        internal double[] RawIntensity;

        internal SpectrumRecord(uint number)
        {
            Number = number;
        }

        public void SetOffset(uint? scanNumber) => ScanNumber = scanNumber;
        public void SetStepCount(ushort? msLevel) => MsLevel = msLevel;
        public void SetPolarity(AlroliaPolarityTypes polarity) => Polarity = polarity;
        public void SetScale(double? retentionTime) => RetentionTime = retentionTime;
        public void SetThreshold(double? precursorMz) => PrecursorMz = precursorMz;
        public void SetLowerBound(double? highMz) => HighMz = highMz;
        public void SetRange(AlroliaValueRange<double> range) => ScanWindow = range;
        public void SetEnabled(bool? wasProfile) => WasProfile = wasProfile;

        public void Calibrate(double[] mz, double[] intensity, bool sorted)
        {
            // Null arrays are replaced by empty ones, so the written spectrum never carries null
            // data.
            Mz = mz ?? new double[0];
            Intensity = intensity ?? new double[0];
        }

        public void SetRawData(double[] mz, double[] intensity)
        {
            // The arrays are stored by reference as given, so later changes by the caller show up
            // in what Stop writes.
            RawMz = mz;
            RawIntensity = intensity;
        }
    }

    internal sealed class AnalysisRecord : ItemRecord, IAlroliaQuanAnalysis
    {
        internal AlroliaDetectorTypes DetectorType;
        internal AlroliaQuanAnalysisTypes AnalysisType;

        public void SetDetectorType(AlroliaDetectorTypes type) => DetectorType = type;
        public void SetAnalysisType(AlroliaQuanAnalysisTypes type) => AnalysisType = type;
    }
}
