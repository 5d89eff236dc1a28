// Stand-in for the SCIEX Data API (SCIEX.Apis.Data.v1): a small replacement with only the members the
// WIFF2 reader calls. It reads a plain text format of its own, not SCIEX's .wiff2:
//
//   #WIFF2 1
//   SAMPLE <id> <name>
//   <KEY>=<value>          sample fields: USERID, COMMENT, METHOD, USER, TYPE, START, PLATE, RACK, VIAL, VOLUME
//   EXPERIMENT <id> <scan type> <ms level> <+|-> <centroid: 1|0>
//   SPECTRUM <rt minutes> [<precursor m/z> <collision energy> <lower offset> <upper offset>]
//   <x> <y>                one point a line
//
// Experiments and spectra belong to the sample/experiment above them. Spectra are returned as stored,
// whether centroided or profile data is asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SCIEX.Apis.Data.v1.Contracts;

namespace SCIEX.Apis.Data.v1.Contracts
{
    public enum QuantSampleType { Unknown, Standard, QualityControl, Blank, Solvent }

    public interface ISourceFile { string Path { get; } }
    public interface IAutoSamplerInformation { string Plate { get; } string Rack { get; } string Vial { get; } double InjectionVolume { get; } }
    public interface ISample
    {
        string Id { get; }
        IList<ISourceFile> Sources { get; }
        string UserSampleId { get; }
        string SampleName { get; }
        string SampleComment { get; }
        string AcquisitionMethodName { get; }
        string UserName { get; }
        QuantSampleType QuantSampleType { get; }
        string StartTimestamp { get; }
        IAutoSamplerInformation AutoSamplerInformation { get; }
        bool HasSpectrumModeWavelengthChromatogram { get; }
    }
    public interface IExperiment { string Id { get; } string SampleId { get; } string ScanType { get; } int MsLevel { get; } bool IsPositivePolarityScan { get; } bool IsDataInCentroidFormat { get; } }
    public interface IExperimentCycles { int[] Cycles { get; } double[] RetentionTimes { get; } }
    public interface ICollisionEnergy { double CollisionEnergyRampStart { get; } }
    public interface IIsolationWindow { double IsolationWindowTarget { get; } double LowerOffset { get; } double UpperOffset { get; } }
    public interface IPrecursor { ICollisionEnergy CollisionEnergy { get; } IIsolationWindow IsolationWindow { get; } }
    public interface ISpectrum { double ScanStartTime { get; } IPrecursor Precursor { get; } double[] XValues { get; } double[] YValues { get; } }

    public interface IReader<T> { bool MoveNext(); T GetCurrent(); }
    public interface ISamplesReader : IReader<ISample> { }
    public interface IExperimentsReader : IReader<IExperiment> { }
    public interface ISpectraReader : IReader<ISpectrum> { }

    public interface ISamplesReadRequest { string AbsolutePathToWiffFile { get; set; } bool SkipCorrupted { get; set; } }
    public interface IExperimentsReadRequest { string SampleId { get; set; } }
    public interface IExperimentCyclesReadRequest { string SampleId { get; set; } string ExperimentId { get; set; } }
    public interface ISpectraReadRequest { string SampleId { get; set; } string ExperimentId { get; set; } bool ConvertToCentroid { get; set; } }

    public interface IRequestFactory
    {
        ISamplesReadRequest CreateSamplesReadRequest();
        IExperimentsReadRequest CreateExperimentsReadRequest();
        IExperimentCyclesReadRequest CreateExperimentCyclesReadRequest();
        ISpectraReadRequest CreateSpectraReadRequest();
    }
}

namespace SCIEX.Apis.Data.v1
{
    public interface ISampleDataApi
    {
        IRequestFactory RequestFactory { get; }
        ISamplesReader GetSamples(ISamplesReadRequest request);
        IExperimentsReader GetExperiments(IExperimentsReadRequest request);
        IExperimentCycles GetExperimentCycles(IExperimentCyclesReadRequest request);
        ISpectraReader GetSpectra(ISpectraReadRequest request);
        void CloseFile(ISourceFile sourceFile);
    }

    public interface IDataApiFactory { ISampleDataApi CreateSampleDataApi(); }

    public sealed class DataApiFactory : IDataApiFactory
    {
        public ISampleDataApi CreateSampleDataApi() => new SampleDataApi();
    }

    internal sealed class Request : IRequestFactory, ISamplesReadRequest, IExperimentsReadRequest, IExperimentCyclesReadRequest, ISpectraReadRequest
    {
        public string AbsolutePathToWiffFile { get; set; }
        public bool SkipCorrupted { get; set; }
        public string SampleId { get; set; }
        public string ExperimentId { get; set; }
        public bool ConvertToCentroid { get; set; }
        public ISamplesReadRequest CreateSamplesReadRequest() => new Request();
        public IExperimentsReadRequest CreateExperimentsReadRequest() => new Request();
        public IExperimentCyclesReadRequest CreateExperimentCyclesReadRequest() => new Request();
        public ISpectraReadRequest CreateSpectraReadRequest() => new Request();
    }

    internal sealed class Reader : ISamplesReader, IExperimentsReader, ISpectraReader
    {
        private readonly IList<object> _items;
        private int _index = -1;
        internal Reader(IEnumerable<object> items) { _items = items.ToList(); }
        public bool MoveNext() => ++_index < _items.Count;
        ISample IReader<ISample>.GetCurrent() => (ISample)_items[_index];
        IExperiment IReader<IExperiment>.GetCurrent() => (IExperiment)_items[_index];
        ISpectrum IReader<ISpectrum>.GetCurrent() => (ISpectrum)_items[_index];
    }

