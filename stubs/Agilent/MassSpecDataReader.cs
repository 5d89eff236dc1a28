// Stand-in for Agilent MassHunter Data Access, which no registry serves. Only the members the
// MassHunter plug-in (part 012) calls. It reads a plain text file of its own, "msdr.txt" in the
// .d folder, one record a line, fields "key=value" separated by spaces, points "x:y" after ';':
//   sample name=<internal name> value=<display value>
//   scan type=<MSScanType> level=<All|MS|MSMS> rt=<min> ce=<V> frag=<V> seg=<n> mz=<m/z> tof=<calibration> ; x:y ...
//   chrom type=<ChromType> scantype=<MSScanType> ce=<V> pol=<IonPolarity> pre=<m/z> mass=<m/z> width=<m/z> ; x:y ...
//   device type=<DeviceType>
//   signal device=<DeviceType> name=<name> desc=<text> ; x:y ...
//   twc device=<DeviceType> ; x:y ...
//   uv device=<DeviceType> rt=<min> ; x:y ...
// The MS device type is the "device=<DeviceType>" field of the first scan or chrom record (Unknown when absent).
// A scan's "tof=<A>,<To>,<PowerFlags>,<TMin>,<TMax>,<coefficient>,..." is its TOF calibration: a traditional step,
// m/z = (A * (t - To))^2, then a polynomial step subtracted from m/z, one coefficient times t^k for each set bit k
// of PowerFlags, t clamped into [TMin, TMax].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Agilent.MassSpectrometry
{
    /// <summary>
    /// Loads the msdr.txt file of a .d folder into a list of records, each of which can answer as a
    /// sample, scan record, spectrum, chromatogram, device or signal, while the reader itself
    /// answers as the file and MS scan information. OpenDataFile has to run before any query: it
    /// parses every non-blank line and gives each record an ID equal to the number of earlier
    /// records of the same kind, and CloseDataFile drops the list. Each query filters that list by
    /// kind and by field values. A missing numeric field reads as 0, and a missing or unparsable
    /// enum field falls back to the default its property names. Flight times come from the
    /// traditional step's inverse, which is then re-substituted through the polynomial step fifty
    /// times.
    /// </summary>
    public interface ITofCalStepTrad { double A { get; } double To { get; } }

    public interface ITofCalStepPoly { long PowerFlags { get; } double[] Coefficients { get; } double TMin { get; } double TMax { get; } }
}

namespace Agilent.MassSpectrometry.DataAnalysis
{
    [Flags]
    public enum MSScanType { Unspecified = 0, Scan = 1, SelectedIon = 2, MultipleReaction = 256, ProductIon = 512, PrecursorIon = 1024, NeutralGain = 2048, NeutralLoss = 4096 }

    public enum ChromType { Unspecified = 0, TotalIon = 1, ExtractedIon = 2, MultipleReaction = 10, SelectedIonMonitoring = 11 }

    public enum DeviceType { Unknown = 0, TOF = 5, DiodeArrayDetector = 14, AnalogDigitalConverter = 15, ADCA = 16, VariableWavelengthDetector = 82, MultiWavelengthDetector = 99 }

    public enum StoredDataType { Unspecified = 0, Chromatograms = 1 }

    public enum MSLevel { All, MS, MSMS }

    public enum IonPolarity { Positive, Negative, Mixed, Unassigned }

    public interface IRange { double Start { get; } double End { get; } }

    public class MinMaxRange : IRange
    {
        public MinMaxRange(double start, double end) { Start = start; End = end; }
        public double Start { get; }
        public double End { get; }
    }

    public class CenterWidthRange : IRange
    {
        public CenterWidthRange(double center, double width) { Center = center; Width = width; }
        public double Center { get; }
        public double Width { get; }
        public double Start => Center - Width / 2;
        public double End => Center + Width / 2;
    }

    public interface IBDASampleData { string InternalName { get; } string DisplayValue { get; } }

    public interface IMSScanRecord
    {
        MSScanType MSScanType { get; }
        MSLevel MSLevel { get; }
        int ScanID { get; }
        double RetentionTime { get; }
        double CollisionEnergy { get; }
        double FragmentorVoltage { get; }
        int TimeSegment { get; }
        double MZOfInterest { get; }
    }

    public interface IBDAMSScanFileInformation
    {
        long TotalScansPresent { get; }
        MSScanType ScanTypes { get; }
        DeviceType DeviceType { get; }
        double[] SIMIons { get; }
    }

    public interface IBDAFileInformation
    {
        bool IsMSDataPresent();
        bool IsNonMSDataPresent();
        IBDAMSScanFileInformation MSScanFileInformation { get; }
    }

    public interface IBDAChromFilter
    {
        ChromType ChromatogramType { get; set; }
        MSScanType MSScanTypeFilter { get; set; }
        bool ExtractOneChromatogramPerScanSegment { get; set; }
        bool DoCycleSum { get; set; }
    }

