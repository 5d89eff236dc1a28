// Stand-in for SCIEX Clearcore2: the batch, sample, experiment, DAD and ADC members that 023's SampleExporter
// calls, and the licence key list it sets (kept, never checked here). It reads a plain text format of its own,
// not SCIEX's .wiff:
//
//   #WIFF 1
//   SAMPLE <name>
//   <Field>=<value>        SampleID, AcquisitionMethodName, InstrumentName, AcquisitionDateTime, UserName, Vial,
//                          Plate, Rack, SampleType, SampleComment, InstrumentSerialNumber, SoftwareVersion, BatchName,
//                          DilutionFactor, InjectionVolume; Custom.<name>=<value> for custom fields
//   EXPERIMENT <ExperimentType> <SpectrumType> <+|-> <start mass> <end mass> [<name>]
//   RANGE MRM <Q1> <Q3> <id> | RANGE SIM <mass> <id> | RANGE FRAGMENT <fixed mass> <isolation window>
//   SCAN <rt minutes> <ms level> [<parent m/z> <collision energy>]
//   DAD                    then SPECTRUM <rt minutes> per wavelength spectrum
//   ADC <channel name> <y name> <y units>
//   <x> <y>                one point a line, added to the last SCAN, RANGE (its chromatogram), SPECTRUM or ADC
//
// An experiment's scans are profile data unless its spectrum type is Centroid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Clearcore2.Data.DataAccess.SampleData;

namespace Clearcore2.Licensing
{
    /// <summary>
    /// Builds an in-memory batch from one text file in a single pass. CreateBatch opens a new
    /// sample, experiment, mass range, scan, DAD spectrum or ADC channel at each keyword line. Each
    /// following point line is appended to the point list opened most recently. Key=value lines
    /// that come before any point list in a sample become that sample's fields. Experiments are
    /// numbered from zero within their sample, and each scan records that number. Samples,
    /// experiments and detector samples keep the parsed lists, and on every call they build fresh
    /// arrays and XYData objects from those lists.
    /// </summary>
    public static class LicenseKeys
    {
        public static string[] Keys { get; set; }
    }
}

namespace Clearcore2.Data.DataAccess
{
    public abstract class DataProvider
    {
        /// <summary>
        /// This body is empty because CreateBatch reads the whole file at once and keeps nothing
        /// open. The Clearcore2 provider releases the data files it holds open.
        /// </summary>
        public void Close() { }
    }
}

namespace Clearcore2.Data
{
    public class XYDataInfo
    {
        public string YName { get; set; }
        public string YUnits { get; set; }
        public string Description { get; set; }
        public double StartRT { get; set; }
        public string GetDescription(bool full) => Description;
    }

    public class MSExperimentData : XYData
    {
        public MSExperimentData(double[] x, double[] y, XYDataInfo info) : base(x, y, false) { Info = info; }
        public XYDataInfo Info { get; }
    }

    public sealed class ExtractedIonChromatogram : MSExperimentData
    {
        public ExtractedIonChromatogram(double[] x, double[] y, XYDataInfo info) : base(x, y, info) { }
    }

    public sealed class MassSpectrumInfo
    {
        public int MSLevel { get; set; }
        public double ParentMZ { get; set; }
        public double StartRT { get; set; }
        public double CollisionEnergy { get; set; }
        public bool CentroidMode { get; set; }
        public object Calibration { get; set; }
        public int ExperimentIndex { get; set; }
        public bool IsProductSpectrum => MSLevel > 1;

        public string GetFullDescription() => string.Format(CultureInfo.InvariantCulture, "MS{0}{1} RT {2:0.###} min",
            MSLevel, ParentMZ > 0 ? string.Format(CultureInfo.InvariantCulture, " ({0})", ParentMZ) : string.Empty, StartRT);
    }
}

namespace Clearcore2.Data.AnalystDataProvider
{
    public sealed class AnalystWiffDataProvider : Clearcore2.Data.DataAccess.DataProvider { }

