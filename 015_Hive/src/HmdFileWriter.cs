using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Internal;

namespace Telrarel.Hive.Converter
{
    /// <summary>Sample (measurement) properties, written as the measurement's MeasurementDescriptor.</summary>
    public sealed class HmdMeasurement
    {
        public string Uid, Name, SampleName, SampleId, Comment, OperatorName, InstrumentModel, SerialNumber, VialNumber, BatchName;
        public DateTime? StartTime;
        public double? LowerMass, UpperMass;
        public AlroliaInstrumentManufacturers Manufacturer;
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    /// <summary>One MS (or DAD) spectrum; spectra with the same Function label form one function.</summary>
    public sealed class HmdSpectrum
    {
        public string Function, ScanType;
        public AlroliaAnalysisTypes AnalysisType = AlroliaAnalysisTypes.Qual;
        public int MsLevel = 1;
        public AlroliaPolarityTypes Polarity;
        public double RetentionTime;
        public bool IsCentroid;
        public double[] Mz, Intensity;
        public double? PrecursorMz, CollisionEnergy;
        public int? ParentScanIndex;
    }

    /// <summary>One trace: TIC/BPC (QuanType NA), SIM, SRM (MRM), DAD wavelength or analog channel.</summary>
    public sealed class HmdChromatogram
    {
        public string Name, Unit;
        public AlroliaAnalysisTypes AnalysisType = AlroliaAnalysisTypes.Quan;
        public AlroliaQuanAnalysisTypes QuanType;
        public AlroliaPolarityTypes Polarity;
        public double? PrecursorMz, ProductMz, Wavelength, CollisionEnergy;
        public float[] Times, Intensities;
    }

    /// <summary>
    /// The one .hmd writer the plug-ins share. It lays a file out the way MeasurementFile, HiveFileSplitter and
    /// HiveFileHeader read it: header, per measurement the data blocks, function descriptions with their
    /// spectrum index and a function index block, then the measurement index and the global jump table.
    /// </summary>
    public sealed class HmdFileWriter : IDisposable
    {
        private sealed class FunctionEntry
        {
            public string Key;
            public HmdSpectrum Spectrum;
            public HmdChromatogram Chromatogram;
            public List<(long Offset, HmdSpectrum Spectrum)> Items = new List<(long, HmdSpectrum)>();
        }

        private readonly Stream stream;
        private readonly bool ownsStream;
        private readonly HiveWriter writer;
        private readonly Action<float> progress;
        private readonly CancellationToken cancellationToken;
        private readonly long dataStart;
        private readonly List<ProcessingState> measurements = new List<ProcessingState>();
        private MeasurementDescriptor current;
        private List<FunctionEntry> functions;
        private bool completed;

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
            if (destination.CanSeek) writer.SeekTo(destination.Position);
            if (writeHeader) WriteHeader();
            writer.FlushBuffer();
            dataStart = writer.GetLogicalPosition();
        }

        public RawDataConversionOptionsAbs Options { get; }

        public AlroliaConversionResultDetail Result { get; } = new AlroliaConversionResultDetail();

        public int MeasurementCount => measurements.Count;

        public void ReportProgress(float fraction) => progress?.Invoke(fraction);

        public void ThrowIfCancellationRequested() => cancellationToken.ThrowIfCancellationRequested();

        private void WriteHeader()
        {
            HiveFileHeader header = new HiveFileHeader();
            header.SetFormatVersion(HiveFileHeader.CurrentVersion);
            header.SetSoftwareVersion(HiveFileHeader.CurrentVersion);
            ConversionSettings settings = new ConversionSettings();
            if (Options != null)
            {
                settings.SetAnalysisType((AnalysisTypes)(byte)Options.DesiredAnalysisType);
                settings.SetFlagA(Options.KeepOnlyMs1Spectra);
                settings.SetFlagB(Options.KeepProfileSpectra);
                settings.SetQuanAnalysisType((Telrarel.Hive.DataAccess.Quan.QuanAnalysisTypes)(byte)Options.DesiredQuanAnalysisType);
                if (Options is WatersConversionOptions waters) settings.SetNullableFlagA(waters.KeepLastMsFunctionInMSE);
            }
            header.SetDescription(settings);
            writer.ReserveBytes(1024);
            writer.WriteSymbol(HiveSymbols.StartOfHive);
            header.Write(writer, null);
        }

        public void BeginMeasurement(HmdMeasurement measurement)
        {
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
            current.SetExtraProperties(new Dictionary<string, string>(measurement.Properties));
            functions = new List<FunctionEntry>();
            writer.ReserveBytes(2);
            writer.WriteSymbol(HiveSymbols.BeginOfMeasurementBlock);
        }

        public void WriteSpectrum(HmdSpectrum spectrum)
        {
            RequireMeasurement();
            ThrowIfCancellationRequested();
            string key = spectrum.Function ?? (spectrum.AnalysisType == AlroliaAnalysisTypes.DAD ? "DAD" : "MS" + spectrum.MsLevel + (spectrum.Polarity == AlroliaPolarityTypes.Negative ? "-" : "+"));
            FunctionEntry function = functions.Find(f => f.Chromatogram == null && f.Key == key);
            if (function == null) functions.Add(function = new FunctionEntry { Key = key, Spectrum = spectrum });
            writer.FlushBuffer();
            function.Items.Add((writer.GetLogicalPosition(), spectrum));
            writer.WriteSpectrum(spectrum.Mz ?? new double[0], spectrum.Intensity ?? new double[0], !spectrum.IsCentroid, true, false, null);
        }

