using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// The head of an ABF file: StartOfAbfAsVDP, then BeginOfAbfDescriptor, the version (major and
    /// minor as MiniUInt, revision as UInt16), the optional format option block and
    /// EndOfAbfDescriptor; the global jump table follows.
    /// </summary>
    public class AbfDescriptor
    {
        public ushort MajorVersion { get; internal set; } = AbfVersion.MajorVersion;
        public ushort MinorVersion { get; internal set; } = AbfVersion.MinorVersion;
        public ushort Revision { get; internal set; } = AbfVersion.Revision;
        public AbfFormatOption FormatOption { get; set; }

        internal void Write(VersatileDataFileWriter fileWriter)
        {
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfAbfDescriptor);
            fileWriter.VDP.PackData(new MiniUInt(MajorVersion));
            fileWriter.VDP.PackData(new MiniUInt(MinorVersion));
            fileWriter.VDP.PackData(Revision);
            fileWriter.WriteBufferAndClear();
            if (FormatOption != null) new AbfFormatOptionWriter(FormatOption).WriteFormatOptions(fileWriter);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfAbfDescriptor);
            fileWriter.WriteBufferAndClear();
        }

        internal static AbfDescriptor Read(VersatileDataFileReader fileReader, VersatileDataPack pack)
        {
            var d = new AbfDescriptor();
            object value;
            AbfAsVdp.Expect(pack, VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP);
            AbfAsVdp.Expect(pack, VersatileDataPack.SpecialSymbols.BeginOfAbfDescriptor);
            if (pack.UnpackData(out value) != typeof(MiniUInt)) throw new VersatileDataPackDataException("ABF major version expected.");
            d.MajorVersion = (ushort)(uint)(MiniUInt)value;
            if (pack.UnpackData(out value) != typeof(MiniUInt)) throw new VersatileDataPackDataException("ABF minor version expected.");
            d.MinorVersion = (ushort)(uint)(MiniUInt)value;
            if (pack.UnpackData(out value) != typeof(ushort)) throw new VersatileDataPackDataException("ABF revision expected.");
            d.Revision = (ushort)value;
            while (pack.UnpackData(out value) == typeof(VersatileDataPack.SpecialSymbols)
                && (VersatileDataPack.SpecialSymbols)value != VersatileDataPack.SpecialSymbols.EndOfAbfDescriptor)
            {
                var option = new AbfFormatOptionReader(fileReader, pack);
                option.ReadOptions((VersatileDataPack.SpecialSymbols)value);
                d.FormatOption = option;
            }
            if (!(value is VersatileDataPack.SpecialSymbols)) throw new VersatileDataPackDataException("EndOfAbfDescriptor expected.");
            return d;
        }
    }

    /// <summary>
    /// The positions that lead to the parts of an ABF file. Each is an Int64 of fixed length, so it
    /// can be updated in place: the measurement index block, the annotation segment (0 or less
    /// when there is none), and the start and length of the data of the measurements.
    /// </summary>
    public class AbfGlobalJumpTable
    {
        private const int entryLength = 9; // label and Int64
        internal long PositionOfTableValues { get; set; }
        public long PositionOfMeasurementIndexBlock { get; private set; }
        public long PositionOfExtraDataSegmentForAnnotation { get; private set; } = -1;
        public long AbsPositionStartSubstantialDataDivision { get; internal set; }
        public long LengthOfSubstantialDataDivision { get; private set; }

        internal AbfGlobalJumpTable Clone() => (AbfGlobalJumpTable)MemberwiseClone();

        internal void Write(VersatileDataFileWriter fileWriter)
        {
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.GlobalJumpTable);
            fileWriter.WriteBufferAndClear();
            PositionOfTableValues = fileWriter.Position;
            foreach (var v in values) fileWriter.VDP.PackData(v);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfSubstantialDataDivision);
            fileWriter.WriteBufferAndClear();
            AbsPositionStartSubstantialDataDivision = fileWriter.Position;
            update(2, AbsPositionStartSubstantialDataDivision, fileWriter);
        }

        private long[] values => new[] { PositionOfMeasurementIndexBlock, PositionOfExtraDataSegmentForAnnotation, AbsPositionStartSubstantialDataDivision, LengthOfSubstantialDataDivision };

        internal void Read(VersatileDataPack pack, long positionOfTableValues)
        {
            AbfAsVdp.Expect(pack, VersatileDataPack.SpecialSymbols.GlobalJumpTable);
            PositionOfTableValues = positionOfTableValues;
            var v = new long[4];
            for (int i = 0; i < 4; i++)
            {
                object value;
                if (pack.UnpackData(out value) != typeof(long)) throw new VersatileDataPackDataException("Global jump table is invalid.");
                v[i] = (long)value;
            }
            PositionOfMeasurementIndexBlock = v[0];
            PositionOfExtraDataSegmentForAnnotation = v[1];
            AbsPositionStartSubstantialDataDivision = v[2];
            LengthOfSubstantialDataDivision = v[3];
        }

        /// <summary>Records where the measurement index begins; the data of the measurements ends there.</summary>
        public void UpdateJumpTableForMeasurementIndex(long position, VersatileDataFileWriter fileWriter)
        {
            PositionOfMeasurementIndexBlock = position;
            LengthOfSubstantialDataDivision = position - AbsPositionStartSubstantialDataDivision;
            update(0, position, fileWriter);
            update(3, LengthOfSubstantialDataDivision, fileWriter);
        }

        public void UpdateJumpTableForExtraDataSegment(long position, VersatileDataFileWriter fileWriter)
        {
            PositionOfExtraDataSegmentForAnnotation = position;
            update(1, position, fileWriter);
        }

        private void update(int index, long value, VersatileDataFileWriter fileWriter)
        {
            _ = fileWriter.VDP; // assigns the buffer of a writer that has not packed anything yet
            fileWriter.WriteBufferAndClear();
            long saved = fileWriter.Position;
            fileWriter.Position = PositionOfTableValues + index * entryLength;
            fileWriter.VDP.PackData(value);
            fileWriter.WriteBufferAndClear();
            fileWriter.Position = saved;
        }
    }

    /// <summary>The functions of a measurement, in the order of its function index.</summary>
    public class AbfFunctionsCollection : List<AbfFunction>
    {
        public VdpFunctionDescriptor GetDescription(int index) => this[index].Description;
    }

    /// <summary>
    /// A measurement of an opened file: its descriptor, its position in the measurement index
    /// and its functions.
    /// </summary>
    public class AbfMeasurement : VdpMeasurement
    {
        internal AbfMeasurement(VdxPositionValuePair indexEntry, AbfFunctionsCollection functions)
        {
            IndexEntry = indexEntry;
            _measurementDescriptor = (VdpMeasurementDescriptor)indexEntry.Value;
            _functions = functions;
        }

        internal VdxPositionValuePair IndexEntry { get; }
        public VdpMeasurementDescriptor Description => _measurementDescriptor;
        public string TrayName => _measurementDescriptor.TrayName;

        /// <summary>The indices of the functions that hold spectra.</summary>
        public IList<int> GetQualAnalysesLoaded() => Enumerable.Range(0, _functions.Count).Where(i => _functions[i].IsScannedSpectraFunction).ToList();

        /// <summary>The indices of the functions that hold a chromatogram.</summary>
        public IList<int> GetQuantAnalysesLoaded() => Enumerable.Range(0, _functions.Count).Where(i => _functions[i].IsChromatogramFunction).ToList();
    }

    public class AbfMeasurementsCollection : List<AbfMeasurement> { }

    /// <summary>
    /// Copies a measurement of an opened file, with all its functions, into another file.
    /// </summary>
    public class VdpMeasurementCopyWriter : VdpMeasurementWriter
    {
        private readonly AbfMeasurement source;

        public VdpMeasurementCopyWriter(AbfMeasurement source, AbfAsVdpWriter parentAbfWriter)
        {
            this.source = source;
            _measurementDescriptor = new VdpMeasurementDescriptorWriter(source.Description);
            functionIndices = new VdxFunctionIndicesSectionWriter();
            this.parentAbfWriter = parentAbfWriter;
        }

        public VdxPositionValuePair WriteMeasurement(VersatileDataFileWriter fileWriter)
        {
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfMeasurementBlock);
            ((VdpMeasurementDescriptorWriter)_measurementDescriptor).WriteDescription(fileWriter);
            foreach (var function in source.Functions)
            {
                if (function.IsScannedSpectraFunction)
                    new VdpFunctionForSpectraWholeWriter(function.Description, function.GetWholeScansEnumerator(), this).WriteFunctionForSpectra(fileWriter);
                else
                    new VdpFunctionForChromatogramWriter(function.GetFunctionReaderForChromatogram(), this).WriteFunctionForChromatogram(fileWriter);
            }
            fileWriter.WriteBufferAndClear();
            long pos = fileWriter.Position;
            ((VdxFunctionIndicesSectionWriter)functionIndices).WriteIndices(fileWriter);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementBlock);
            fileWriter.WriteBufferAndClear();
            return new VdxPositionValuePair(pos, _measurementDescriptor);
        }
    }

    /// <summary>
    /// Writes an ABF file: WriteAbfStart, the measurements (each appended with
    /// AppendWriteMeasurement), then WriteAbfComplete, which writes the measurement index.
    /// </summary>
    public class AbfAsVdpWriter : AbfAsVdp
    {
        public AbfAsVdpWriter()
        {
            AbfDescriptor = new AbfDescriptor();
            GlobalJumpTable = new AbfGlobalJumpTable();
            MeasurementIndex = new VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex);
            Measurements = new AbfMeasurementsCollection();
        }

        /// <summary>
        /// A writer over a file that is already open: it shares the jump table, so updates made
        /// through it are seen by the source, and copies the entries of the measurement index.
        /// </summary>
        public AbfAsVdpWriter(AbfAsVdp source)
        {
            AbfDescriptor = source.AbfDescriptor;
            GlobalJumpTable = source.GlobalJumpTable;
            var index = new VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex);
            index.GetIndexList().AddRange(source.MeasurementIndex.GetIndexList().Select(p => new VdxPositionValuePair(p.Position, p.Value)));
            MeasurementIndex = index;
            Measurements = source.Measurements;
        }

        public void WriteAbfStart(VersatileDataFileWriter fileWriter)
        {
            AbfDescriptor.Write(fileWriter);
            GlobalJumpTable.Write(fileWriter);
        }

        /// <summary>
        /// Completes a measurement whose functions have been written and adds it to the index.
        /// </summary>
        public void AppendWriteMeasurement(VdpMeasurementWriter measurementWriter, VersatileDataFileWriter fileWriter)
        {
            VdxPositionValuePair pair;
            if (measurementWriter is VdpMeasurementSeparateWriter separate) pair = separate.WriteMeasurementComplete(fileWriter);
            else if (measurementWriter is VdpMeasurementWholeWriter whole) pair = whole.WriteMeasurement(fileWriter);
            else if (measurementWriter is VdpMeasurementCopyWriter copy) pair = copy.WriteMeasurement(fileWriter);
            else throw new ArgumentException("Unknown measurement writer.", nameof(measurementWriter));
            MeasurementIndex.GetIndexList().Add(pair);
        }

        /// <summary>
        /// Writes the measurement index and the closing symbol, and records the index in the jump table.
        /// </summary>
        public void WriteAbfComplete(VersatileDataFileWriter fileWriter)
        {
            fileWriter.WriteBufferAndClear();
            long indexPosition = fileWriter.Position;
            ((VersatileDataIndexWriter)MeasurementIndex).WriteIndex(fileWriter, indexPosition);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP);
            fileWriter.WriteBufferAndClear();
            fileWriter.SetLength(fileWriter.Position);
            GlobalJumpTable.UpdateJumpTableForMeasurementIndex(indexPosition, fileWriter);
            GlobalJumpTable.UpdateJumpTableForExtraDataSegment(-1, fileWriter);
        }
    }

    /// <summary>
    /// Opens an ABF file for reading: the head, the measurement index and the function indices of
    /// every measurement are read at once.
    /// </summary>
    public class AbfAsVdpReader : AbfAsVdp, IDisposable
    {
        private readonly string path;

        public AbfAsVdpReader(string path) : this(path, false) { }

        /// <summary>
        /// With readAnnotationAtOpen set, an annotation that is present is read at once.
        /// </summary>
        public AbfAsVdpReader(string path, bool readAnnotationAtOpen)
        {
            this.path = path;
            ReOpenFileReaderAcquiredFileResource();
            if (readAnnotationAtOpen) ReadAnnotationAsAbfAnnotationReader();
        }

        public static bool IsValidAbfFile(string path, out string message)
        {
            try
            {
                using (var reader = new AbfAsVdpReader(path)) { }
                message = null;
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public void ReleaseFileReaderAcquriedFileResource()
        {
            fileReader?.Dispose();
            fileReader = null;
        }

        /// <summary>
        /// Opens the file again and reads its head and indices anew.
        /// </summary>
        public void ReOpenFileReaderAcquiredFileResource()
        {
            ReleaseFileReaderAcquriedFileResource();
            fileReader = new VersatileDataFileReader(path);
            try { load(); }
            catch { ReleaseFileReaderAcquriedFileResource(); throw; }
        }

        private void load()
        {
            var head = new byte[(int)Math.Min(fileReader.Length, 256)];
            fileReader.Position = 0;
            fileReader.Read(head, 0, head.Length);
            var headPack = new VersatileDataPack(head);
            AbfDescriptor = AbfDescriptor.Read(fileReader, headPack);
            var table = new AbfGlobalJumpTable();
            table.Read(headPack, headPack.PositionInVdpBuffer + 2);
            GlobalJumpTable = table;

            var index = new VersatileDataIndexReader(VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex, fileReader,
                new VersatileDataPack(fileReader, table.PositionOfMeasurementIndexBlock));
            index.ReadIndex(table.PositionOfMeasurementIndexBlock + 2); // the origin: after the begin symbol of the block
            MeasurementIndex = index;
            Measurements = new AbfMeasurementsCollection();
            foreach (var entry in index.GetIndexList())
            {
                ((VdxPositionValuePairForMeasurement)entry).IsNotValidPositionAsAbsolute = true;
                Measurements.Add(new AbfMeasurement(entry, readFunctions(entry.Position)));
            }
        }

        private AbfFunctionsCollection readFunctions(long positionOfIndicesSection)
        {
            // The origin of the section is the position after its begin symbol.
            long origin = positionOfIndicesSection + 2;
            var section = new VdxFunctionIndicesSectionReader(fileReader, new VersatileDataPack(fileReader, positionOfIndicesSection), origin);
            section.ReadFunctionIndices();
            var functions = new AbfFunctionsCollection();
            foreach (var entry in section.FunctionIndex.GetIndexList())
            {
                var descriptor = (VdpFunctionDescriptor)entry.Value;
                var pack = new VersatileDataPack(fileReader, entry.Position);
                if (descriptor.IsScannedSpectraFunction)
                {
                    var scanSection = new VdxFunctionIndicesSectionReader(fileReader, pack, origin);
                    scanSection.ReadScanFunctionIndex(descriptor.FunctionNumber);
                    functions.Add(new AbfFunction(fileReader, pack, descriptor, scanSection.ScanIndex, scanSection.SpectrumIndex));
                }
                else
                {
                    var functionReader = new VdpFunctionReader(fileReader, pack);
                    functionReader.ReadFunction(false);
                    functions.Add(new AbfFunction(fileReader, pack, descriptor, functionReader));
                }
            }
            return functions;
        }

        public AbfAnnotationReader ReadAnnotationAsAbfAnnotationReader()
        {
            if (!DoesValidAnnotationExist()) return null;
            var reader = new AbfAnnotationReader(GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation, fileReader);
            return reader.TryToReadAnnotationHeader() ? reader : null;
        }

        /// <summary>
        /// Appends a measurement of another opened file to this file. The measurement index is
        /// written anew after it; the annotation of this file is kept only when asked for.
        /// </summary>
        public void AppendMeasurement(AbfMeasurement measurement, bool preserveAnnotation)
        {
            var annotation = preserveAnnotation ? ReadAnnotationAsAbfAnnotationReader() : null;
            annotation?.GetAnnotationObject();
            var writer = new AbfAsVdpWriter(this);
            ReleaseFileReaderAcquriedFileResource();
            using (var fileWriter = new VersatileDataFileWriter(path, FileMode.Open))
            {
                fileWriter.Position = GlobalJumpTable.PositionOfMeasurementIndexBlock;
                writer.AppendWriteMeasurement(new VdpMeasurementCopyWriter(measurement, writer), fileWriter);
                writer.WriteAbfComplete(fileWriter);
                if (annotation != null)
                    writer.WriteAnnotation(annotation.Header, annotation.TypeString, annotation.IsBinarySerialized, annotation.Image, fileWriter);
            }
            ReOpenFileReaderAcquiredFileResource();
        }

        /// <summary>
        /// Writes one measurement of this file into a new file (an existing one is replaced only
        /// with overwriteExisting), with the annotation if asked for.
        /// </summary>
        public void ExtractMeasurementAbf(string outputPath, int measurementIndex, bool doCopyAnnotation, bool overwriteExisting)
        {
            var measurement = Measurements[measurementIndex];
            var annotation = doCopyAnnotation ? ReadAnnotationAsAbfAnnotationReader() : null;
            annotation?.GetAnnotationObject();
            using (var fileWriter = new VersatileDataFileWriter(outputPath, overwriteExisting ? FileMode.Create : FileMode.CreateNew))
            {
                var writer = new AbfAsVdpWriter();
                writer.WriteAbfStart(fileWriter);
                writer.AppendWriteMeasurement(new VdpMeasurementCopyWriter(measurement, writer), fileWriter);
                writer.WriteAbfComplete(fileWriter);
                if (annotation != null)
                    writer.WriteAnnotation(annotation.Header, annotation.TypeString, annotation.IsBinarySerialized, annotation.Image, fileWriter);
            }
        }

        public void Dispose() => ReleaseFileReaderAcquriedFileResource();
    }

    public abstract partial class AbfAsVdp
    {
        internal static void Expect(VersatileDataPack pack, VersatileDataPack.SpecialSymbols symbol)
        {
            object value;
            if (pack.UnpackData(out value) != typeof(VersatileDataPack.SpecialSymbols) || (VersatileDataPack.SpecialSymbols)value != symbol)
                throw new VersatileDataPackDataException(symbol + " expected: the file is not an ABF file.");
        }
    }
}
