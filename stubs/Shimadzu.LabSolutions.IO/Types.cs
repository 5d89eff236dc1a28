// Stand-in for the Shimadzu LabSolutions IO value types that part 024 names (no vendor code):
// plain settable classes and enums, filled from the stand-in's own JSON file (QgdContent).
using System;
using System.Collections.Generic;

namespace Shimadzu.LabSolutions.IO.Generic
{
    public enum IoModuleResult { Successful = 0, Success = 0, Failure = -1 }
    public enum Polarities { Positive = 0, Negative = 1 }
    public enum PeakTypes { Centroid, Profile }
    public enum DetectorNumber { msStrategyMS1 }
    public enum AcqModes
    {
        Scan, Q1Scan, Q3Scan, Q1Sim, Q3Sim, MsScan, Ms1, Ms2, Product, Precursor, NeutralGainScan, Mrm, MrmScan,
        Sim, MS, MS2Scan, NLScan, Qgd, MRM = Mrm,
    }

    public sealed class MzTransition
    {
        public short Segment { get; set; }
        public short Event { get; set; }
        public short Channel { get; set; }
        public int StartMass { get; set; }
        public int EndMass { get; set; }
    }

    public sealed class MassChromatogramObject
    {
        public int[] RetTimeList { get; set; }
        public int[] ChromIntList { get; set; }
        public float[] AbsBgndRatioList { get; set; }
        public int[] PeakWidthPointList { get; set; }
        public Polarities Polarity { get; set; }
        public AcqModes AnalysisMode { get; set; }
        public MzTransition Transition { get; set; }
    }

    public sealed class MassSpecMzObject
    {
        public int Mass { get; set; }
        public double Intensity { get; set; }
        public double mx => Mass * 0.0001;
        public double my => Intensity;
    }

    public sealed class MassSpectrumObject
    {
        public AcqModes AnalysisMode { get; set; }
        public int AcqModeMz { get; set; }
        public List<MassSpecMzObject> CentroidList { get; set; }
        public List<MassSpecMzObject> ProfileList { get; set; }
        public double CollisionEnergy { get; set; }
        public short EventNo { get; set; }
        public short Segment { get; set; }
        public short Channel { get; set; }
        public Polarities Polarity { get; set; }
        public List<int> PrecursorMzList { get; set; } = new List<int>();
        public int RetentionTime { get; set; }
        public uint ScanNo { get; set; }
        public int MsLevel { get; set; } = 1;
        /// <summary>Stand-in file fields, carried into each chromatogram point extracted from the spectrum (optional:
        /// absent, both read 0, the point not above background).</summary>
        public float AbsBgndRatio { get; set; }
        public int PeakWidthPoint { get; set; }
    }

    public sealed class LSSChromatogramObject
    {
        public IList<double> ChromList { get; set; }
        public int StartRT { get; set; }
        public int EndRT { get; set; }
        public int Interval { get; set; }
        public string Unit { get; set; }
        public float IntensityMultiplier { get; set; } = 1;
    }