    public static class AnalystDataProviderFactory
    {
        /// <summary>
        /// Reads the whole batch file (format at the top of this file).
        /// </summary>
        public static Batch CreateBatch(string path, AnalystWiffDataProvider provider)
        {
            // The provider argument is unused in this stub and the file at path is parsed
            // directly. In Clearcore2, the .wiff file is opened through that provider.
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0].Trim() != "#WIFF 1") throw new InvalidDataException("Not a WIFF stand-in file: " + path);
            var batch = new Batch();
            Sample sample = null;
            MSExperiment experiment = null;
            List<(double X, double Y)> points = null;
            foreach (string raw in lines.Skip(1))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "SAMPLE":
                        batch.Samples.Add(sample = new Sample());
                        sample.Details.Fields["SampleName"] = line.Substring(7).Trim();
                        experiment = null;
                        points = null;
                        break;
                    case "EXPERIMENT":
                        experiment = new MSExperiment(sample.Experiments.Count);
                        experiment.Details.ExperimentType = Enum.Parse<ExperimentType>(f[1]);
                        experiment.Details.SpectrumType = Enum.Parse<SpectrumType>(f[2]);
                        experiment.Details.Polarity = f[3] == "-" ? MSExperimentInfo.PolarityEnum.Negative : MSExperimentInfo.PolarityEnum.Positive;
                        experiment.Details.StartMass = D(f[4]);
                        experiment.Details.EndMass = D(f[5]);
                        experiment.Details.ExperimentName = f.Length > 6 ? f[6] : null;
                        sample.Experiments.Add(experiment);
                        break;
                    case "RANGE":
                        MassRange range = f[1] == "MRM" ? new MRMMassRange { Q1Mass = D(f[2]), Q3Mass = D(f[3]), ID = f.ElementAtOrDefault(4) }
                            : f[1] == "SIM" ? new SIMMassRange { Mass = D(f[2]), ID = f.ElementAtOrDefault(3) }
                            : (MassRange)new FragmentBasedScanMassRange { FixedMasses = new[] { D(f[2]) }, IsolationWindow = D(f[3]) };
                        experiment.Ranges.Add((range, points = new List<(double, double)>()));
                        break;
                    case "SCAN":
                        var info = new MassSpectrumInfo
                        {
                            StartRT = D(f[1]), MSLevel = int.Parse(f[2], CultureInfo.InvariantCulture), ParentMZ = f.Length > 3 ? D(f[3]) : 0,
                            CollisionEnergy = f.Length > 4 ? D(f[4]) : 0, CentroidMode = experiment.Details.SpectrumType == SpectrumType.Centroid,
                            ExperimentIndex = experiment.Index,
                        };
                        experiment.Scans.Add((info, points = new List<(double, double)>()));
                        break;
                    case "DAD":
                        sample.DADSample = new DADSample();
                        break;
                    case "SPECTRUM":
                        sample.DADSample.Spectra.Add((D(f[1]), points = new List<(double, double)>()));
                        break;
                    case "ADC":
                        sample.ADCSample = sample.ADCSample ?? new ADCSample();
                        sample.ADCSample.Channels.Add((f[1], new XYDataInfo { YName = f.ElementAtOrDefault(2), YUnits = f.ElementAtOrDefault(3) }, points = new List<(double, double)>()));
                        break;
                    default:
                        int eq = line.IndexOf('=');
                        if (eq > 0 && points == null) sample.Details.Fields[line.Substring(0, eq)] = line.Substring(eq + 1);
                        else points.Add((D(f[0]), D(f[1])));
                        break;
                }
            }
            return batch;
        }

        private static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}

namespace Clearcore2.Data.DataAccess.SampleData
{
    public enum ExperimentType { MS, Product, Precursor, NeutralGainOrLoss, SIM, MRM, ER }
    public enum SpectrumType { Profile, Centroid, Mrm, Sim }

    public sealed class Batch
    {
        internal List<Sample> Samples { get; } = new List<Sample>();
        public string[] GetSampleNames() => Samples.Select(s => s.Details.SampleName).ToArray();
        public Sample GetSample(int index) => Samples[index];
    }

