using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// The WIFF2 reader's IRawDataWriter joined to the kernel's HmdFileWriter: a sample record becomes a
/// measurement, each experiment cycle a spectrum, and the requested TICs chromatograms.
/// </summary>
internal sealed class HmdRawDataWriter : IRawDataWriter, IWriteSession
{
    private readonly HmdFileWriter _writer;
    private readonly SortedSet<int> _ticLevels = new SortedSet<int>();
    private readonly List<(int Level, double Time, double Total)> _written = new List<(int, double, double)>();
    private int _sampleCount;
    private int _samplesDone;

    internal HmdRawDataWriter(HmdFileWriter writer)
    {
        _writer = writer;
    }

    public RawDataConversionOptionsAbs GetOptions() => _writer.Options;
    public void ThrowIfCanceled() => _writer.ThrowIfCancellationRequested();
    public void SetProgressBarMaxValue(int maxValue) => _sampleCount = maxValue;

    public void BeginExperiment() { }

    /// <summary>
    /// Ends the file: writes the index.
    /// </summary>
    public void EndExperiment() => _writer.Complete();

    public ISampleWriter CreateAppendSampleSpotInformationRecord(int sampleIndex) => new SampleRecord(this, sampleIndex);
    public IExperimentWriter CreateExperimentWriter(int chromatogramIndex) => new ExperimentRecord(this);
    public IDetectorWriter CreateDetectorWriter(int chromatogramIndex) => new DetectorRecord();

    public void AddTotalIonChromatogram(int msLevel) => _ticLevels.Add(msLevel);

    public void WriteTotalIonChromatograms()
    {
        foreach (int level in _ticLevels)
        {
            var points = _written.Where(p => level == 0 || p.Level == level).GroupBy(p => p.Time).OrderBy(g => g.Key).ToList();
            _writer.WriteChromatogram(new HmdChromatogram
            {
                Name = level == 0 ? "TIC" : "TIC MS" + level,
                QuanType = AlroliaQuanAnalysisTypes.NA,
                Times = points.Select(g => (float)g.Key).ToArray(),
                Intensities = points.Select(g => (float)g.Sum(p => p.Total)).ToArray(),
            });
        }
        _ticLevels.Clear();
    }

    private sealed class SampleRecord : ISampleWriter
    {
        private readonly HmdRawDataWriter _owner;
        private readonly HmdMeasurement _measurement = new HmdMeasurement();
        private bool _begun;

        internal SampleRecord(HmdRawDataWriter owner, int sampleIndex)
        {
            _owner = owner;
            _measurement.Uid = sampleIndex.ToString();
        }

        public void BeginExperiment() => _owner._written.Clear();

        public void SetProperty(string key, object value)
        {
            if (value == null) return;
            switch (key)
            {
                case MessageStore.SampleName: _measurement.SampleName = value.ToString(); break;
                case MessageStore.SampleId: _measurement.SampleId = value.ToString(); break;
                case MessageStore.Comment: _measurement.Comment = value.ToString(); break;
                case MessageStore.Operator: _measurement.OperatorName = value.ToString(); break;
                case MessageStore.VialPosition: _measurement.VialNumber = value.ToString(); break;
                case MessageStore.AnalysisDateTime: _measurement.StartTime = (DateTime)value; break;
                case MessageStore.InstrumentManufacturer: _measurement.Manufacturer = (AlroliaInstrumentManufacturers)value; break;
                default: _measurement.Properties[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); break;
            }
        }

        /// <summary>
        /// The first flush opens the measurement with the properties set so far.
        /// </summary>
        public void FlushRecordCache()
        {
            if (_begun) return;
            _owner._writer.BeginMeasurement(_measurement);
            _begun = true;
        }

        public void EndExperiment()
        {
            FlushRecordCache();
            _owner._writer.EndMeasurement();
            _owner._samplesDone++;
            if (_owner._sampleCount > 0) _owner._writer.ReportProgress((float)_owner._samplesDone / _owner._sampleCount);
        }
    }

    private sealed class ExperimentRecord : IExperimentWriter
    {
        private readonly HmdRawDataWriter _owner;
        private string _outputTag;

        internal ExperimentRecord(HmdRawDataWriter owner) { _owner = owner; }

        public void BeginExperiment() { }
        public void EndExperiment() { }
        public void FlushRecordCache() { }
        public void SetDetectorType(AlroliaDetectorTypes detectorType) { }
        public void SetSampleRateMs(uint value) { }
        public void SetOutputTag(string value) => _outputTag = value;
        public ISpectrumWriter BeginCycle(uint cycleIndex) => new SpectrumRecord(_owner, _outputTag);
    }

    private sealed class SpectrumRecord : ISpectrumWriter
    {
        private readonly HmdRawDataWriter _owner;
        private readonly HmdSpectrum _spectrum = new HmdSpectrum();
        private HmdSpectrum _profile;

        internal SpectrumRecord(HmdRawDataWriter owner, string function)
        {
            _owner = owner;
            _spectrum.Function = function;
        }

        public void BeginExperiment() { }
        public void FlushRecordCache() { }
        public void SetMsLevel(ushort msLevel) => _spectrum.MsLevel = msLevel;
        public void SetPolarity(AlroliaPolarityTypes polarity) => _spectrum.Polarity = polarity;
        public void SetRetentionTime(double retentionTime) => _spectrum.RetentionTime = retentionTime;
        public void SetCollisionEnergy(double collisionEnergy) => _spectrum.CollisionEnergy = collisionEnergy;
        public void SetPrecursorMz(double precursorMz) => _spectrum.PrecursorMz = precursorMz;
        public void SetIsolationWindow(AlroliaValueRange<double> window) { }
        public void SetIsProfile(bool isProfile) => _spectrum.IsCentroid = !isProfile;

        public void WriteSpectrumData(double[] xValues, double[] yValues, bool isProfile)
        {
            _spectrum.Mz = xValues;
            _spectrum.Intensity = yValues;
        }

        /// <summary>
        /// The profile data of a centroided spectrum is written as a second, profile spectrum.
        /// </summary>
        public void WriteProfileData(double[] xValues, double[] yValues)
        {
            _profile = new HmdSpectrum
            {
                Function = _spectrum.Function, MsLevel = _spectrum.MsLevel, Polarity = _spectrum.Polarity, RetentionTime = _spectrum.RetentionTime,
                PrecursorMz = _spectrum.PrecursorMz, CollisionEnergy = _spectrum.CollisionEnergy, IsCentroid = false, Mz = xValues, Intensity = yValues,
            };
        }

        public void EndExperiment()
        {
            _owner._writer.WriteSpectrum(_spectrum);
            if (_profile != null) _owner._writer.WriteSpectrum(_profile);
            _owner._written.Add((_spectrum.MsLevel, _spectrum.RetentionTime, _spectrum.Intensity?.Sum() ?? 0));
        }
    }

    private sealed class DetectorRecord : IDetectorWriter
    {
        public void BeginExperiment() { }
        public void EndExperiment() { }
        public void FlushRecordCache() { }
        public void SetDetectorType(AlroliaDetectorTypes detectorType) { }
        public void SetQuanAnalysisType(AlroliaQuanAnalysisTypes quanAnalysisType) { }
    }
}