    public sealed class PDASpectrumObject
    {
        public uint? TotalPoints => (uint?)WavelengthDataList?.Count;
        public List<int> WavelengthDataList { get; set; }
        public List<double> SpectrumDataList { get; set; }
        /// <summary>Retention time in ms (stand-in file field).</summary>
        public int RetentionTime { get; set; }
    }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param
{
    public enum MassParams { msAcqParam }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.MS
{
    using Shimadzu.LabSolutions.IO.Generic;

    public sealed class MassEventInfo
    {
        public short Event { get; set; }
        public short EventNo => Event;
        public short Segment { get; set; }
        public short Channel { get; set; }
        public int StartMz { get; set; }
        public int EndMz { get; set; }
        public int StartRt { get; set; }
        public int EndRt { get; set; }
        public int AcqModeMz { get; set; }
        public double CE { get; set; }
        public AcqModes AnalysisMode { get; set; }
        public Polarities Polarity { get; set; }
    }

    public sealed class MassCompoundTable
    {
        public short IdNo { get; set; }
        public string Name { get; set; }
        public uint KeyId { get; set; }
        public short EventNo { get; set; }
        public int StartMass { get; set; }
        public int EndMass { get; set; }
        public int EndMassRaw { get; set; }
        public int Rt { get; set; }
        public int StartPTime { get; set; }
        public int EndPTime { get; set; }
        public short Ppm { get; set; }
        public short PpmType { get; set; }
        public float[] Conc { get; set; }
    }

    public sealed class MassIdentTable
    {
        public short EventNo { get; set; }
        public int StartMass { get; set; }
        public int EndMass { get; set; }
        public short Ppm { get; set; }
        public short PpmType { get; set; }
        public double RInt { get; set; }
    }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.LSS
{
    public sealed class LSSDataItemInfo
    {
        public string ASCIIChannelTagName { get; set; }
        public string DataSourceName { get; set; }
        public string DataName { get; set; }
        public int RawDataChannel { get; set; }
    }

    public sealed class ChromatogramParameterId
    {
        public int ChNum { get; set; }
        public string DataName { get; set; }
        public string UserDefinedDataSourceName { get; set; }
        public string DataSourceName { get; set; }
    }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.PDA
{
    public sealed class PDAMultiCRTable { public List<PDAMultiCRTableData> Table { get; set; } }
    public sealed class PDAMultiCRTableData { public PDADerivative Derivative { get; set; } }
    public sealed class PDADerivative { public short bandwidth { get; set; } public int c_wave { get; set; } }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.Processing
{
    public sealed class QuantitativeParameters { public short LevelMax { get; set; } }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.Processing.PeakDetection
{
    /// <summary>Reference ions of one compound (stand-in file section).</summary>
    public sealed class RefIonEntry
    {
        public short IdNo { get; set; }
        public List<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable> Ions { get; set; }
    }
}

namespace Shimadzu.LabSolutions.IO.Generic.Param.Condition
{
    /// <summary>MS acquisition condition section of the stand-in file.</summary>
    public sealed class MsCondition
    {
        public List<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> Events { get; set; }
        public string AcqParamXml { get; set; }
        public Dictionary<short, uint> KeyIdByEvent { get; set; } = new Dictionary<short, uint>();
        public int DelayTime { get; set; }
    }
}

namespace Shimadzu.LabSolutions.IO.FileProperty
{
    public sealed class SampleInfoObject
    {
        public short Level { get; set; } = 1;
        public string SampleID { get; set; }
        public string SampleName { get; set; }
        public string OperatorName { get; set; }
        public DateTime AnalysisDate { get; set; }
        public string TrayName { get; set; }
        public int VialNumber { get; set; }
        public string Barcode { get; set; }
        public int SampleTypeID { get; set; }
        public float DilutionFactor { get; set; } = 1;
        public float InjectionVolume { get; set; }
    }

    public sealed class SampleInfoFileObject
    {
        public string MethodFile { get; set; }
        public string DataFile { get; set; }
        public string TuneFile { get; set; }
        public string BatchFile { get; set; }
    }

    public sealed class SampleInfoOptionObject
    {
        public string SP1 { get; set; } public string SP2 { get; set; } public string SP3 { get; set; } public string SP4 { get; set; } public string SP5 { get; set; }
        public string SP6 { get; set; } public string SP7 { get; set; } public string SP8 { get; set; } public string SP9 { get; set; } public string SP10 { get; set; }
        public string SN1 { get; set; } public string SN2 { get; set; } public string SN3 { get; set; } public string SN4 { get; set; } public string SN5 { get; set; }
        public string SN6 { get; set; } public string SN7 { get; set; } public string SN8 { get; set; } public string SN9 { get; set; } public string SN10 { get; set; }
    }

    public sealed class FilePropTagObject { public string UserComment { get; set; } }
}