        public void WriteChromatogram(HmdChromatogram chromatogram)
        {
            RequireMeasurement();
            ThrowIfCancellationRequested();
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
            List<long> offsets = new List<long>();
            foreach (FunctionEntry function in functions)
            {
                writer.FlushBuffer();
                offsets.Add(writer.GetLogicalPosition());
                WriteFunction(function);
            }
            writer.ReserveBytes(16);
            writer.WriteSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
            writer.FlushBuffer();
            long sectionOffset = writer.GetLogicalPosition();
            writer.ReserveBytes(8);
            writer.WriteUInt32((uint)functions.Count);
            writer.WriteInt64Array(offsets.ConvertAll(o => o - sectionOffset).ToArray());
            // The compressed part names the measurement and its functions; its length field is what
            // HiveFileSplitter reads after the offsets.
            writer.BeginDeferredWrites();
            writer.ReserveBytes(1024);
            writer.WriteEncodedString(current.GetUid(), System.Text.Encoding.UTF8);
            foreach (FunctionEntry function in functions)
            {
                writer.ReserveBytes(1024);
                writer.WriteEncodedString(function.Key ?? string.Empty, System.Text.Encoding.UTF8);
            }
            writer.EndDeferredWrites();
            writer.ReserveBytes(4);
            writer.WriteSymbol(HiveSymbols.EndOfFunctionIndexBlock);
            writer.WriteSymbol(HiveSymbols.EndOfMeasurementBlock);
            writer.FlushBuffer();
            ProcessingState entry = new ProcessingState();
            entry.SetTimestamp(sectionOffset - 2);
            entry.SetState(current);
            measurements.Add(entry);
            current = null;
            functions = null;
        }

        private void WriteFunction(FunctionEntry function)
        {
            HmdSpectrum s = function.Spectrum;
            HmdChromatogram c = function.Chromatogram;
            writer.ReserveBytes(4096);
            writer.WriteSymbol(HiveSymbols.BeginOfFunctionDescription);
            writer.WriteEncodedString(function.Key ?? string.Empty, System.Text.Encoding.UTF8);
            StringCodec.WriteField(writer, 1u, new BoundedValue((uint)(s != null ? s.AnalysisType : c.AnalysisType)));
            StringCodec.WriteField(writer, 2u, s?.MsLevel);
            StringCodec.WriteField(writer, 3u, new BoundedValue((uint)(s != null ? s.Polarity : c.Polarity)));
            StringCodec.WriteField(writer, 4u, new BoundedValue((uint)(c?.QuanType ?? AlroliaQuanAnalysisTypes.NA)));
            StringCodec.WriteField(writer, 5u, c?.PrecursorMz);
            StringCodec.WriteField(writer, 6u, c?.ProductMz);
            StringCodec.WriteField(writer, 7u, c?.Wavelength);
            StringCodec.WriteField(writer, 8u, c?.Unit);
            StringCodec.WriteField(writer, 9u, s != null && s.IsCentroid);
            StringCodec.WriteField(writer, 10u, c?.CollisionEnergy);
            StringCodec.WriteField(writer, 11u, s?.ScanType);
            writer.WriteSymbol(HiveSymbols.EndOfFunctionDescription);
            writer.WriteSymbol(HiveSymbols.BeginOfSpectrumIndexBlock);
            writer.WriteUInt32((uint)function.Items.Count);
            foreach ((long offset, HmdSpectrum item) in function.Items)
            {
                writer.ReserveBytes(256);
                writer.WriteInt64(offset);
                if (item == null) continue;
                writer.WriteSymbol(HiveSymbols.BeginOfSpectrumDescription);
                StringCodec.WriteField(writer, 1u, (double?)item.RetentionTime);
                StringCodec.WriteField(writer, 2u, (int?)item.MsLevel);
                StringCodec.WriteField(writer, 3u, item.PrecursorMz);
                StringCodec.WriteField(writer, 4u, item.CollisionEnergy);
                StringCodec.WriteField(writer, 5u, item.ParentScanIndex);
                writer.WriteSymbol(HiveSymbols.EndOfSpectrumDescription);
            }
            writer.ReserveBytes(2);
            writer.WriteSymbol(HiveSymbols.EndOfSpectrumIndexBlock);
        }

        /// <summary>Writes the measurement index and the global jump table (as MeasurementFile.WriteIndex does).</summary>
        public void Complete()
        {
            if (completed) return;
            if (current != null) EndMeasurement();
            writer.FlushBuffer();
            long indexPosition = writer.GetLogicalPosition();
            writer.ReserveBytes(16);
            writer.WriteSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);
            if (ushort.MaxValue < measurements.Count) writer.WriteUInt32((uint)measurements.Count);
            else writer.WriteUInt16((ushort)measurements.Count);
            writer.BeginDeferredWrites();
            foreach (ProcessingState entry in measurements)
            {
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
            jumpTable.SetEntryCount(indexPosition);
            jumpTable.SetEntrySize(0);
            jumpTable.SetJumpTableOffset(writer.GetLogicalPosition());
            writer.ReserveBytes(32);
            jumpTable.Write(writer);
            writer.FlushBuffer();
            progress?.Invoke(1f);
            completed = true;
        }

        private void RequireMeasurement()
        {
            if (current == null) throw new InvalidOperationException("BeginMeasurement must be called first.");
        }

        public void Dispose()
        {
            writer.Dispose();
            if (ownsStream) stream.Dispose();
        }
    }
}