    public class BDAChromFilter : IBDAChromFilter
    {
        public ChromType ChromatogramType { get; set; }
        public MSScanType MSScanTypeFilter { get; set; }
        public bool ExtractOneChromatogramPerScanSegment { get; set; }
        public bool DoCycleSum { get; set; }
    }

    public interface IBDAChromData
    {
        IRange[] AcquiredTimeRange { get; }
        IRange[] MeasuredMassRange { get; }
        /// <summary>The precursor m/z of an MRM transition.</summary>
        IRange[] MZOfInterest { get; }
        double CollisionEnergy { get; }
        IonPolarity IonPolarity { get; }
        double[] XArray { get; }
        float[] YArray { get; }
        int TotalDataPoints { get; }
        string SignalName { get; }
        string SignalDescription { get; }
    }

    public interface ITofCalibration
    {
        int StepCount();
        object GetStep(int index);
        void MassesToTimes(double[] masses, double[] times);
    }

    public interface IBDASpecData
    {
        double[] XArray { get; }
        float[] YArray { get; }
        int TotalDataPoints { get; }
        MSLevel MSLevelInfo { get; }
        double CollisionEnergy { get; }
        ITofCalibration TofCalibration { get; }
    }

    public interface IDeviceInfo { DeviceType DeviceType { get; } }

    public interface ISignalInfo { string SignalName { get; } }

    public interface IMsdrDataReader
    {
        bool OpenDataFile(string path);
        void CloseDataFile();
        IBDASampleData[] GetSampleCollection();
        IMSScanRecord GetScanRecord(int rowNumber);
        IBDASpecData GetSpectrum(int rowNumber);
        IBDAMSScanFileInformation MSScanFileInformation { get; }
        IBDAFileInformation FileInformation { get; }
        IBDAChromData[] GetChromatogram(IBDAChromFilter filter);
    }

    public interface INonmsDataReader
    {
        IDeviceInfo[] GetNonmsDevices();
        ISignalInfo[] GetSignalInfo(IDeviceInfo device, StoredDataType type);
        IBDAChromData GetSignal(ISignalInfo signal);
        IBDAChromData GetTWC(IDeviceInfo device);
        IBDASpecData[] GetUVSpectrum(IDeviceInfo device, IRange range);
    }

    public class MassSpecDataReader : IMsdrDataReader, INonmsDataReader, IBDAFileInformation, IBDAMSScanFileInformation
    {
        public const string FileName = "msdr.txt";
        private List<Record> records;

        private sealed class Record : IBDASampleData, IMSScanRecord, IBDAChromData, IBDASpecData, IDeviceInfo, ISignalInfo
        {
            public string Kind;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
            public double[] X = new double[0];
            public float[] Y = new float[0];
            public string Get(string key) => Fields.TryGetValue(key, out var v) ? v : null;
            public double Num(string key) => double.Parse(Get(key) ?? "0", CultureInfo.InvariantCulture);
            public T Enum<T>(string key, T fallback) where T : struct => System.Enum.TryParse<T>(Get(key), true, out var v) ? v : fallback;
            public string InternalName => Get("name");
            public string DisplayValue => Get("value");
            public MSScanType MSScanType => Enum("type", MSScanType.Scan);
            public MSLevel MSLevel => Enum("level", MSLevel.MS);
            public int ScanID { get; set; }
            public double RetentionTime => Num("rt");
            public double CollisionEnergy => Num("ce");
            public double FragmentorVoltage => Num("frag");
            public int TimeSegment => (int)Num("seg");
            public double MZOfInterest => Num("mz");
            public IRange[] AcquiredTimeRange => new IRange[] { new MinMaxRange(X.FirstOrDefault(), X.LastOrDefault()) };
            public IRange[] MeasuredMassRange => new IRange[] { new CenterWidthRange(Num("mass"), Num("width")) };
            IRange[] IBDAChromData.MZOfInterest => new IRange[] { new MinMaxRange(Num("pre"), Num("pre")) };
            public IonPolarity IonPolarity => Enum("pol", IonPolarity.Unassigned);
            public double[] XArray => X;
            public float[] YArray => Y;
            public int TotalDataPoints => X.Length;
            public string SignalName => Get("name");
            public string SignalDescription => Get("desc");
            public MSLevel MSLevelInfo => MSLevel;
            public ITofCalibration TofCalibration => Get("tof") == null ? null : new TofCalibration(Get("tof"));
            public DeviceType DeviceType => Enum("type", DeviceType.Unknown);
            public DeviceType Device => Enum("device", DeviceType.Unknown);
        }

