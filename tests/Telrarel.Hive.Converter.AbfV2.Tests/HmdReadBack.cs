using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;

/// <summary>Reads a header-less .hmd written by HmdFileWriter back through its index (as the kernel tests do).</summary>
internal static class HmdReadBack
{
    internal sealed class Function
    {
        public string Name;
        public List<long> Items = new List<long>();
    }

    internal static (List<MeasurementDescriptor> Measurements, List<List<Function>> Functions, HiveStreamReader Reader) Read(byte[] data)
    {
        var reader = new HiveStreamReader(new MemoryStream(data));
        reader.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var jump = new JumpTableInfo();
        jump.Read(reader);
        reader.Seek(jump.GetEntryCount(), 0);
        var index = new IndexBlockList();
        index.ReadIndexBlocks(reader);
        var measurements = new List<MeasurementDescriptor>();
        var functions = new List<List<Function>>();
        for (int m = 0; m < index.BlockCount(); m++)
        {
            measurements.Add(index[m].GetState());
            reader.Seek(index[m].GetTimestamp(), 0);
            reader.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
            long section = reader.GetAbsolutePosition();
            reader.ReadVarUInt32();
            var list = new List<Function>();
            foreach (long f in reader.ReadInt64Array())
            {
                reader.Seek(section + f, 0);
                reader.ExpectSymbol(HiveSymbols.BeginOfFunctionDescription);
                var function = new Function { Name = reader.ReadString() };
                while (reader.IsPositiveFixInt()) { reader.ReadSmallUInt(); reader.ReadTypedValue(out _); }
                reader.ExpectSymbol(HiveSymbols.EndOfFunctionDescription);
                reader.ExpectSymbol(HiveSymbols.BeginOfSpectrumIndexBlock);
                uint count = reader.ReadVarUInt32();
                for (uint i = 0; i < count; i++)
                {
                    function.Items.Add(reader.ReadInt64());
                    long position = reader.GetAbsolutePosition();
                    if (reader.ReadSymbols() == HiveSymbols.BeginOfSpectrumDescription) SkipDescription(reader);
                    else reader.Seek(position, 0);
                }
                list.Add(function);
            }
            functions.Add(list);
        }
        return (measurements, functions, reader);
    }

    private static void SkipDescription(HiveStreamReader reader)
    {
        while (reader.IsPositiveFixInt()) { reader.ReadSmallUInt(); reader.ReadTypedValue(out _); }
        reader.ExpectSymbol(HiveSymbols.EndOfSpectrumDescription);
    }
}
