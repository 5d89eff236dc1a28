using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.PWizXML.PWizCV;

namespace Telrarel.ALROLIA.MzMLReader
{
    /// <summary>The string table of the mzML reader; it names the program's one decoder.</summary>
    internal static class StringResources
    {
        internal static string Get(int id) => StringLookup.GetString(id);
    }

    internal static class MzMLStringExtensions
    {
        /// <summary>Percent-decodes an id or reference as the file writes it (%20 gives a space).</summary>
        internal static string UrlDecode(this string text) => text == null ? null : Uri.UnescapeDataString(text);

        /// <summary>Adds one named setting to a settings list (the form the parser writes its entries in).</summary>
        internal static void SetEntry<T>(this IEntryList list, string name, T value) => list.AddEntry(new SettingEntry<T>(name, value));
    }

    /// <summary>One named setting; its description is the value's invariant text.</summary>
    internal sealed class SettingEntry<T> : IValueHolder<T>
    {
        private readonly string name;
        private readonly T value;

        internal SettingEntry(string name, T value)
        {
            this.name = name;
            this.value = value;
        }

        public string GetName() => name;
        public string GetDescription() => Convert.ToString(value, CultureInfo.InvariantCulture);
        public T GetValue() => value;
    }

    /// <summary>
    /// The controlled-vocabulary terms the reader relates: a term's CVID is its accession number (PSI-MS) or
    /// 100000000 plus it (UO), so every accession has a CVID; the table holds the is_a parents the
    /// reader's child queries need (PSI-MS ontology).
    /// </summary>
    internal sealed class CvTermTable
    {
        private static readonly Dictionary<CVID, CVID> Parents = new Dictionary<CVID, CVID>();
        private readonly CVID cvid;

        static CvTermTable()
        {
            void Add(CVID parent, params int[] children) { foreach (int c in children) Parents[(CVID)c] = parent; }
            Add(CVID.MS_scan_polarity, 1000129, 1000130);
            Add(CVID.MS_spectrum_representation, 1000127, 1000128);
            Add(CVID.MS_dissociation_method, 1000133, 1000134, 1000135, 1000136, 1000242, 1000250, 1000262, 1000282, 1000422, 1000433, 1000435, 1000598, 1000599);
            Add(CVID.MS_binary_data_type, 1000519, 1000521, 1000522, 1000523);
            Add(CVID.MS_binary_data_compression_type, 1000574, 1000576, 1002312, 1002313, 1002314, 1002746, 1002747, 1002748);
            Add(CVID.MS_ion_current_chromatogram, 1000235, 1000627, 1000628, 1001472, 1001473);
        }

        private CvTermTable(CVID cvid)
        {
            this.cvid = cvid;
        }

        /// <summary>The term of an accession such as MS:1000511 or UO:0000010; null for any other text.</summary>
        internal static CvTermTable Find(string accession)
        {
            string[] parts = accession?.Split(':');
            if (parts == null || parts.Length != 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int number))
                return null;
            if (parts[0] == "MS")
                return new CvTermTable((CVID)number);
            return parts[0] == "UO" ? new CvTermTable((CVID)(100000000 + number)) : null;
        }

        internal static CvTermTable Find(CVID cvid) => cvid == CVID.CVID_Unknown ? null : new CvTermTable(cvid);

        internal CVID GetCvid() => cvid;

        /// <summary>The term's name as the program writes it; the accession where the reader names no such term.</summary>
        internal string GetAlroliaName()
        {
            string name = Enum.GetName(typeof(CVID), cvid);
            return name == null ? "MS:" + ((int)cvid).ToString("D7", CultureInfo.InvariantCulture) : name.Substring(3).Replace('_', ' ');
        }

