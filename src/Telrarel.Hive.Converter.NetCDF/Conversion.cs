/*
 * Collects in memory what an importer produces for one conversion, then writes it out through an
 * HmdFileWriter. The importer brackets its work with BeginUpdate and CommitUpdate on ICommandSink.
 * In between it asks the Conversion for a device and detectors, which are kept in two lists, and
 * fills them through setters. Fields go to a pending set first and reach Fields only when
 * FlushFields or CommitUpdate runs. FileConversion.CommitUpdate then walks both lists, turning
 * each device into a measurement, spectrum detectors into spectra and detectors with X values into
 * chromatograms, and completes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// Update bracket of a conversion: BeginUpdate starts the output, CommitUpdate completes it.
/// </summary>
internal interface ICommandSink
{
    void BeginUpdate();
    void CommitUpdate();
}

/// <summary>
/// The writer session an importer fills: one device, its detectors and their data points. The
/// options, progress callback, token and result detail of the converter travel with it.
/// </summary>
internal abstract class Conversion : IDisposable
{
    private readonly Action<float> _progress;
    private readonly CancellationToken _token;
    private readonly RawDataConversionOptionsAbs _options;
    private readonly AlroliaConversionResultDetail _result;

    /// <summary>
    /// Filled by the Create methods and emptied by FileConversion.BeginUpdate; read in creation
    /// order on commit.
    /// </summary>
    protected readonly List<DeviceComponentBase> Devices = new List<DeviceComponentBase>();
    /// <summary>
    /// Holds both plain records and AlroliaDetectorSection instances; CommitUpdate tells them apart
    /// by a type test.
    /// </summary>
    protected readonly List<AlroliaDetectorRecord> Detectors = new List<AlroliaDetectorRecord>();

    protected Conversion(Action<float> progress, CancellationToken token, RawDataConversionOptionsAbs options, AlroliaConversionResultDetail result)
    {
        _progress = progress;
        _token = token;
        _options = options;
        _result = result;
    }

    internal RawDataConversionOptionsAbs GetOptions() => _options;
    internal AlroliaConversionResultDetail GetResultDetail() => _result;

    /// <summary>
    /// The null-conditional call lets a session run without a progress callback.
    /// </summary>
    internal void ReportProgress(float value) => _progress?.Invoke(value);

    /// <summary>
    /// Each Create method checks the token first, so after cancellation it throws
    /// OperationCanceledException and adds nothing.
    /// </summary>
    internal DeviceComponentBase CreateDevice(int number) => Add(Devices, new DeviceComponentBase(this, number));

    internal AlroliaDetectorSection CreateDetectorSection(int number) => Add(Detectors, new AlroliaDetectorSection(this, number));

    internal AlroliaDetectorRecord CreateDetectorRecord(int number) => Add(Detectors, new AlroliaDetectorRecord(this, number));

    /// <summary>
    /// The constraint T : TBase lets a derived item go into a base-typed list while the caller gets
    /// the derived type back.
    /// </summary>
    private T Add<T, TBase>(List<TBase> list, T item) where T : TBase
    {
        _token.ThrowIfCancellationRequested();
        list.Add(item);
        return item;
    }

    /// <summary>
    /// The base holds nothing to release; FileConversion overrides this to dispose its writer.
    /// </summary>
    public virtual void Dispose() { }
}

/// <summary>
/// A conversion into an .hmd file or stream: on CommitUpdate the device becomes one measurement of the
/// kernel's HmdFileWriter, each spectrum detector's data points its spectra and each chromatogram
/// detector a chromatogram.
/// </summary>
internal sealed class FileConversion : Conversion, ICommandSink
{
    private readonly HmdFileWriter _writer;
    private readonly string _source;

    /// <summary>
    /// Both path and stream constructors build the writer from options, progress and token; the
    /// base then takes its options and result detail from that writer, not from the arguments.
    /// </summary>
    internal FileConversion(string source, string destination, Action<float> progress, CancellationToken token, RawDataConversionOptionsAbs options, bool useOldHivePropertyValue)
        : this(source, new HmdFileWriter(destination, options, progress, token), progress, token)
    {
    }

    internal FileConversion(string source, Stream destination, Action<float> progress, CancellationToken token, RawDataConversionOptionsAbs options, bool useOldHivePropertyValue)
        : this(source, new HmdFileWriter(destination, options, progress, token), progress, token)
    {
    }

    internal FileConversion(string source, HmdFileWriter writer, Action<float> progress, CancellationToken token)
        : base(progress, token, writer.Options, writer.Result)
    {
        _source = source;
        _writer = writer;
    }

    /// <summary>
    /// Drops every device and detector created so far, so the importer must call this before
    /// creating components, not after.
    /// </summary>
    public void BeginUpdate()
    {
        Devices.Clear();
        Detectors.Clear();
    }

    public void CommitUpdate()
    {
        // Detectors are not tied to a device: each measurement written here receives every
        // collected detector.
        foreach (DeviceComponentBase device in Devices)
        {
            // A measurement set through SetMeasurement is reused, so its operator, model and
            // serial number carry over; otherwise a blank one is made.
            var measurement = device.Measurement ?? new HmdMeasurement();
            // Name and sample name always come from the source path, e.g. data/run1.cdf gives
            // run1, overriding any earlier value.
            measurement.Name = measurement.SampleName = Path.GetFileNameWithoutExtension(_source);
            // Only flushed Fields are seen. A manufacturer value or a DateTime sets its property
            // whatever the key, any other non-null value is stored as text under its key, and
            // nulls are skipped.
            foreach (KeyValuePair<string, object> field in device.Fields)
            {
                if (field.Value is AlroliaInstrumentManufacturers manufacturer) measurement.Manufacturer = manufacturer;
                else if (field.Value is DateTime time) measurement.StartTime = time;
                else if (field.Value != null) measurement.Properties[field.Key] = field.Value.ToString();
            }
            _writer.BeginMeasurement(measurement);
            foreach (AlroliaDetectorRecord detector in Detectors)
            {
                // Sections must be caught here first; as subclasses of AlroliaDetectorRecord they
                // would otherwise reach only the X-value branch below.
                if (detector is AlroliaDetectorSection section)
                {
                    foreach (AlroliaDataPointSection point in section.Points)
                    {
                        // Each data point becomes one spectrum; a point written with isProfile
                        // false is marked centroid.
                        _writer.WriteSpectrum(new HmdSpectrum
                        {
                            Polarity = point.Polarity, RetentionTime = point.RetentionTime, IsCentroid = !point.IsProfile,
                            Mz = point.Masses, Intensity = point.Intensities,
                        });
                    }
                }
                else if (detector.XValues != null)
                {
                    // Records without X values, such as a blank detector, write nothing. Points
                    // are narrowed from double to float and the analysis type is always DAD.
                    _writer.WriteChromatogram(new HmdChromatogram
                    {
                        Name = detector.Name, Unit = detector.Unit, AnalysisType = AlroliaAnalysisTypes.DAD,
                        Times = detector.XValues.Select(x => (float)x).ToArray(), Intensities = detector.YValues.Select(y => (float)y).ToArray(),
                    });
                }
            }
            _writer.EndMeasurement();
        }
        // Complete runs once after all measurements, then progress is set to 1 whatever the last
        // per-point value was.
        _writer.Complete();
        ReportProgress(1f);
    }

    /// <summary>
    /// Disposes the writer even when it came in through the third constructor.
    /// </summary>
    public override void Dispose() => _writer.Dispose();
}

/// <summary>
/// A component of the output (the device, a detector, a data point) with named fields. Fields are
/// collected by WriteField and become part of the component on FlushFields.
/// </summary>
internal class DeviceComponentBase
{
    /// <summary>
    /// SetField writes here; a later value for the same name replaces the earlier one until
    /// FlushFields copies the set into Fields.
    /// </summary>
    private readonly Dictionary<string, object> _pending = new Dictionary<string, object>();

    internal DeviceComponentBase(Conversion conversion, int number)
    {
        Conversion = conversion;
        Number = number;
    }

    internal Conversion Conversion { get; }
    internal int Number { get; }
    /// <summary>
    /// The flushed fields that FileConversion.CommitUpdate turns into measurement properties.
    /// </summary>
    internal Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();
    internal int QualAnalysisCount { get; private set; }
    internal int ScanCount { get; private set; }
    /// <summary>
    /// False after BeginUpdate and true after CommitUpdate; the setters do not check it.
    /// </summary>
    internal bool Committed { get; private set; }
    internal HmdMeasurement Measurement { get; private set; }

    internal void SetField(string name, object value) => _pending[name] = value;

    internal void SetMeasurement(HmdMeasurement measurement) => Measurement = measurement;

    internal void SetCounts(int qualAnalysisCount, int scanCount)
    {
        QualAnalysisCount = qualAnalysisCount;
        ScanCount = scanCount;
    }

    /// <summary>
    /// Only resets Committed; pending and flushed fields are kept.
    /// </summary>
    internal void BeginUpdate() => Committed = false;

    internal void FlushFields()
    {
        // Flushed values overwrite existing keys, and clearing the pending set makes a second
        // flush a no-op.
        foreach (KeyValuePair<string, object> field in _pending) Fields[field.Key] = field.Value;
        _pending.Clear();
    }

    internal void CommitUpdate()
    {
        // Flushing here means fields set after the last explicit FlushFields still land in Fields.
        FlushFields();
        Committed = true;
    }
}

/// <summary>
/// A detector: its type, quantitative analysis type and, for a chromatogram, its name, unit and X/Y points.
/// </summary>
internal class AlroliaDetectorRecord : DeviceComponentBase
{
    internal AlroliaDetectorRecord(Conversion conversion, int number) : base(conversion, number) { }

    internal AlroliaDetectorTypes DetectorType { get; private set; }
    internal AlroliaQuanAnalysisTypes QuanAnalysisType { get; private set; }
    internal string Name { get; private set; }
    internal string Unit { get; private set; }
    /// <summary>
    /// Arrays are stored as given; a non-null XValues makes FileConversion write the record as a
    /// chromatogram.
    /// </summary>
    internal double[] XValues { get; private set; }
    internal double[] YValues { get; private set; }

    internal void SetDetectorType(AlroliaDetectorTypes type) => DetectorType = type;
    internal void SetQuanAnalysisType(AlroliaQuanAnalysisTypes type) => QuanAnalysisType = type;

    internal void SetNameAndUnit(string name, string unit)
    {
        Name = name;
        Unit = unit;
    }

    internal void SetPoints(double[] x, double[] y)
    {
        XValues = x;
        YValues = y;
    }
}

/// <summary>
/// A detector of spectra: its data points (one spectrum each).
/// </summary>
internal sealed class AlroliaDetectorSection : AlroliaDetectorRecord
{
    internal AlroliaDetectorSection(Conversion conversion, int number) : base(conversion, number) { }

    /// <summary>
    /// Used only as the progress denominator; zero turns per-point progress off.
    /// </summary>
    internal uint PointCount { get; private set; }
    internal List<AlroliaDataPointSection> Points { get; } = new List<AlroliaDataPointSection>();

    internal void SetPointCount(uint count) => PointCount = count;

    /// <summary>
    /// Points are kept in call order. With 200 points declared, number 50 reports 0.25 and number
    /// 200 reports 1.
    /// </summary>
    internal AlroliaDataPointSection CreateDataPoint(uint number)
    {
        var point = new AlroliaDataPointSection(Conversion, (int)number);
        Points.Add(point);
        // Progress runs over the data points of the detector being written.
        if (PointCount > 0) Conversion.ReportProgress((float)number / PointCount);
        return point;
    }
}

/// <summary>
/// One data point of a spectrum detector: retention time, polarity and its spectrum.
/// </summary>
internal sealed class AlroliaDataPointSection : DeviceComponentBase
{
    internal AlroliaDataPointSection(Conversion conversion, int number) : base(conversion, number) { }

    internal double RetentionTime { get; private set; }
    internal AlroliaPolarityTypes Polarity { get; private set; }
    internal double[] Masses { get; private set; }
    internal double[] Intensities { get; private set; }
    /// <summary>
    /// Inverted on commit into the spectrum's IsCentroid flag.
    /// </summary>
    internal bool IsProfile { get; private set; }

    internal void SetRetentionTime(double minutes) => RetentionTime = minutes;
    internal void SetPolarity(AlroliaPolarityTypes polarity) => Polarity = polarity;

    /// <summary>
    /// Stores both arrays as given; no length check is made between masses and intensities.
    /// </summary>
    internal void WriteSpectrum(double[] masses, double[] intensities, bool isProfile)
    {
        Masses = masses;
        Intensities = intensities;
        IsProfile = isProfile;
    }
}

/// <summary>
/// The value goes to the pending set and is visible only after FlushFields or CommitUpdate.
/// </summary>
internal static class AlroliaFieldWriter
{
    internal static void WriteField(DeviceComponentBase component, string name, object value) => component.SetField(name, value);
}

internal static class AlroliaDetectorWriter
{
    /// <summary>
    /// Passes both arrays straight to SetPoints, replacing any earlier points of the detector.
    /// </summary>
    internal static void WritePoints(AlroliaDetectorRecord detector, double[] x, double[] y) => detector.SetPoints(x, y);
}