    internal sealed class Sample : ISample, ISourceFile, IAutoSamplerInformation
    {
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        internal readonly List<Experiment> Experiments = new List<Experiment>();
        public string Path { get; internal set; }
        public string Id { get; internal set; }
        public IList<ISourceFile> Sources => new ISourceFile[] { this };
        public string SampleName { get; internal set; }
        private string Field(string key) => Fields.TryGetValue(key, out string value) ? value : null;
        public string UserSampleId => Field("USERID");
        public string SampleComment => Field("COMMENT");
        public string AcquisitionMethodName => Field("METHOD");
        public string UserName => Field("USER");
        public QuantSampleType QuantSampleType => Enum.TryParse(Field("TYPE"), out QuantSampleType type) ? type : QuantSampleType.Unknown;
        public string StartTimestamp => Field("START");
        public IAutoSamplerInformation AutoSamplerInformation => Field("VIAL") == null ? null : this;
        public string Plate => Field("PLATE");
        public string Rack => Field("RACK");
        public string Vial => Field("VIAL");
        public double InjectionVolume => double.Parse(Field("VOLUME") ?? "0", CultureInfo.InvariantCulture);
        public bool HasSpectrumModeWavelengthChromatogram => Experiments.Any(e => e.ScanType == "DAD");
    }

    internal sealed class Experiment : IExperiment, IExperimentCycles
    {
        internal readonly List<Spectrum> Spectra = new List<Spectrum>();
        public string Id { get; internal set; }
        public string SampleId { get; internal set; }
        public string ScanType { get; internal set; }
        public int MsLevel { get; internal set; }
        public bool IsPositivePolarityScan { get; internal set; }
        public bool IsDataInCentroidFormat { get; internal set; }
        public int[] Cycles => Enumerable.Range(1, Spectra.Count).ToArray();
        public double[] RetentionTimes => Spectra.Select(s => s.ScanStartTime).ToArray();
    }

    internal sealed class Spectrum : ISpectrum, IPrecursor, ICollisionEnergy, IIsolationWindow
    {
        internal readonly List<double> X = new List<double>(), Y = new List<double>();
        internal bool HasPrecursor;
        public double ScanStartTime { get; internal set; }
        public IPrecursor Precursor => HasPrecursor ? this : null;
        public double[] XValues => X.ToArray();
        public double[] YValues => Y.ToArray();
        public ICollisionEnergy CollisionEnergy => this;
        public IIsolationWindow IsolationWindow => this;
        public double CollisionEnergyRampStart { get; internal set; }
        public double IsolationWindowTarget { get; internal set; }
        public double LowerOffset { get; internal set; }
        public double UpperOffset { get; internal set; }
    }

    internal sealed class SampleDataApi : ISampleDataApi
    {
        private readonly List<Sample> _samples = new List<Sample>();

        public IRequestFactory RequestFactory { get; } = new Request();

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Opens (reads) the file on the first request for it; an unreadable file throws IOException.
        /// </summary>
        public ISamplesReader GetSamples(ISamplesReadRequest request)
        {
            if (_samples.Count == 0 || _samples[0].Path != request.AbsolutePathToWiffFile)
            {
                Load(request.AbsolutePathToWiffFile);
            }
            return new Reader(_samples);
        }

        private void Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0].Trim() != "#WIFF2 1") throw new IOException("Not a WIFF2 stand-in file: " + path);
            _samples.Clear();
            Sample sample = null;
            Experiment experiment = null;
            Spectrum spectrum = null;
            foreach (string line in lines.Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w[0] == "SAMPLE")
                {
                    _samples.Add(sample = new Sample { Path = path, Id = w[1], SampleName = string.Join(" ", w.Skip(2)) });
                    experiment = null;
                }
                else if (w[0] == "EXPERIMENT")
                {
                    sample.Experiments.Add(experiment = new Experiment
                    {
                        Id = w[1], SampleId = sample.Id, ScanType = w[2], MsLevel = int.Parse(w[3]),
                        IsPositivePolarityScan = w[4] == "+", IsDataInCentroidFormat = w[5] == "1",
                    });
                }
                else if (w[0] == "SPECTRUM")
                {
                    experiment.Spectra.Add(spectrum = new Spectrum { ScanStartTime = Number(w[1]), HasPrecursor = w.Length > 2 });
                    if (spectrum.HasPrecursor)
                    {
                        spectrum.IsolationWindowTarget = Number(w[2]);
                        spectrum.CollisionEnergyRampStart = Number(w[3]);
                        spectrum.LowerOffset = Number(w[4]);
                        spectrum.UpperOffset = Number(w[5]);
                    }
                }
                else if (experiment == null && line.Contains('='))
                {
                    string[] pair = line.Split('=', 2);
                    sample.Fields[pair[0]] = pair[1];
                }
                else
                {
                    spectrum.X.Add(Number(w[0]));
                    spectrum.Y.Add(Number(w[1]));
                }
            }
        }

        private Sample FindSample(string id) => _samples.First(s => s.Id == id);
        private Experiment FindExperiment(string sampleId, string id) => FindSample(sampleId).Experiments.First(e => e.Id == id);

        public IExperimentsReader GetExperiments(IExperimentsReadRequest request) => new Reader(FindSample(request.SampleId).Experiments);
        public IExperimentCycles GetExperimentCycles(IExperimentCyclesReadRequest request) => FindExperiment(request.SampleId, request.ExperimentId);
        public ISpectraReader GetSpectra(ISpectraReadRequest request) => new Reader(FindExperiment(request.SampleId, request.ExperimentId).Spectra);
        /// <summary>
        /// Nothing is released here, since Load has already read the whole file and keeps nothing
        /// open. In the SCIEX API this call closes the opened file.
        /// </summary>
        public void CloseFile(ISourceFile sourceFile) { }
    }
}
