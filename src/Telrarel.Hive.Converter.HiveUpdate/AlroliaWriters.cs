/*
 * Turns the section-by-section calls of an export into measurements, spectra and chromatograms of
 * one HmdFileWriter, which ExportContext holds and disposes. Each Add call creates a writer over
 * the shared context; writers gather tagged items and turn them into kernel objects at set points.
 * A measurement begins at SampleWriter.EndMeasurementSection and ends at its EndAnalysisDataGroup,
 * and the data written in between belong to it. A QualDataWriter writes on EndDataGroup and is
 * counted on its AnalysisWriter, and QuantAnalysisWriter writes its chromatogram as soon as the
 * points arrive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;

namespace Telrarel.Hive.Converter.Core
{
    /// <summary>
    /// The context of an export job and its file-level writer: the ALROLIA section calls of the job are
    /// handed on to the kernel's HmdFileWriter, which it owns.
    /// </summary>
    internal sealed class ExportContext : IDisposable
    {
        internal ExportContext(HmdFileWriter hmd)
        {
            Hmd = hmd;
        }

        public HmdFileWriter Hmd { get; }

        /// <summary>
        /// Set by StartMeasurementCollection; ExportJobBase divides its processed-measurement count
        /// by it (taken as at least 1) to report progress.
        /// </summary>
        public int MeasurementCount { get; private set; }

        public bool StartDataFile() => true;

        public bool EndDataFile()
        {
            // Completing the kernel writer here means every measurement, spectrum and chromatogram
            // has to be written before EndDataFile is called.
            Hmd.Complete();
            return true;
        }

        public bool StartMeasurementCollection(int count)
        {
            MeasurementCount = count;
            return true;
        }

        /// <summary>
        /// The number is not used: each call returns a fresh writer with empty Items over this same
        /// context.
        /// </summary>
        public SampleWriter AddMeasurement(int number) => new SampleWriter(this);

        public AnalysisWriter AddQualAnalysis(int number) => new AnalysisWriter(this);

        public QuantAnalysisWriter AddQuanAnalysis(int number) => new QuantAnalysisWriter(this);

        /// <summary>
        /// Disposing the context disposes the HmdFileWriter it was given; ExportJobBase.Dispose
        /// only drops its reference, so whoever created the context disposes it.
        /// </summary>
        public void Dispose() => Hmd.Dispose();
    }

    /// <summary>A property that a writer already holds under its name.</summary>
    internal sealed class SupplementalPropertyDefinition
    {
        private readonly string _name;

        public SupplementalPropertyDefinition(string name)
        {
            _name = name;
        }

        public string Name() => _name;
    }

    /// <summary>
    /// The tagged items of one section. A null value writes no item.
    /// </summary>
    internal abstract class ItemWriter
    {
        protected readonly ExportContext _context;

        protected ItemWriter(ExportContext context)
        {
            _context = context;
        }

        public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();

        public bool WriteItem(string tag, object value)
        {
            // A null value leaves any earlier value of the tag in place and reports false, so
            // Items never holds null and Format never sees one.
            if (value == null)
            {
                return false;
            }

            Items[tag] = value;
            return true;
        }

        /// <summary>
        /// Lazy over Items.Keys; writing an item while the sequence is being enumerated makes the
        /// dictionary enumerator throw.
        /// </summary>
        public IEnumerable<SupplementalPropertyDefinition> SupplementalPropertyDefinitionCollection() => Items.Keys.Select(x => new SupplementalPropertyDefinition(x));

        public bool StartAnalysisDataGroup() => true;

        protected string Text(string tag) => Items.TryGetValue(tag, out var value) ? Format(value) : null;

        protected double? Number(string tag) => Items.TryGetValue(tag, out var value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : null;

        /// <summary>
        /// DateTime is itself IFormattable, so its arm has to come before the IFormattable arm to
        /// get the round-trip "o" pattern. Ranges become "min,max": a (100, 1500) tuple gives
        /// "100,1500", and 2.5 gives "2.5" under any current culture.
        /// </summary>
        internal static string Format(object value) => value switch
        {
            DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
            ValueTuple<double, double> range => string.Format(CultureInfo.InvariantCulture, "{0},{1}", range.Item1, range.Item2),
            AlroliaValueRange<double> range => string.Format(CultureInfo.InvariantCulture, "{0},{1}", range.Min, range.Max),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }

    /// <summary>
    /// The measurement section: its items become the kernel's measurement, begun when the section ends and
    /// ended with the measurement's analysis data group.
    /// </summary>
    internal sealed class SampleWriter : ItemWriter
    {
        /// <summary>
        /// Tags that become fields of HmdMeasurement and are therefore left out of its Properties.
        /// </summary>
        private static readonly string[] MappedTags =
        {
            AlroliaFileTags.SAMPLE_NAME, AlroliaFileTags.SAMPLE_ID, AlroliaFileTags.INSTRUMENT_PRODUCT_NAME,
            AlroliaFileTags.MEASUREMENT_USER_NAME, AlroliaFileTags.MEASUREMENT_DATE_TIME, AlroliaFileTags.INSTRUMENT_MANUFACTURER,
        };

        public SampleWriter(ExportContext context) : base(context)
        {
        }

        public void EndMeasurementSection()
        {
            // Built from the items held at this call, so every measurement item, including the
            // collection counts ExportJobBase writes, has to be written before it. The date item
            // has to be a boxed DateTime and the manufacturer a boxed InstrumentManufacturers, or
            // the unboxing throws; the manufacturer is carried over by numeric value through byte,
            // and a missing one gives NA.
            var measurement = new HmdMeasurement
            {
                SampleName = Text(AlroliaFileTags.SAMPLE_NAME),
                SampleId = Text(AlroliaFileTags.SAMPLE_ID),
                InstrumentModel = Text(AlroliaFileTags.INSTRUMENT_PRODUCT_NAME),
                OperatorName = Text(AlroliaFileTags.MEASUREMENT_USER_NAME),
                StartTime = Items.TryGetValue(AlroliaFileTags.MEASUREMENT_DATE_TIME, out var time) ? (DateTime)time : null,
                Manufacturer = Items.TryGetValue(AlroliaFileTags.INSTRUMENT_MANUFACTURER, out var maker) ? (AlroliaInstrumentManufacturers)(byte)(InstrumentManufacturers)maker : AlroliaInstrumentManufacturers.NA,
            };
            // Every other item is stored as text through Format, keyed by its tag.
            foreach (var item in Items.Where(x => !MappedTags.Contains(x.Key)))
            {
                measurement.Properties[item.Key] = Format(item.Value);
            }

            // Begins the kernel measurement; EndAnalysisDataGroup on this same writer ends it.
            _context.Hmd.BeginMeasurement(measurement);
        }

        public bool EndAnalysisDataGroup()
        {
            _context.Hmd.EndMeasurement();
            return true;
        }
    }

    /// <summary>
    /// An analysis section. The kernel keeps no analysis-level items: the detector type chooses the kind of
    /// data written, and its readers take the retention time range from the data.
    /// </summary>
    internal abstract class AnalysisWriterBase : ItemWriter
    {
        protected AnalysisWriterBase(ExportContext context) : base(context)
        {
        }

        /// <summary>
        /// Holds the zero value of AlroliaDetectorTypes until WriteDetectorType; QualDataWriter
        /// reads it in its constructor, so the detector type has to be written before AddQualData.
        /// </summary>
        public AlroliaDetectorTypes DetectorType { get; private set; }

        public bool WriteDetectorType(AlroliaDetectorTypes detectorType)
        {
            DetectorType = detectorType;
            return true;
        }

        public void WriteAnalysisRetentionTimeRange(AlroliaValueRange<double> range)
        {
        }

        public void EndAnalysisDataSection()
        {
        }
    }

    /// <summary>
    /// A qual (MS) or DAD analysis: its qual data are the spectra.
    /// </summary>
    internal sealed class AnalysisWriter : AnalysisWriterBase
    {
        private uint _declaredCount;

        public AnalysisWriter(ExportContext context) : base(context)
        {
        }

        /// <summary>
        /// Raised by one for each QualDataWriter.EndDataGroup of this analysis.
        /// </summary>
        internal uint WrittenCount { get; set; }

        public bool WriteDataFileName(string fileName) => WriteItem(AlroliaFileTags.DATA_FILE_NAME, fileName);

        public void StartQualDataCollection(uint count)
        {
            _declaredCount = count;
        }

        public QualDataWriter AddQualData(uint number) => new QualDataWriter(_context, this);

        /// <summary>The qual data collection must hold as many data as it declared.</summary>
        public bool EndAnalysisDataGroup()
        {
            // With 5 declared and 4 data groups ended this throws "4 qual data written, 5
            // declared."; without StartQualDataCollection the declared count is zero, so any
            // written spectrum makes it throw.
            if (WrittenCount != _declaredCount)
            {
                throw new InvalidOperationException($"{WrittenCount} qual data written, {_declaredCount} declared.");
            }

            return true;
        }
    }

    /// <summary>
    /// One qual data (a spectrum): written to the kernel when its data group ends, with its profile points
    /// as a profile spectrum of its own function.
    /// </summary>
    internal sealed class QualDataWriter : ItemWriter
    {
        private readonly AnalysisWriter _analysis;
        /// <summary>
        /// Starts as centroid, so a spectrum whose profile flag is never written is written as
        /// centroid.
        /// </summary>
        private readonly HmdSpectrum _spectrum = new HmdSpectrum { IsCentroid = true };
        private HmdSpectrum _profile;

        public QualDataWriter(ExportContext context, AnalysisWriter analysis) : base(context)
        {
            _analysis = analysis;
            _spectrum.AnalysisType = analysis.DetectorType == AlroliaDetectorTypes.DAD ? AlroliaAnalysisTypes.DAD : AlroliaAnalysisTypes.Qual;
        }

        public bool StartDataGroup() => true;

        public bool WriteDataIndex(uint index) => true;

        public void WriteRetentionTime(double retentionTime) => _spectrum.RetentionTime = retentionTime;

        /// <summary>
        /// The two polarity enums are matched by numeric value through the int cast.
        /// </summary>
        public void WriteIonSource(PolarityTypes polarity) => _spectrum.Polarity = (AlroliaPolarityTypes)(int)polarity;

        public void WriteQualMSLevel(ushort msLevel) => _spectrum.MsLevel = msLevel;

        /// <summary>True for centroid data, false for profile data, null when unknown (taken as centroid).</summary>
        public void WriteQualProfile(bool? isCentroid) => _spectrum.IsCentroid = isCentroid != false;

        public void WriteQualPrecursorMz(double? precursorMz) => _spectrum.PrecursorMz = precursorMz;

        public void WriteQualCollisionEnergy(double? collisionEnergy) => _spectrum.CollisionEnergy = collisionEnergy;

        public void WriteQualStartMz(AlroliaValueRange<double> range) => WriteItem(AlroliaFileTags.MASS_RANGE, range);

        public void WriteQualMs2PrecursorMz(AlroliaValueRange<double> range) => WriteItem(AlroliaFileTags.PRECURSOR_RANGE, range);

        /// <summary>
        /// Reads the ACQUISITION_TYPE item held at this call, null when absent;
        /// WriteDataPointViewCollection copies ScanType, so this has to come first for the profile
        /// spectrum to carry it.
        /// </summary>
        public void EndDataSection() => _spectrum.ScanType = Text(AlroliaFileTags.ACQUISITION_TYPE);

        /// <summary>
        /// The arrays are kept by reference until EndDataGroup writes them, so the caller must not
        /// change them before then.
        /// </summary>
        public bool WriteDataPointCollection(double[] xs, double[] intensities)
        {
            _spectrum.Mz = xs;
            _spectrum.Intensity = intensities;
            return true;
        }

        public bool WriteDataPointViewCollection(double[] xs, double[] intensities)
        {
            // MS level 2 with Negative polarity gives the function "MS2- profile"; any other
            // polarity gives "+".
            var polarity = _spectrum.Polarity == AlroliaPolarityTypes.Negative ? "-" : "+";
            // The fields are copied at this call, so retention time, level, polarity, precursor,
            // collision energy and scan type have to be written before it; later changes to the
            // main spectrum do not reach the profile.
            _profile = new HmdSpectrum
            {
                Function = $"MS{_spectrum.MsLevel}{polarity} profile",
                MsLevel = _spectrum.MsLevel,
                Polarity = _spectrum.Polarity,
                RetentionTime = _spectrum.RetentionTime,
                PrecursorMz = _spectrum.PrecursorMz,
                CollisionEnergy = _spectrum.CollisionEnergy,
                ScanType = _spectrum.ScanType,
                Mz = xs,
                Intensity = intensities,
            };
            return true;
        }

        public bool EndDataGroup()
        {
            // The main spectrum is written before its profile spectrum, and the pair counts as one
            // qual data.
            _context.Hmd.WriteSpectrum(_spectrum);
            if (_profile != null)
            {
                _context.Hmd.WriteSpectrum(_profile);
            }

            _analysis.WrittenCount++;
            return true;
        }
    }

    /// <summary>
    /// A quan (MS) or analog analysis: its chromatogram, named by the compound name and carrying the
    /// transition items the kernel keeps.
    /// </summary>
    internal sealed class QuantAnalysisWriter : AnalysisWriterBase
    {
        private AlroliaQuanAnalysisTypes _quanAnalysisType;

        public QuantAnalysisWriter(ExportContext context) : base(context)
        {
        }

        public bool WriteQuanAnalysisType(QuanAnalysisTypes quanAnalysisType)
        {
            // The two quan type enums are matched by numeric value through byte.
            _quanAnalysisType = (AlroliaQuanAnalysisTypes)(byte)quanAnalysisType;
            return true;
        }

        public bool EndAnalysisDataGroup() => true;

        public void WriteChromatogramPointCollection(double[] times, double[] intensities)
        {
            // Written at once from the items and types held now, so compound name, polarity, Q1,
            // Q3, collision energy, detector type and quan type must all come before the points.
            // Missing numbers stay null, and times and intensities are narrowed to float.
            _context.Hmd.WriteChromatogram(new HmdChromatogram
            {
                Name = Text(AlroliaFileTags.COMPOUND_NAME),
                AnalysisType = DetectorType == AlroliaDetectorTypes.Analog ? AlroliaAnalysisTypes.Analog : AlroliaAnalysisTypes.Quan,
                QuanType = _quanAnalysisType,
                Polarity = Items.TryGetValue(AlroliaFileTags.POLARITY, out var polarity) ? (AlroliaPolarityTypes)(int)(PolarityTypes)polarity : AlroliaPolarityTypes.NA,
                PrecursorMz = Number(AlroliaFileTags.Q1),
                ProductMz = Number(AlroliaFileTags.Q3),
                CollisionEnergy = Number(AlroliaFileTags.COLLISION_ENERGY),
                Times = Array.ConvertAll(times, x => (float)x),
                Intensities = Array.ConvertAll(intensities, x => (float)x),
            });
        }
    }
}
