// Stand-in for the Bruker CompassXtract "EDAL" COM type library, which no registry serves and
// which needs COM. Only the members the CompassXtract plug-in (part 013) calls. It reads a plain
// text file of its own, "edal.txt" in the analysis folder:
//   key=value lines for the analysis properties (SampleName, InstrumentFamily, ...), then per
//   spectrum a line "spectrum <rt seconds> <+|-|?> <ms stage> [precursor m/z]" followed by
//   "line m/z:intensity ..." and/or "profile m/z:intensity ..." lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EDAL
{
    public enum SpectrumTypes
    {
        SpectrumType_Line = 0,
        SpectrumType_Profile = 1,
    }

    public enum SpectrumPolarity
    {
        IonPolarity_Positive = 0,
        IonPolarity_Negative = 1,
        IonPolarity_Unknown = 255,
    }

    public interface IMSSpectrum
    {
        double RetentionTime { get; }
        SpectrumPolarity Polarity { get; }
        int MSMSStage { get; }
        void GetIsolationData(out object isolationMasses, out Array isolationModes);
        void GetMassIntensityValues(SpectrumTypes type, out object masses, out object intensities);
    }

    public interface IMSSpectrum2 : IMSSpectrum
    {
        bool HasSpecType(SpectrumTypes type);
        void GetRecalibratedMassIntensityValues(SpectrumTypes type, bool recalibrated, out object masses, out object intensities);
    }

    public interface MSSpectrum : IMSSpectrum2
    {
    }

    public interface MSSpectrumCollection
    {
        int Count { get; }
        /// <summary>1-based, as the COM collection.</summary>
        MSSpectrum this[int index] { get; }
    }

    public interface MSAnalysis
    {
        void Open(string path);
        string SampleName { get; }
        string InstrumentFamily { get; }
        string InstrumentDescription { get; }
        string OperatorName { get; }
        string AnalysisDateTimeIsoString { get; }
        string MethodName { get; }
        string AnalysisName { get; }
        string AnalysisDescription { get; }
        MSSpectrumCollection MSSpectrumCollection { get; }
    }

    public class MSAnalysisClass : MSAnalysis, MSSpectrumCollection
    {
        public const string FileName = "edal.txt";
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private readonly List<Spectrum> spectra = new List<Spectrum>();

        public void Open(string path)
        {
            var file = Path.Combine(path, FileName);
            if (!File.Exists(file))
            {
                throw new COMException("The analysis cannot be opened: " + path);
            }
            Spectrum current = null;
            foreach (var line in File.ReadAllLines(file).Where(x => x.Trim().Length != 0))
            {
                var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "spectrum")
                {
                    current = new Spectrum
                    {
                        RetentionTime = Parse(parts[1]),
                        Polarity = parts[2] == "+" ? SpectrumPolarity.IonPolarity_Positive : parts[2] == "-" ? SpectrumPolarity.IonPolarity_Negative : SpectrumPolarity.IonPolarity_Unknown,
                        MSMSStage = int.Parse(parts[3], CultureInfo.InvariantCulture),
                        Precursor = parts.Length > 4 ? Parse(parts[4]) : (double?)null,
                    };
                    spectra.Add(current);
                }
                else if (parts[0] == "line" || parts[0] == "profile")
                {
                    var points = parts.Skip(1).Select(x => x.Split(':')).ToArray();
                    current.Data[parts[0] == "line" ? SpectrumTypes.SpectrumType_Line : SpectrumTypes.SpectrumType_Profile] =
                        (points.Select(x => Parse(x[0])).ToArray(), points.Select(x => Parse(x[1])).ToArray());
                }
                else
                {
                    var index = line.IndexOf('=');
                    properties[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
        }

        private static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private string Get(string key) => properties.TryGetValue(key, out var value) ? value : string.Empty;

        public string SampleName => Get(nameof(SampleName));
        public string InstrumentFamily => Get(nameof(InstrumentFamily));
        public string InstrumentDescription => Get(nameof(InstrumentDescription));
        public string OperatorName => Get(nameof(OperatorName));
        public string AnalysisDateTimeIsoString => Get(nameof(AnalysisDateTimeIsoString));
        public string MethodName => Get(nameof(MethodName));
        public string AnalysisName => Get(nameof(AnalysisName));
        public string AnalysisDescription => Get(nameof(AnalysisDescription));
        public MSSpectrumCollection MSSpectrumCollection => this;
        public int Count => spectra.Count;
        public MSSpectrum this[int index] => spectra[index - 1];

        private sealed class Spectrum : MSSpectrum
        {
            public double RetentionTime { get; set; }
            public SpectrumPolarity Polarity { get; set; }
            public int MSMSStage { get; set; }
            public double? Precursor;
            public readonly Dictionary<SpectrumTypes, (double[], double[])> Data = new Dictionary<SpectrumTypes, (double[], double[])>();

            public void GetIsolationData(out object isolationMasses, out Array isolationModes)
            {
                isolationMasses = Precursor.HasValue ? new double[,] { { Precursor.Value } } : new double[0, 0];
                isolationModes = new int[Precursor.HasValue ? 1 : 0];
            }

            public void GetMassIntensityValues(SpectrumTypes type, out object masses, out object intensities)
                => GetRecalibratedMassIntensityValues(type, false, out masses, out intensities);

            public bool HasSpecType(SpectrumTypes type) => Data.ContainsKey(type);

            /// <summary>
            /// The recalibrated flag is ignored here, so both this call and GetMassIntensityValues
            /// give the masses stored in edal.txt. In the EDAL library, true asks for the
            /// recalibrated mass values.
            /// </summary>
            public void GetRecalibratedMassIntensityValues(SpectrumTypes type, bool recalibrated, out object masses, out object intensities)
            {
                var data = Data.TryGetValue(type, out var value) ? value : (new double[0], new double[0]);
                masses = data.Item1;
                intensities = data.Item2;
            }
        }
    }
}
