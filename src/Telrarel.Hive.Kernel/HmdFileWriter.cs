/*
 * Turns plug-in data (measurements, spectra and chromatogram traces) into one .hmd stream through
 * a HiveWriter. Callers must keep the order constructor, then per measurement BeginMeasurement,
 * any mix of WriteSpectrum and WriteChromatogram, EndMeasurement, and finally Complete before
 * Dispose. Between Begin and End, the open descriptor and the function list collect each data
 * block's absolute offset. EndMeasurement turns those offsets into scan indexes and a function
 * index, each relative to its own block, and queues the measurement's index entry. Complete writes
 * the measurement index and a jump table pointing back to the data start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Internal;

namespace Telrarel.Hive.Converter
{
    /// <summary>Sample (measurement) properties, written as the measurement's MeasurementDescriptor.</summary>
    public sealed class HmdMeasurement
    {
        /// <summary>
        /// Uid falls back to a new GUID and Name to SampleName when null.
        /// </summary>
        public string Uid, Name, SampleName, SampleId, Comment, OperatorName, InstrumentModel, SerialNumber, VialNumber, BatchName;
        public DateTime? StartTime;
        public double? LowerMass, UpperMass;
        /// <summary>
        /// Cast through byte into the Hive enum, so the numeric values must match between the two
        /// enums.
        /// </summary>
        public AlroliaInstrumentManufacturers Manufacturer;
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    /// <summary>One MS (or DAD) spectrum; spectra with the same Function label form one function.</summary>
    public sealed class HmdSpectrum
    {
        /// <summary>
        /// A null Function gets a key derived from AnalysisType, MsLevel and Polarity in
        /// WriteSpectrum.
        /// </summary>
        public string Function, ScanType;
        /// <summary>
        /// DAD changes both the derived key and the function kind written for it.
        /// </summary>
        public AlroliaAnalysisTypes AnalysisType = AlroliaAnalysisTypes.Qual;
        /// <summary>
        /// Goes into the derived key and into the scan description's ChargeState field.
        /// </summary>
        public int MsLevel = 1;
        public AlroliaPolarityTypes Polarity;
        public double RetentionTime;
        /// <summary>
        /// False means a profile scan: it is written flat and described as Profile.
        /// </summary>
        public bool IsCentroid;
        /// <summary>
        /// Null arrays are written as empty; the base peak and TIC are described only when both
        /// arrays have equal, non-zero length.
        /// </summary>
        public double[] Mz, Intensity;
        public double? PrecursorMz, CollisionEnergy;
        public int? ParentScanIndex;
    }

    /// <summary>One trace: TIC/BPC (QuanType NA), SIM, SRM (MRM), DAD wavelength or analog channel.</summary>
    public sealed class HmdChromatogram
    {
        /// <summary>
        /// Used as the function key and the title; repeated names still give separate functions.
        /// </summary>
        public string Name, Unit;
        /// <summary>
        /// Anything other than Quan keeps three intensity decimals and is described with the
        /// DateTime data mode.
        /// </summary>
        public AlroliaAnalysisTypes AnalysisType = AlroliaAnalysisTypes.Quan;
        public AlroliaQuanAnalysisTypes QuanType;
        public AlroliaPolarityTypes Polarity;
        public double? PrecursorMz, ProductMz, Wavelength, CollisionEnergy;
        /// <summary>
        /// Null arrays are written as empty traces.
        /// </summary>
        public float[] Times, Intensities;
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The one .hmd writer the plug-ins share. It lays a file out the way the reader (HiveFile's MeasurementCollection),
    /// MeasurementFile, HiveFileSplitter and HiveFileHeader read it: header, per measurement the data blocks, a scan
    /// index per spectrum function and the function index block (offsets, then the function descriptions), then the
    /// measurement index and the global jump table.
    /// </summary>
    public sealed class HmdFileWriter : IDisposable
    {
        /// <summary>
        /// A spectrum function gathers every spectrum with its key and leaves Chromatogram null; a
        /// trace entry holds exactly one item whose Spectrum is null.
        /// </summary>
        private sealed class FunctionEntry
        {
            public string Key;
            /// <summary>
            /// The first spectrum seen for the key; only it feeds the function description.
            /// </summary>
            public HmdSpectrum Spectrum;
            public HmdChromatogram Chromatogram;
            /// <summary>
            /// Offsets are absolute logical positions, made relative only when the index blocks are
            /// written.
            /// </summary>
            public List<(long Offset, HmdSpectrum Spectrum)> Items = new List<(long, HmdSpectrum)>();
        }

        private readonly Stream stream;
        private readonly bool ownsStream;
        private readonly HiveWriter writer;
        private readonly Action<float> progress;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Logical position right after the header; Complete writes it as the jump table address.
        /// </summary>
        private readonly long dataStart;
        /// <summary>
        /// One entry per ended measurement, holding its function index offset and descriptor, in
        /// call order.
        /// </summary>
        private readonly List<ProcessingState> measurements = new List<ProcessingState>();
        /// <summary>
        /// Non-null only between BeginMeasurement and EndMeasurement; RequireMeasurement checks it.
        /// </summary>
        private MeasurementDescriptor current;
        private List<FunctionEntry> functions;
        private bool completed;

        /// <summary>
        /// The buffer size of 1 leaves buffering to HiveWriter; ownsStream is true, so Dispose
        /// closes this file stream.
        /// </summary>
        public HmdFileWriter(string destinationPath, RawDataConversionOptionsAbs options, Action<float> progress = null, CancellationToken cancellationToken = default)
            : this(new FileStream(TempFiles.ToExtendedPath(destinationPath, true), FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1), true, options, progress, cancellationToken, true)
        {
        }

        public HmdFileWriter(Stream destination, RawDataConversionOptionsAbs options, Action<float> progress = null, CancellationToken cancellationToken = default)
            : this(destination, false, options, progress, cancellationToken, true)
        {
        }

        /// <summary>Without the file header, whose signature is a hidden string (tests start here).</summary>
        internal HmdFileWriter(Stream destination, RawDataConversionOptionsAbs options, bool writeHeader)
            : this(destination, false, options, null, default, writeHeader)
        {
        }

        private HmdFileWriter(Stream destination, bool ownsStream, RawDataConversionOptionsAbs options, Action<float> progress, CancellationToken cancellationToken, bool writeHeader)
        {
            this.stream = destination;
            this.ownsStream = ownsStream;
            this.Options = options;
            this.progress = progress;
            this.cancellationToken = cancellationToken;
            this.writer = new HiveWriter(destination);
            // A seekable stream's writer starts from the stream's current position; other streams
            // skip this.
            if (destination.CanSeek) writer.SeekTo(destination.Position);
            if (writeHeader) WriteHeader();
            // As everywhere in this class, the buffer is flushed before the logical position is
            // read.
            writer.FlushBuffer();
            dataStart = writer.GetLogicalPosition();
        }

        public RawDataConversionOptionsAbs Options { get; }

        public AlroliaConversionResultDetail Result { get; } = new AlroliaConversionResultDetail();

        public int MeasurementCount => measurements.Count;

        /// <summary>
        /// A no-op when no progress callback was given.
        /// </summary>
        public void ReportProgress(float fraction) => progress?.Invoke(fraction);

        public void ThrowIfCancellationRequested() => cancellationToken.ThrowIfCancellationRequested();

        private void WriteHeader()
        {
            HiveFileHeader header = new HiveFileHeader();
            header.SetFormatVersion(HiveFileHeader.CurrentVersion);
            header.SetSoftwareVersion(HiveFileHeader.CurrentVersion);
            ConversionSettings settings = new ConversionSettings();
            // With null Options the header carries default conversion settings.
            if (Options != null)
            {
                settings.SetAnalysisType((AnalysisTypes)(byte)Options.DesiredAnalysisType);
                settings.SetFlagA(Options.KeepOnlyMs1Spectra);
                settings.SetFlagB(Options.KeepProfileSpectra);
                settings.SetQuanAnalysisType((Telrarel.Hive.DataAccess.Quan.QuanAnalysisTypes)(byte)Options.DesiredQuanAnalysisType);
                // The extra flag is set only for Waters options.
                if (Options is WatersConversionOptions waters) settings.SetNullableFlagA(waters.KeepLastMsFunctionInMSE);
            }
            header.SetDescription(settings);
            writer.ReserveBytes(1024);
            writer.WriteSymbol(HiveSymbols.StartOfHive);
            header.Write(writer, null);
        }

        public void BeginMeasurement(HmdMeasurement measurement)
        {
            // Measurements cannot nest; the open one must be ended first.
            if (current != null) throw new InvalidOperationException("EndMeasurement must be called before the next BeginMeasurement.");
            ThrowIfCancellationRequested();
            current = new MeasurementDescriptor();
            current.SetUid(measurement.Uid ?? Guid.NewGuid().ToString());
            current.SetName(measurement.Name ?? measurement.SampleName);
            current.SetComment(measurement.Comment);
            current.SetOperatorName(measurement.OperatorName);
            current.SetLowerLimit(measurement.LowerMass);
            current.SetUpperLimit(measurement.UpperMass);
            current.SetInstrumentModel(measurement.InstrumentModel);
            current.SetSerialNumber(measurement.SerialNumber);
            current.SetSampleName(measurement.SampleName);
            current.SetSampleId(measurement.SampleId);
            current.SetVialNumber(measurement.VialNumber);
            current.SetBatchName(measurement.BatchName);
            current.SetStartTime(measurement.StartTime);
            current.SetManufacturer((InstrumentManufacturers)(byte)measurement.Manufacturer);
            // Copied, so later changes to the caller's dictionary do not reach the descriptor.
            current.SetExtraProperties(new Dictionary<string, string>(measurement.Properties));
            functions = new List<FunctionEntry>();
            writer.ReserveBytes(2);
            writer.WriteSymbol(HiveSymbols.BeginOfMeasurementBlock);
        }

        public void WriteSpectrum(HmdSpectrum spectrum)
        {
            RequireMeasurement();
            ThrowIfCancellationRequested();
            // Example: Function null, MsLevel 2, Negative gives "MS2-"; any DAD spectrum without a
            // Function gives "DAD".
            string key = spectrum.Function ?? (spectrum.AnalysisType == AlroliaAnalysisTypes.DAD ? "DAD" : "MS" + spectrum.MsLevel + (spectrum.Polarity == AlroliaPolarityTypes.Negative ? "-" : "+"));
            // Only spectrum functions are searched, so a trace with the same name never absorbs
            // spectra.
            FunctionEntry function = functions.Find(f => f.Chromatogram == null && f.Key == key);
            if (function == null) functions.Add(function = new FunctionEntry { Key = key, Spectrum = spectrum });
            writer.FlushBuffer();
            // The offset is taken before the block is written, so it points at the block's start.
            function.Items.Add((writer.GetLogicalPosition(), spectrum));
            double[] intensity = spectrum.Intensity ?? new double[0];
            // The efficient layout keeps whole-number intensities only; fractions (DAD absorbances) go uncompressed, as float.
            writer.WriteSpectrum(spectrum.Mz ?? new double[0], intensity, !spectrum.IsCentroid, intensity.All(i => i == Math.Round(i)), false, null);
        }

        public void WriteChromatogram(HmdChromatogram chromatogram)
        {
            RequireMeasurement();
            ThrowIfCancellationRequested();
            // Each trace becomes its own function, with no lookup by name.
            FunctionEntry function = new FunctionEntry { Key = chromatogram.Name, Chromatogram = chromatogram };
            functions.Add(function);
            writer.FlushBuffer();
            function.Items.Add((writer.GetLogicalPosition(), null));
            // Traces other than MS quan ones keep three decimals of intensity (AdzPack); MS traces keep counts.
            bool keepDecimals = chromatogram.AnalysisType != AlroliaAnalysisTypes.Quan || (Options != null && Options.UseSpecifiedChromatogramIntensityPrecision);
            writer.WriteChromatogram(chromatogram.Times ?? new float[0], chromatogram.Intensities ?? new float[0], keepDecimals);
        }

        public void EndMeasurement()
        {
            RequireMeasurement();
            // What each function's offset points at: a spectrum function's scan index, a trace's data block.
            List<long> targets = new List<long>();
            foreach (FunctionEntry function in functions)
            {
                // A trace's target is its single data block, so no scan index is written for it.
                if (function.Chromatogram != null) { targets.Add(function.Items[0].Offset); continue; }
                writer.FlushBuffer();
                targets.Add(writer.GetLogicalPosition());
                // Scan indexes are written here, after all data blocks, in function insertion
                // order.
                WriteScanIndex(function);
            }
            writer.ReserveBytes(16);
            writer.WriteSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
            writer.FlushBuffer();
            long sectionOffset = writer.GetLogicalPosition();
            writer.ReserveBytes(8);
            writer.WriteUInt32((uint)functions.Count);
            // Targets precede the section, so these offsets are negative: a target at 1000 with
            // sectionOffset 5000 is stored as -4000.
            writer.WriteInt64Array(targets.ConvertAll(o => o - sectionOffset).ToArray());
            // The function descriptions, as FunctionDescriptorReader reads them; the length field of this
            // compressed block is what HiveFileSplitter reads after the offsets.
            WriteCompressedRecords(x =>
            {
                // Descriptions follow the same order as the offsets, which is how the two are
                // paired.
                foreach (FunctionEntry function in functions) WriteFunctionDescription(x, function);
            });
            writer.ReserveBytes(4);
            writer.WriteSymbol(HiveSymbols.EndOfFunctionIndexBlock);
            writer.WriteSymbol(HiveSymbols.EndOfMeasurementBlock);
            writer.FlushBuffer();
            ProcessingState entry = new ProcessingState();
            // Stored through SetTimestamp; Complete writes this value with WriteInt64 as the
            // measurement's index entry.
            entry.SetTimestamp(sectionOffset - 2);
            entry.SetState(current);
            measurements.Add(entry);
            // Clearing both makes later Write calls throw until the next BeginMeasurement.
            current = null;
            functions = null;
        }

        /// <summary>A spectrum function's scan index: offsets relative to the block and one SpectrumDescription a scan.</summary>
        private void WriteScanIndex(FunctionEntry function)
        {
            writer.ReserveBytes(4);
            writer.WriteSymbol(HiveSymbols.BeginOfSpectrumIndexBlock);
            writer.FlushBuffer();
            long baseOffset = writer.GetLogicalPosition();
            writer.ReserveBytes(8);
            writer.WriteUInt32((uint)function.Items.Count);
            // The flag after the count is always false here.
            writer.WriteBool(false);
            // Each offset is relative to the position after the begin symbol, so earlier spectra
            // give negative values.
            writer.WriteInt64Array(function.Items.ConvertAll(i => i.Offset - baseOffset).ToArray());
            WriteCompressedRecords(x =>
            {
                // Descriptions are written in item order, matching the offsets above.
                foreach ((long _, HmdSpectrum item) in function.Items) Describe(item).WriteSpectrumDescription(x);
            });
            writer.ReserveBytes(2);
            writer.WriteSymbol(HiveSymbols.EndOfSpectrumIndexBlock);
        }

        /// <summary>The scan's description in the fields the reader's Spectrum and AcquisitionCondition take it from.</summary>
        private static SpectrumDescription Describe(HmdSpectrum s)
        {
            SpectrumDescription d = new SpectrumDescription();
            d.SetMinimumMz(s.RetentionTime);
            // Retention time, MS level, collision energy and parent scan index travel in the
            // fields named MinimumMz, ChargeState, MaximumMz and ScanNumber, so these setters must
            // stay paired with the reader.
            d.SetChargeState((ushort)s.MsLevel);
            d.SetPolarity((PolarityTypes)(int)s.Polarity);
            d.SetPrecursorMz(s.PrecursorMz);
            d.SetMaximumMz(s.CollisionEnergy);
            d.SetScanNumber(s.ParentScanIndex);
            d.SetIsProfile(!s.IsCentroid);
            d.SetSpectrumType(s.IsCentroid ? SpectrumTypes.Centroid : SpectrumTypes.Profile);
            if (s.ScanType != null) d.SetAnnotations(new Dictionary<string, string> { ["ScanType"] = s.ScanType });
            double[] intensity = s.Intensity ?? new double[0];
            if (intensity.Length > 0 && s.Mz != null && s.Mz.Length == intensity.Length)
            {
                // The summary TIC and BPC are built from; the builder takes the base peak's intensity
                // from BasePeakMz and its m/z from BasePeakIntensity.
                int top = Array.IndexOf(intensity, intensity.Max());
                d.SetHasBasePeak(true);
                d.SetTotalIonCurrent(intensity.Sum());
                d.SetBasePeakMz(intensity[top]);
                d.SetBasePeakIntensity(s.Mz[top]);
            }
            return d;
        }

        /// <summary>
        /// Spectrum functions are extended descriptions (Qual for MS, else DAD), traces plain ones (Quan for MS,
        /// else Analog), as Measurement sorts them.
        /// </summary>
        private static void WriteFunctionDescription(AnnotationWriter x, FunctionEntry function)
        {
            HmdChromatogram c = function.Chromatogram;
            if (c == null)
            {
                FunctionDescription f = new FunctionDescription();
                // DAD functions get AnalysisKind.Text; every other spectrum function gets
                // MassSpectrometry.
                f.SetFunctionType(function.Spectrum.AnalysisType == AlroliaAnalysisTypes.DAD ? AnalysisKind.Text : AnalysisKind.MassSpectrometry);
                f.GetAttributes()["Function"] = function.Key ?? string.Empty;
                f.WriteFunctionDescription(x);
                return;
            }
            AnalysisSettings a = new AnalysisSettings();
            a.SetTitle(c.Name);
            // Precursor, product and collision energy go through SetUpperLimit, SetScaleFactor and
            // SetStartMz respectively.
            a.SetUpperLimit(c.PrecursorMz);
            a.SetScaleFactor(c.ProductMz);
            a.SetStartMz(c.CollisionEnergy);
            a.SetQuanAnalysisType((QuanAnalysisTypes)(byte)c.QuanType);
            a.SetDataMode(c.AnalysisType == AlroliaAnalysisTypes.Quan ? AnalysisKind.MassSpectrometry : AnalysisKind.DateTime);
            a.SetPolarity((PolarityTypes)(int)c.Polarity);
            // Invariant culture keeps the decimal point a '.' on every machine.
            if (c.Wavelength.HasValue) a.GetExtraParameters()["Wavelength"] = c.Wavelength.Value.ToString(CultureInfo.InvariantCulture);
            if (c.Unit != null) a.GetExtraParameters()["Unit"] = c.Unit;
            // Written last, so a property named "Unit" or "Wavelength" overrides the typed value.
            foreach (KeyValuePair<string, string> property in c.Properties) a.GetExtraParameters()[property.Key] = property.Value;
            a.WriteTo(x);
        }

        /// <summary>Records written by the reader's descriptors, in one compressed block of this writer.</summary>
        private void WriteCompressedRecords(Action<AnnotationWriter> write)
        {
            // Records are serialized into memory first so that their full length is known before
            // space is reserved.
            MemoryStream records = new MemoryStream();
            write(new AnnotationWriter(records));
            writer.BeginDeferredWrites();
            // Reserves the record length plus 16 bytes of room for framing.
            writer.ReserveBytes((int)records.Length + 16);
            writer.WriteRawBytes(records.ToArray());
            writer.EndDeferredWrites();
        }

        /// <summary>Writes the measurement index and the global jump table (as MeasurementFile.WriteIndex does).</summary>
        public void Complete()
        {
            // Repeated calls do nothing once a Complete call has finished.
            if (completed) return;
            // An open measurement is ended here rather than lost.
            if (current != null) EndMeasurement();
            writer.FlushBuffer();
            long indexPosition = writer.GetLogicalPosition();
            writer.ReserveBytes(16);
            writer.WriteSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);
            // The count width depends on size: 70000 measurements take a UInt32, 3 take a UInt16.
            if (ushort.MaxValue < measurements.Count) writer.WriteUInt32((uint)measurements.Count);
            else writer.WriteUInt16((ushort)measurements.Count);
            writer.BeginDeferredWrites();
            foreach (ProcessingState entry in measurements)
            {
                // Each entry reserves 10240 bytes for its offset and descriptor.
                writer.ReserveBytes(10240);
                writer.WriteInt64(entry.GetTimestamp());
                entry.GetState().Write(writer);
            }
            writer.EndDeferredWrites();
            writer.ReserveBytes(4);
            writer.WriteSymbol(HiveSymbols.EndOfMeasurementIndexBlock);
            writer.WriteSymbol(HiveSymbols.LimitOfHive);
            writer.FlushBuffer();
            JumpTableInfo jumpTable = new JumpTableInfo();
            jumpTable.SetJumpTableAddress(dataStart);
            // The measurement index position is stored through SetEntryCount, with EntrySize 0.
            jumpTable.SetEntryCount(indexPosition);
            jumpTable.SetEntrySize(0);
            // The jump table records its own position, which is the end of the data written so
            // far.
            jumpTable.SetJumpTableOffset(writer.GetLogicalPosition());
            writer.ReserveBytes(32);
            jumpTable.Write(writer);
            writer.FlushBuffer();
            progress?.Invoke(1f);
            // Set only after every step succeeded, so a throw leaves Complete callable again.
            completed = true;
        }

        private void RequireMeasurement()
        {
            if (current == null) throw new InvalidOperationException("BeginMeasurement must be called first.");
        }

        public void Dispose()
        {
            // Dispose does not call Complete, so a stream disposed without it has no measurement
            // index or jump table.
            writer.Dispose();
            // A caller-supplied stream stays open for the caller to close.
            if (ownsStream) stream.Dispose();
        }
    }
}