        /// <summary>True when the term is the target or descends from it.</summary>
        internal static bool IsA(CVID term, CVID target)
        {
            for (CVID t = term; ; t = Parents[t])
            {
                if (t == target)
                    return true;
                if (!Parents.ContainsKey(t))
                    return false;
            }
        }
    }

    internal static class UnitConverter
    {
        /// <summary>A time in the given unit, in seconds; a value without a time unit is taken as seconds.</summary>
        internal static double ToSeconds(double value, CVID unit)
        {
            switch (unit)
            {
                case CVID.UO_minute:
                case CVID.MS_minute_OBSOLETE: return value * 60.0;
                case CVID.UO_hour: return value * 3600.0;
                case CVID.UO_millisecond: return value / 1000.0;
                default: return value;
            }
        }
    }

    internal sealed class CvParam
    {
        private readonly CVID cvid;
        private readonly string value;
        private readonly CVID unit;

        internal CvParam(CVID cvid, string value, CVID unit)
        {
            this.cvid = cvid;
            this.value = value;
            this.unit = unit;
        }

        internal CVID GetCvid() => cvid;
        internal string GetValue() => value;
        internal CVID GetUnit() => unit;
    }

    /// <summary>An element holding cvParams, with the reader's queries over them.</summary>
    internal class ParamContainer
    {
        private readonly List<CvParam> cvParams = new List<CvParam>();
        private readonly List<ParamGroup> paramGroups = new List<ParamGroup>();
        private string id;

        internal string GetId() => id;
        internal void SetId(string value) => id = value;
        internal IList<CvParam> CvParams() => cvParams;
        internal IList<ParamGroup> GetParamGroups() => paramGroups;
        internal void SetParamGroupRef(ParamGroup group) => paramGroups.Add(group);
        internal void AddCVParam(CVID cvid, string value, CVID unit) => cvParams.Add(new CvParam(cvid, value, unit));

        private protected virtual IEnumerable<CvParam> All() => cvParams.Concat(paramGroups.SelectMany(g => g.All()));

        internal bool HasCVParam(CVID cvid) => All().Any(p => p.GetCvid() == cvid);

        /// <summary>The first param of the term; null when there is none.</summary>
        internal CvParam GetCVParam(CVID cvid) => All().FirstOrDefault(p => p.GetCvid() == cvid);

        /// <summary>Every param of the term or of a term below it.</summary>
        internal IList<CvParam> GetCVParams(CVID cvid) => All().Where(p => CvTermTable.IsA(p.GetCvid(), cvid)).ToList();

        /// <summary>The first param of the term or of a term below it; an Unknown param when there is none.</summary>
        internal CvParam GetCVParamChild(CVID cvid) => GetCVParams(cvid).FirstOrDefault() ?? new CvParam(CVID.CVID_Unknown, null, CVID.CVID_Unknown);

        /// <summary>True when the term is present and its value reads as T (invariant culture unless a format is given).</summary>
        internal bool HasCVParam<T>(CVID cvid, out T value, out CVID unit, IFormatProvider format)
        {
            CvParam param = GetCVParamChild(cvid);
            value = default(T);
            unit = param.GetUnit();
            if (param.GetCvid() == CVID.CVID_Unknown || string.IsNullOrEmpty(param.GetValue()))
                return false;
            try
            {
                value = (T)Convert.ChangeType(param.GetValue(), typeof(T), format ?? CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }

        internal bool HasCVParamValue<T>(CVID cvid, out T value, out CVID unit, IFormatProvider format) => HasCVParam(cvid, out value, out unit, format);
    }

    /// <summary>A reference to a referenceable param group (by id): its params are those of the group it names.</summary>
    internal sealed class ParamGroup : ParamContainer
    {
        /// <summary>The referenceable param groups of the file read on this thread: the parser's _cvParams, set when it is made.</summary>
        [ThreadStatic] internal static Dictionary<string, IList<ReferenceableParamGroup>> Referenceable;
        private readonly Dictionary<string, IList<ReferenceableParamGroup>> groups = Referenceable;
        private string name;
        private string location;

        private protected override IEnumerable<CvParam> All() => base.All().Concat(GetId() != null && groups != null
            && groups.TryGetValue(GetId(), out IList<ReferenceableParamGroup> group) ? group.SelectMany(g => g.CvParams()) : Enumerable.Empty<CvParam>());

        internal ParamGroup(string id, string name, string location)
        {
            SetId(id);
            this.name = name;
            this.location = location;
        }

        internal void SetName(string value) => name = value;
        internal void SetLocation(string value) => location = value;
    }

    internal sealed class ReferenceableParamGroup : ParamContainer
    {
        internal ReferenceableParamGroup(string id) => SetId(id);
    }

    internal sealed class Software : ParamContainer
    {
        private string version;

        internal Software(string id, string version)
        {
            SetId(id);
            this.version = version;
        }

        internal string GetVersion() => version;
        internal void SetVersion(string value) => version = value;
    }

    internal sealed class SourceFile : ParamContainer
    {
        private string version;

        internal SourceFile(string id) => SetId(id);
        internal void SetVersion(string value) => version = value;
    }

    internal sealed class Sample : ParamContainer
    {
        private readonly List<ProcessingMethod> processingMethods = new List<ProcessingMethod>();

        internal Sample(string id) => SetId(id);
        internal IList<ProcessingMethod> GetProcessingMethods() => processingMethods;
    }

    internal sealed class Instrument : ParamContainer
    {
        private readonly ParamContainer componentList = new ParamContainer();
        private SourceFile sourceFile;

        internal Instrument(string id) => SetId(id);

        /// <summary>The params of the instrument's source, analyzer and detector components.</summary>
        internal ParamContainer GetComponentList() => componentList;
        internal void SetSourceFile(SourceFile value) => sourceFile = value;
    }

    internal sealed class ProcessingParams : ParamContainer
    {
    }

    internal sealed class ProcessingMethod : ParamContainer
    {
        private int order;
        private SourceFile sourceFile;

        internal void SetOrder(int value) => order = value;
        internal void SetSourceFile(SourceFile value) => sourceFile = value;
    }

    internal sealed class DataProcessing : ParamContainer
    {
        private readonly List<ProcessingParams> processingParams = new List<ProcessingParams>();

        internal IList<ProcessingParams> GetProcessingParams() => processingParams;
    }

    internal sealed class Contact : ParamContainer
    {
    }

    internal sealed class FileContent
    {
        private readonly ParamContainer fileContentParams = new ParamContainer();
        private readonly List<ParamGroup> paramGroups = new List<ParamGroup>();
        private readonly List<Contact> contacts = new List<Contact>();

        internal ParamContainer GetFileContentParams() => fileContentParams;
        internal IList<ParamGroup> GetParamGroups() => paramGroups;
        internal IList<Contact> GetContacts() => contacts;
    }

    internal sealed class Run : ParamContainer
    {
        private string startTimeStamp;
        private Instrument defaultInstrument;
        private Software software;

        internal void SetStartTimeStamp(string value) => startTimeStamp = value;
        internal void SetDefaultInstrument(Instrument value) => defaultInstrument = value;
        internal void SetSoftware(Software value) => software = value;
    }

    internal sealed class ScanWindow : ParamContainer
    {
    }

    internal sealed class IsolationWindow : ParamContainer
    {
    }

    internal sealed class SelectedIon : ParamContainer
    {
    }

    internal sealed class Activation : ParamContainer
    {
    }

    internal sealed class Scan : ParamContainer
    {
        private string sourceFileRef;
        private string spectrumRef;
        private Instrument instrumentConfiguration;
        private IList<ScanWindow> scanWindows;

        internal void SetSourceFileRef(string value) => sourceFileRef = value;
        internal string GetSpectrumRef() => spectrumRef;
        internal void SetSpectrumRef(string value) => spectrumRef = value;
        internal void SetInstrumentConfiguration(Instrument value) => instrumentConfiguration = value;
        internal IList<ScanWindow> GetScanWindows() => scanWindows;
        internal void SetScanWindows(IList<ScanWindow> value) => scanWindows = value;
    }

    internal sealed class ScanList : ParamContainer
    {
        private readonly List<Scan> scans = new List<Scan>();

        internal IList<Scan> GetScans() => scans;
    }

    internal sealed class Precursor : ParamContainer
    {
        private string sourceFileRef;
        private string spectrumRef;
        private IsolationWindow isolationWindow;
        private IList<SelectedIon> selectedIons;
        private Activation activation;

        internal void SetSourceFileRef(string value) => sourceFileRef = value;
        internal void SetSpectrumRef(string value) => spectrumRef = value;
        internal IsolationWindow GetIsolationWindow() => isolationWindow;
        internal void SetIsolationWindow(IsolationWindow value) => isolationWindow = value;
        internal IList<SelectedIon> GetSelectedIons() => selectedIons;
        internal void SetSelectedIons(IList<SelectedIon> value) => selectedIons = value;
        internal Activation GetActivation() => activation;
        internal void SetActivation(Activation value) => activation = value;
    }

    internal sealed class Product : ParamContainer
    {
        private IsolationWindow isolationWindow;

        internal IsolationWindow GetIsolationWindow() => isolationWindow;
        internal void SetIsolationWindow(IsolationWindow value) => isolationWindow = value;
    }

    /// <summary>One decoded array of a spectrum or chromatogram, with the params that describe it.</summary>
    internal sealed class BinaryDataArray : ParamContainer
    {
        private Array data;

        internal Array GetData() => data;
        internal void SetData(Array value) => data = value;

        /// <summary>The values as doubles, whatever width and kind they were stored in; null before decoding.</summary>
        internal double[] GetDoubleArray() => data as double[] ?? data?.Cast<object>().Select(v => System.Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToArray();
    }

    /// <summary>What a spectrum and a chromatogram share: index, default array length, sample and arrays.</summary>
    internal abstract class DataItem : ParamContainer
    {
        private readonly List<BinaryDataArray> binaryDataArrays = new List<BinaryDataArray>();
        private int defaultArrayLength;
        private Sample sample;

        internal int GetDefaultArrayLength() => defaultArrayLength;
        internal void SetDefaultArrayLength(int value) => defaultArrayLength = value;
        internal void SetSample(Sample value) => sample = value;
        internal IList<BinaryDataArray> GetBinaryDataArrays() => binaryDataArrays;
    }

    internal sealed class Spectrum : DataItem
    {
        private int index;
        private string spotId;
        private ScanList scanList;
        private IList<Precursor> precursors;
        private IList<Product> products;

        internal void SetIndex(int value) => index = value;
        internal void SetSpotId(string value) => spotId = value;
        internal ScanList GetScanList() => scanList;
        internal void SetScanList(ScanList value) => scanList = value;
        internal IList<Precursor> GetPrecursors() => precursors;
        internal void SetPrecursors(IList<Precursor> value) => precursors = value;
        internal IList<Product> GetProducts() => products;
        internal void SetProducts(IList<Product> value) => products = value;
    }

    internal sealed class Chromatogram : DataItem
    {
        private string index;
        private Precursor precursor;
        private Product product;

        internal void SetIndex(string value) => index = value;
        internal Precursor GetPrecursor() => precursor;
        internal void SetPrecursor(Precursor value) => precursor = value;
        internal Product GetProduct() => product;
        internal void SetProduct(Product value) => product = value;
    }
}
