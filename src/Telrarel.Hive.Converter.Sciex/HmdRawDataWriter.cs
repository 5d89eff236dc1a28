/*
 * Turns a reader's writer calls into calls on an HmdFileWriter. SetProgressBarMaxValue gives the
 * sample count used for progress. Each sample record gathers properties and opens a measurement at
 * its first flush or end. Each experiment cycle makes a spectrum record that writes on
 * EndExperiment and logs its level, time and total intensity in a list shared by every record of
 * this owner. WriteTotalIonChromatograms builds the requested TICs from that log, and must run
 * before the next sample's BeginExperiment, which clears the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// The WIFF2 reader's IRawDataWriter (and the WIFF reader's AlroliaFileWriter) joined to the kernel's
/// HmdFileWriter: a sample record becomes a measurement, each experiment cycle a spectrum (MS or DAD), a
/// detector with trace data a chromatogram, and the requested TICs chromatograms.
/// </summary>
internal sealed class HmdRawDataWriter : AlroliaFileWriter, IRawDataWriter
{
    private readonly HmdFileWriter _writer;
    /// <summary>
    /// TIC levels requested for the current sample. Duplicates collapse, and the sorted order
    /// writes level 0 (all spectra) first, then ascending MS levels.
    /// </summary>
    private readonly SortedSet<int> _ticLevels = new SortedSet<int>();
    /// <summary>
    /// One entry per spectrum written since the last sample BeginExperiment: MS level, retention
    /// time and summed intensity. It is the only source for the TICs.
    /// </summary>
    private readonly List<(int Level, double Time, double Total)> _written = new List<(int, double, double)>();
    /// <summary>
    /// Set by SetProgressBarMaxValue; while it is zero, no progress is reported.
    /// </summary>
    private int _sampleCount;
    private int _samplesDone;

    internal HmdRawDataWriter(HmdFileWriter writer)
    {
        _writer = writer;
    }

    public override RawDataConversionOptionsAbs GetOptions() => _writer.Options;
    public override void ThrowIfCanceled() => _writer.ThrowIfCancellationRequested();
    internal override AlroliaConversionResultDetail GetResult() => _writer.Result;
    internal override int GetProgressBarMaxValue() => _sampleCount;
    public override void SetProgressBarMaxValue(int maxValue) => _sampleCount = maxValue;

    public override void BeginExperiment() { }
    public override void FlushRecordCache() { }

    /// <summary>
    /// Ends the file: writes the index.
    /// </summary>
    public override void EndExperiment() => _writer.Complete();

    /// <summary>
    /// The sample index becomes the measurement's Uid as text.
    /// </summary>
    public override ISampleWriter CreateAppendSampleSpotInformationRecord(int sampleIndex) => new SampleRecord(this, sampleIndex);
    /// <summary>
    /// The index is not used; every experiment record shares this owner and its spectrum log.
    /// </summary>
    public override IExperimentWriter CreateExperimentWriter(int chromatogramIndex) => new ExperimentRecord(this);
    public override IDetectorWriter CreateDetectorWriter(int chromatogramIndex) => new DetectorRecord(this, chromatogramIndex);

    public void AddTotalIonChromatogram(int msLevel) => _ticLevels.Add(msLevel);

    public void WriteTotalIonChromatograms()
    {
        foreach (int level in _ticLevels)
        {
            // Level 0 takes every logged entry, whatever its type, and other levels take only
            // matching MsLevel entries. Entries with equal times form one point whose total is
            // their sum, so spectra at 1.5 with totals 10 and 30 give the point (1.5, 40). Points
            // are ordered by time.
            var points = _written.Where(p => level == 0 || p.Level == level).GroupBy(p => p.Time).OrderBy(g => g.Key).ToList();
            _writer.WriteChromatogram(new HmdChromatogram
            {
                Name = level == 0 ? "TIC" : "TIC MS" + level,
                QuanType = AlroliaQuanAnalysisTypes.NA,
                Times = points.Select(g => (float)g.Key).ToArray(),
                Intensities = points.Select(g => (float)g.Sum(p => p.Total)).ToArray(),
            });
        }
        // Clearing the requests means each sample must ask for its TICs again.
        _ticLevels.Clear();
    }

    private sealed class SampleRecord : AlroliaSampleWriter
    {
        private readonly HmdRawDataWriter _owner;
        private readonly HmdMeasurement _measurement = new HmdMeasurement();
        private bool _begun;

        internal SampleRecord(HmdRawDataWriter owner, int sampleIndex)
        {
            _owner = owner;
            _measurement.Uid = sampleIndex.ToString();
        }

        /// <summary>
        /// Clears the shared spectrum log so this sample's TICs cover only its own spectra.
        /// </summary>
        public override void BeginExperiment() => _owner._written.Clear();

        public override void SetProperty(string key, object value)
        {
            // A null value is skipped, so the field keeps any earlier value.
            if (value == null) return;
            switch (key)
            {
                case MessageStore.SampleName: _measurement.SampleName = value.ToString(); break;
                case MessageStore.SampleId: _measurement.SampleId = value.ToString(); break;
                case MessageStore.Comment: _measurement.Comment = value.ToString(); break;
                case MessageStore.Operator: _measurement.OperatorName = value.ToString(); break;
                case MessageStore.VialPosition: _measurement.VialNumber = value.ToString(); break;
                // These are direct casts: a value of another type throws InvalidCastException.
                case MessageStore.AnalysisDateTime: _measurement.StartTime = (DateTime)value; break;
                case MessageStore.InstrumentManufacturer: _measurement.Manufacturer = (AlroliaInstrumentManufacturers)value; break;
                // Unknown keys are kept as invariant-culture text, so 1.5 is stored as "1.5" in
                // any culture. A repeated key overwrites the earlier value.
                default: _measurement.Properties[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); break;
            }
        }

        /// <summary>
        /// The first flush opens the measurement with the properties set so far.
        /// </summary>
        public override void FlushRecordCache()
        {
            // The flag makes BeginMeasurement run once per sample, however often this is called.
            if (_begun) return;
            _owner._writer.BeginMeasurement(_measurement);
            _begun = true;
        }

        public override void EndExperiment()
        {
            // Flushing here begins the measurement even when the reader never flushed, so
            // EndMeasurement always follows a BeginMeasurement.
            FlushRecordCache();
            _owner._writer.EndMeasurement();
            _owner._samplesDone++;
            // Progress is done over total, so sample 3 of 4 reports 0.75.
            if (_owner._sampleCount > 0) _owner._writer.ReportProgress((float)_owner._samplesDone / _owner._sampleCount);
        }
    }

    private sealed class ExperimentRecord : AlroliaDetectorWriter
    {
        private readonly HmdRawDataWriter _owner;
        private string _outputTag;
        /// <summary>
        /// Stays Qual unless SetDetectorType is given DAD.
        /// </summary>
        private AlroliaAnalysisTypes _analysisType = AlroliaAnalysisTypes.Qual;

        internal ExperimentRecord(HmdRawDataWriter owner) { _owner = owner; }

        public override void BeginExperiment() { }
        public override void EndExperiment() { }
        public override void FlushRecordCache() { }
        public override void SetDetectorType(AlroliaDetectorTypes detectorType) => _analysisType = detectorType == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Qual;
        public override void SetSpectrumCount(uint value) { }
        public override void SetOutputTag(string value) => _outputTag = value;
        /// <summary>
        /// The cycle index is unused. Each spectrum takes the tag and type current at this call, so
        /// SetOutputTag and SetDetectorType must come before BeginCycle.
        /// </summary>
        public override ISpectrumWriter BeginCycle(uint cycleIndex) => new SpectrumRecord(_owner, _outputTag, _analysisType);
    }

    private sealed class SpectrumRecord : AlroliaSpectrumWriter
    {
        private readonly HmdRawDataWriter _owner;
        private readonly HmdSpectrum _spectrum = new HmdSpectrum();
        private HmdSpectrum _profile;

        internal SpectrumRecord(HmdRawDataWriter owner, string function, AlroliaAnalysisTypes analysisType)
        {
            _owner = owner;
            _spectrum.Function = function;
            _spectrum.AnalysisType = analysisType;
        }

        public override void BeginExperiment() { }
        public override void FlushRecordCache() { }
        /// <summary>
        /// An HMD spectrum holds no named values.
        /// </summary>
        public override void SetProperty(string key, object value) { }
        public override void SetMsLevel(ushort msLevel) => _spectrum.MsLevel = msLevel;
        public override void SetPolarity(AlroliaPolarityTypes polarity) => _spectrum.Polarity = polarity;
        public override void SetRetentionTime(double retentionTime) => _spectrum.RetentionTime = retentionTime;
        public override void SetCollisionEnergy(double collisionEnergy) => _spectrum.CollisionEnergy = collisionEnergy;
        public override void SetPrecursorMz(double precursorMz) => _spectrum.PrecursorMz = precursorMz;
        public override void SetIsolationWindow(AlroliaValueRange<double> window) { }
        /// <summary>
        /// The HMD flag is the inverse: a profile spectrum has IsCentroid false.
        /// </summary>
        public override void SetIsProfile(bool isProfile) => _spectrum.IsCentroid = !isProfile;

        /// <summary>
        /// The isProfile argument is ignored; the centroid flag comes only from SetIsProfile.
        /// </summary>
        public override void WriteSpectrumData(double[] xValues, double[] yValues, bool isProfile)
        {
            _spectrum.Mz = xValues;
            _spectrum.Intensity = yValues;
        }

        /// <summary>
        /// The profile data of a centroided spectrum is written as a second, profile spectrum.
        /// </summary>
        public override void WriteProfileData(double[] xValues, double[] yValues)
        {
            // The metadata is copied from the main spectrum at this moment. Setters must run
            // before WriteProfileData, because later setter calls do not reach the profile
            // spectrum.
            _profile = new HmdSpectrum
            {
                Function = _spectrum.Function, AnalysisType = _spectrum.AnalysisType, MsLevel = _spectrum.MsLevel, Polarity = _spectrum.Polarity, RetentionTime = _spectrum.RetentionTime,
                PrecursorMz = _spectrum.PrecursorMz, CollisionEnergy = _spectrum.CollisionEnergy, IsCentroid = false, Mz = xValues, Intensity = yValues,
            };
        }

        public override void EndExperiment()
        {
            _owner._writer.WriteSpectrum(_spectrum);
            if (_profile != null) _owner._writer.WriteSpectrum(_profile);
            // Only the main spectrum is logged for the TICs, and the profile copy is not. A
            // spectrum without intensities counts as total 0.
            _owner._written.Add((_spectrum.MsLevel, _spectrum.RetentionTime, _spectrum.Intensity?.Sum() ?? 0));
        }
    }

    /// <summary>
    /// A detector given trace data becomes a chromatogram named by its id, else after its kind and detector number.
    /// </summary>
    private sealed class DetectorRecord : AlroliaChromatogramWriter
    {
        private readonly HmdRawDataWriter _owner;
        private readonly int _index;
        private readonly HmdChromatogram _chromatogram = new HmdChromatogram();

        internal DetectorRecord(HmdRawDataWriter owner, int index)
        {
            _owner = owner;
            _index = index;
        }

        public override void BeginExperiment() { }
        public override void FlushRecordCache() { }
        /// <summary>
        /// The id, Q1, Q3 and polarity the WIFF reader sets under its keys reach the chromatogram's fields.
        /// </summary>
        public override void SetProperty(string key, object value)
        {
            // Keys are compared as exact strings. The value casts throw if the reader passes
            // another type under one of these keys.
            if (key == StringLookup.GetString(-1457178817)) _chromatogram.Name = (string)value;
            else if (key == StringLookup.GetString(-1457179449)) _chromatogram.PrecursorMz = (double)value;
            else if (key == StringLookup.GetString(-1457179464)) _chromatogram.ProductMz = (double)value;
            else if (key == StringLookup.GetString(-1457179434)) _chromatogram.Polarity = (AlroliaPolarityTypes)value;
        }

        public override void SetQuanAnalysisType(AlroliaQuanAnalysisTypes quanAnalysisType) => _chromatogram.QuanType = quanAnalysisType;

        /// <summary>
        /// Any detector type other than DAD or Analog becomes a Quan chromatogram.
        /// </summary>
        public override void SetDetectorType(AlroliaDetectorTypes detectorType) => _chromatogram.AnalysisType =
            detectorType == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : detectorType == AlroliaDetectorTypes.Analog ? AlroliaAnalysisTypes.Analog : AlroliaAnalysisTypes.Quan;

        public override void WriteChromatogramData(double[] times, double[] intensities)
        {
            // Times and intensities are narrowed to float, as in the TICs.
            _chromatogram.Times = times.Select(t => (float)t).ToArray();
            _chromatogram.Intensities = intensities.Select(i => (float)i).ToArray();
        }

        public override void EndExperiment()
        {
            // A detector that never received data writes nothing.
            if (_chromatogram.Times == null) return;
            string kind = _chromatogram.AnalysisType == AlroliaAnalysisTypes.DAD ? "DAD" : _chromatogram.AnalysisType == AlroliaAnalysisTypes.Analog ? "Analog"
                : _chromatogram.QuanType == AlroliaQuanAnalysisTypes.SRM ? "MRM" : _chromatogram.QuanType == AlroliaQuanAnalysisTypes.SIM ? "SIM" : "Trace";
            // The fallback name is used only when no name was set, so an SRM detector at index 2
            // becomes "MRM 2".
            _chromatogram.Name ??= kind + " " + _index;
            _owner._writer.WriteChromatogram(_chromatogram);
        }
    }
}
