/*
 * Reads an .hmd byte array back far enough to list each measurement's functions and where their
 * data lie, so tests can seek to a spectrum or trace block and decode it. Read follows the jump
 * table to the index blocks. For each measurement it seeks to the function index and reads the
 * offset array and the compressed function descriptions. Then it visits each function's offset: a
 * scan-indexed function yields its spectrum offsets and retention times, and a trace yields its
 * one data position. The reader is returned as well, left wherever the last read stopped, so
 * callers seek it before reading data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;

/// <summary>
/// Reads a header-less .hmd written by HmdFileWriter back through its index: per measurement the function index
/// (offsets, then the compressed function descriptions), a spectrum function's scan index, a trace's data block.
/// </summary>
internal static class HmdReadBack
{
    /// <summary>
    /// One function as read back: Items holds absolute stream positions, one per spectrum for a
    /// scan-indexed function and the single data block position for a trace.
    /// </summary>
    internal sealed class Function
    {
        public string Name;
        public List<long> Items = new List<long>();
        public List<double> Times = new List<double>();   // spectra only: the retention time of each item
    }

    internal static (List<MeasurementDescriptor> Measurements, List<List<Function>> Functions, HiveStreamReader Reader) Read(byte[] data)
    {
        var reader = new HiveStreamReader(new MemoryStream(data));
        reader.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var jump = new JumpTableInfo();
        jump.Read(reader);
        // GetEntryCount of the jump table is used as the absolute position where the index blocks
        // start.
        reader.Seek(jump.GetEntryCount(), 0);
        var index = new IndexBlockList();
        index.ReadIndexBlocks(reader);
        var measurements = new List<MeasurementDescriptor>();
        var functions = new List<List<Function>>();
        for (int m = 0; m < index.BlockCount(); m++)
        {
            measurements.Add(index[m].GetState());
            // GetTimestamp of an index block is used as the absolute position of that
            // measurement's function index.
            reader.Seek(index[m].GetTimestamp(), 0);
            reader.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
            // The function offsets are relative to the position just after the begin symbol, so
            // that position is kept as their base.
            long section = reader.GetAbsolutePosition();
            uint count = reader.ReadVarUInt32();
            long[] offsets = reader.ReadInt64Array();
            var list = new List<Function>();
            functions.Add(list);
            // With no functions there is no description buffer to decompress, so the measurement
            // ends with an empty list.
            if (count == 0) continue;
            var scanIndexed = new List<bool>();
            // The descriptions are read in function order from the decompressed buffer, which is
            // popped before the seeks below move through the raw stream.
            reader.PushDecompressedBuffer();
            for (int f = 0; f < count; f++)
            {
                // A spectrum function's name is its "Function" attribute (tag 55), a trace's its title (tag 2).
                reader.ExpectSymbol(HiveSymbols.BeginOfFunctionDescription);
                // True marks a spectrum function with a scan index; false marks a trace whose
                // offset points straight at its data block.
                bool extended = reader.ReadBool();
                var function = new Function();
                foreach (var (tag, value) in Fields(reader))
                {
                    if (extended && tag == 55) function.Name = StringCodec.ParseSymbolPairs((string)value)["Function"];
                    else if (!extended && tag == 2) function.Name = (string)value;
                }
                reader.ExpectSymbol(HiveSymbols.EndOfFunctionDescription);
                scanIndexed.Add(extended);
                list.Add(function);
            }
            reader.PopBuffer();
            for (int f = 0; f < count; f++)
            {
                reader.Seek(section + offsets[f], 0);
                // A trace's offset is its data, so only its absolute position is recorded and
                // nothing more is read there.
                if (!scanIndexed[f]) { list[f].Items.Add(section + offsets[f]); continue; }
                reader.ExpectSymbol(HiveSymbols.BeginOfSpectrumIndexBlock);
                // Scan offsets count from the position just after the spectrum-index begin symbol.
                long baseOffset = reader.GetAbsolutePosition();
                uint items = reader.ReadUInt32();
                reader.ReadBool();
                // Take caps the offsets at the stored item count, and each one is made absolute by
                // adding baseOffset.
                list[f].Items.AddRange(reader.ReadInt64Array().Take((int)items).Select(o => o + baseOffset));
                reader.PushDecompressedBuffer();
                for (int i = 0; i < items; i++)
                {
                    reader.ExpectSymbol(HiveSymbols.BeginOfSpectrumDescription);
                    // The value of field tag 4 is taken as the spectrum's retention time; if no
                    // tag 4 field is present, FirstOrDefault yields 0.
                    list[f].Times.Add(Fields(reader).Where(p => p.Tag == 4).Select(p => (double)p.Value).FirstOrDefault());
                    // When the flag is true, three doubles follow and are skipped, so that the end
                    // symbol lines up.
                    if (reader.ReadBool()) { reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); }
                    reader.ExpectSymbol(HiveSymbols.EndOfSpectrumDescription);
                }
                reader.PopBuffer();
            }
        }
        return (measurements, functions, reader);
    }

    /// <summary>
    /// Collects tag and value pairs while the next item is a positive fixint tag, returning them in
    /// stream order; the loop stops at the first non-tag item, such as the end symbol the caller
    /// expects next.
    /// </summary>
    private static List<(uint Tag, object Value)> Fields(HiveStreamReader reader)
    {
        var fields = new List<(uint, object)>();
        while (reader.IsPositiveFixInt())
        {
            uint tag = reader.ReadSmallUInt();
            reader.ReadTypedValue(out object value);
            fields.Add((tag, value));
        }
        return fields;
    }
}