        /// <summary>The "tof=" field: both steps in one object; flight times are solved by repeated substitution.</summary>
        private sealed class TofCalibration : ITofCalibration, ITofCalStepTrad, ITofCalStepPoly
        {
            private readonly double[] v;
            public TofCalibration(string field) => v = field.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            public double A => v[0];
            public double To => v[1];
            public long PowerFlags => (long)v[2];
            public double TMin => v[3];
            public double TMax => v[4];
            public double[] Coefficients => v.Skip(5).ToArray();
            public int StepCount() => 2;
            public object GetStep(int index) => this;
            private double Poly(double t) => Enumerable.Range(0, 63).Where(k => (PowerFlags >> k & 1) != 0).Select((k, i) => Coefficients[i] * Math.Pow(Math.Min(Math.Max(t, TMin), TMax), k)).Sum();

            public void MassesToTimes(double[] masses, double[] times)
            {
                for (int i = 0; i < masses.Length; i++)
                {
                    times[i] = To + Math.Sqrt(masses[i]) / A;
                    for (int n = 0; n < 50; n++) times[i] = To + Math.Sqrt(masses[i] + Poly(times[i])) / A;
                }
            }
        }

        public bool OpenDataFile(string path)
        {
            var file = Path.Combine(path, FileName);
            if (!File.Exists(file))
            {
                return false;
            }
            records = new List<Record>();
            foreach (var line in File.ReadAllLines(file).Where(x => x.Trim().Length != 0))
            {
                var halves = line.Split(';');
                var words = halves[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var record = new Record { Kind = words[0] };
                foreach (var word in words.Skip(1))
                {
                    var i = word.IndexOf('=');
                    record.Fields[word.Substring(0, i)] = word.Substring(i + 1);
                }
                if (halves.Length > 1)
                {
                    var points = halves[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':')).ToArray();
                    record.X = points.Select(x => double.Parse(x[0], CultureInfo.InvariantCulture)).ToArray();
                    record.Y = points.Select(x => float.Parse(x[1], CultureInfo.InvariantCulture)).ToArray();
                }
                record.ScanID = records.Count(x => x.Kind == record.Kind);
                records.Add(record);
            }
            return true;
        }

        public void CloseDataFile() => records = null;

        private IEnumerable<Record> Of(string kind) => records.Where(x => x.Kind == kind);

        public IBDASampleData[] GetSampleCollection() => Of("sample").ToArray();

        public IMSScanRecord GetScanRecord(int rowNumber) => Of("scan").ElementAt(rowNumber);

        public IBDASpecData GetSpectrum(int rowNumber) => Of("scan").ElementAt(rowNumber);

        public IBDAMSScanFileInformation MSScanFileInformation => this;

        public IBDAFileInformation FileInformation => this;

        public bool IsMSDataPresent() => Of("scan").Any() || Of("chrom").Any();

        public bool IsNonMSDataPresent() => Of("device").Any();

        public long TotalScansPresent => Of("scan").Count();

        public MSScanType ScanTypes => Of("scan").Concat(Of("chrom")).Aggregate(MSScanType.Unspecified, (a, x) => a | (x.Kind == "chrom" ? x.Enum("scantype", MSScanType.Unspecified) : x.MSScanType));

        public DeviceType DeviceType => Of("scan").Concat(Of("chrom")).Select(x => x.Device).FirstOrDefault();

        public double[] SIMIons => Of("chrom").Where(x => x.Enum("type", ChromType.Unspecified) == ChromType.SelectedIonMonitoring).Select(x => x.Num("mass")).ToArray();

        /// <summary>
        /// Only the chromatogram type and the scan-type flags are matched here.
        /// ExtractOneChromatogramPerScanSegment and DoCycleSum are ignored in this stub, unlike
        /// MassHunter, which applies them when it extracts the chromatograms.
        /// </summary>
        public IBDAChromData[] GetChromatogram(IBDAChromFilter filter)
            => Of("chrom").Where(x => x.Enum("type", ChromType.Unspecified) == filter.ChromatogramType && (x.Enum("scantype", MSScanType.Unspecified) & filter.MSScanTypeFilter) != 0).ToArray();

        public IDeviceInfo[] GetNonmsDevices() => Of("device").ToArray();

        /// <summary>
        /// The StoredDataType argument is ignored in this stub, so every signal record of the
        /// device comes back. MassHunter returns only the signals stored as the requested data
        /// type.
        /// </summary>
        public ISignalInfo[] GetSignalInfo(IDeviceInfo device, StoredDataType type) => Of("signal").Where(x => x.Device == device.DeviceType).ToArray();

        public IBDAChromData GetSignal(ISignalInfo signal) => (Record)signal;

        public IBDAChromData GetTWC(IDeviceInfo device) => Of("twc").FirstOrDefault(x => x.Device == device.DeviceType);

        public IBDASpecData[] GetUVSpectrum(IDeviceInfo device, IRange range)
            => Of("uv").Where(x => x.Device == device.DeviceType && x.Num("rt") >= range.Start && x.Num("rt") <= range.End).ToArray();
    }
}