    public sealed class SampleInfo
    {
        internal Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
        private string F(string key) => Fields.TryGetValue(key, out string v) ? v : null;
        private double N(string key) => F(key) == null ? 0 : double.Parse(F(key), CultureInfo.InvariantCulture);
        private List<string> Custom => Fields.Keys.Where(k => k.StartsWith("Custom.", StringComparison.Ordinal)).ToList();

        public string SampleName => F("SampleName");
        public string SampleID => F("SampleID");
        public string AcquisitionMethodName => F("AcquisitionMethodName");
        public string InstrumentName => F("InstrumentName");
        public DateTime AcquisitionDateTime => F("AcquisitionDateTime") == null ? default : DateTime.Parse(F("AcquisitionDateTime"), CultureInfo.InvariantCulture);
        public double DilutionFactor => N("DilutionFactor");
        public double InjectionVolume => N("InjectionVolume");
        public string SampleType => F("SampleType");
        public string SampleComment => F("SampleComment");
        public string InstrumentSerialNumber => F("InstrumentSerialNumber");
        public string UserName => F("UserName");
        public string Vial => F("Vial");
        public string Plate => F("Plate");
        public string Rack => F("Rack");
        public string SoftwareVersion => F("SoftwareVersion");
        public string BatchName => F("BatchName");
        public int NumCustomFields => Custom.Count;
        public string GetCustomFieldName(int index) => Custom[index].Substring(7);
        public string GetCustomFieldValue(int index) => Fields[Custom[index]];
    }

    public sealed class Sample
    {
        internal List<MSExperiment> Experiments { get; } = new List<MSExperiment>();
        public SampleInfo Details { get; } = new SampleInfo();
        public bool HasMassSpectrometerData => Experiments.Count > 0;
        public MassSpectrometerSample MassSpectrometerSample => new MassSpectrometerSample(Experiments);
        public bool HasDADData => DADSample != null;
        public DADSample DADSample { get; internal set; }
        public bool HasADCData => ADCSample != null;
        public ADCSample ADCSample { get; internal set; }
    }

    public sealed class MassSpectrometerSample
    {
        private readonly List<MSExperiment> _experiments;
        internal MassSpectrometerSample(List<MSExperiment> experiments) { _experiments = experiments; }
        public int ExperimentCount => _experiments.Count;
        public MSExperiment GetMSExperiment(int index) => _experiments[index];
    }

    public sealed class Parameter
    {
        public float Start { get; set; }
        public float Stop { get; set; }
    }

    public class MassRange { }
    public sealed class FragmentBasedScanMassRange : MassRange { public double[] FixedMasses { get; set; } public double IsolationWindow { get; set; } }
    public sealed class MRMMassRange : MassRange { public string ID { get; set; } public double ExpectedRT { get; set; } public double Q1Mass { get; set; } public double Q3Mass { get; set; } }
    public sealed class SIMMassRange : MassRange { public string ID { get; set; } public double ExpectedRT { get; set; } public double Mass { get; set; } }

    public sealed class MSExperimentInfo
    {
        public enum PolarityEnum { Positive, Negative }
        public enum IDAExperimentType { None, MethodBasedPIS }

        internal MSExperiment Owner { get; set; }
        public ExperimentType ExperimentType { get; set; }
        public SpectrumType SpectrumType { get; set; }
        public PolarityEnum Polarity { get; set; }
        public double StartMass { get; set; }
        public double EndMass { get; set; }
        public string ExperimentName { get; set; }
        public IDAExperimentType IDAType { get; set; }
        /// <summary>
        /// This stays empty in this stub, because the text format has no parameter lines. In
        /// Clearcore2, it holds the experiment's acquisition parameters.
        /// </summary>
        public Dictionary<string, Parameter> Parameters { get; } = new Dictionary<string, Parameter>();
        public MassRange[] MassRangeInfo => Owner.Ranges.Select(r => r.Range).ToArray();
        public int NumberOfScans => Owner.Scans.Count;
    }

    public sealed class ExtractedIonChromatogramSettings
    {
        public ExtractedIonChromatogramSettings(int massRangeIndex) { MassRangeIndex = massRangeIndex; }
        public int MassRangeIndex { get; }
    }

    public sealed class MSExperiment
    {
        internal MSExperiment(int index)
        {
            Index = index;
            Details = new MSExperimentInfo { Owner = this };
        }

        internal int Index { get; }
        internal List<(MassSpectrumInfo Info, List<(double X, double Y)> Points)> Scans { get; } = new List<(MassSpectrumInfo, List<(double, double)>)>();
        internal List<(MassRange Range, List<(double X, double Y)> Points)> Ranges { get; } = new List<(MassRange, List<(double, double)>)>();
        public MSExperimentInfo Details { get; }

        public MassSpectrumInfo GetMassSpectrumInfo(int index) => Scans[index].Info;

        public MassSpectrum GetMassSpectrum(int index)
        {
            var scan = Scans[index];
            return new MassSpectrum(scan.Points.Select(p => p.X).ToArray(), scan.Points.Select(p => p.Y).ToArray(), !scan.Info.CentroidMode) { Info = scan.Info };
        }

        public ExtractedIonChromatogram GetExtractedIonChromatogram(ExtractedIonChromatogramSettings settings)
        {
            var range = Ranges[settings.MassRangeIndex];
            return new ExtractedIonChromatogram(range.Points.Select(p => p.X).ToArray(), range.Points.Select(p => p.Y).ToArray(),
                new XYDataInfo { Description = Details.ExperimentType + " " + (settings.MassRangeIndex + 1) });
        }

        /// <summary>
        /// Puts a zero-intensity point one step (the smallest spacing) outside each run of points, where the
        /// neighbouring point is further away; extra adds that many more zero points a step apart.
        /// </summary>
        public void AddZeros(XYData data, int extra)
        {
            double[] x = data.GetActualXValues(), y = data.GetActualYValues();
            if (x.Length < 2) return;
            double step = Enumerable.Range(1, x.Length - 1).Min(i => x[i] - x[i - 1]);
            var points = new SortedDictionary<double, double>();
            for (int i = 0; i < x.Length; i++) points[x[i]] = y[i];
            for (int i = 0; i < x.Length; i++)
            {
                for (int k = 1; k <= 1 + extra; k++)
                {
                    if (i == 0 || x[i] - x[i - 1] > 1.5 * step * (k + 1)) points.TryAdd(x[i] - step * k, 0);
                    if (i == x.Length - 1 || x[i + 1] - x[i] > 1.5 * step * (k + 1)) points.TryAdd(x[i] + step * k, 0);
                }
            }
            data.SetValues(points.Keys.ToArray(), points.Values.ToArray());
        }
    }

    public sealed class WavelengthSpectrum : XYData
    {
        internal WavelengthSpectrum(double[] x, double[] y, XYDataInfo info) : base(x, y, true) { Info = info; }
        public XYDataInfo Info { get; }
    }

    public sealed class DADSample
    {
        internal List<(double Rt, List<(double X, double Y)> Points)> Spectra { get; } = new List<(double, List<(double, double)>)>();
        public int NumberOfSpectra => Spectra.Count;

        public WavelengthSpectrum GetWavelengthSpectrum(int index) => new WavelengthSpectrum(Spectra[index].Points.Select(p => p.X).ToArray(),
            Spectra[index].Points.Select(p => p.Y).ToArray(), new XYDataInfo { StartRT = Spectra[index].Rt });
    }

    public sealed class ADCChromatogram : XYData
    {
        internal ADCChromatogram(double[] x, double[] y, XYDataInfo info) : base(x, y, false) { Info = info; }
        public XYDataInfo Info { get; }
    }

    public sealed class ADCSample
    {
        internal List<(string Name, XYDataInfo Info, List<(double X, double Y)> Points)> Channels { get; } = new List<(string, XYDataInfo, List<(double, double)>)>();
        public int ChannelCount => Channels.Count;
        public string GetChannelNameAt(int index) => Channels[index].Name;
        public ADCChromatogram GetADCData(int index) => new ADCChromatogram(Channels[index].Points.Select(p => p.X).ToArray(), Channels[index].Points.Select(p => p.Y).ToArray(), Channels[index].Info);
    }
}
