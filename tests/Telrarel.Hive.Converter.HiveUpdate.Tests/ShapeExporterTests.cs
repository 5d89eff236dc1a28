extern alias kernel;
using kernel::Telrarel.Hive.Converter;
using kernel::Telrarel.Hive.Internal;
using HiveStreamReader = kernel::HiveStreamReader;
using IndexBlockList = kernel::IndexBlockList;
using JumpTableInfo = kernel::JumpTableInfo;
using MeasurementDescriptor = kernel::MeasurementDescriptor;
using VersionChecker = kernel::VersionChecker;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Converter.Core;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.HiveUpdateConverter;
using Xunit;

/// <summary>
/// The update job behind the two hidden .hmd signatures (HiveFile's and the writer's header): ShapeExporter
/// exports the measurements the reader returns from a file body into a header-less HmdFileWriter, and the
/// written file is read back through its index.
/// </summary>
public class ShapeExporterTests
{
    private static (MeasurementDescriptor Measurement, List<string> Functions, List<uint> Counts) Export(Action<RawDataDefaultConversionOptions> set = null, Func<string> build = null)
    {
        var options = new RawDataDefaultConversionOptions { FileFormatVersion = 3 };
        set?.Invoke(options);
        string path = (build ?? HiveFileBuilder.Build)();
        var output = new MemoryStream();
        try
        {
            var (reader, measurements) = HiveFileBuilder.Open(path);
            using (reader)
            using (var context = new ExportContext(new HmdFileWriter(output, options, false)))
            using (var exporter = new ShapeExporter(context))
            {
                // HiveUpdateConverter.Convert's steps, with ExportFile's HiveFile replaced by the opened body.
                exporter.CheckAndBeginUpdate(options);
                exporter.Writer.StartDataFile();
                exporter.ExportMeasurements(measurements);
                exporter.Writer.EndDataFile();
                Assert.Empty(new HiveConversionResult(exporter.GetResult()).ResultMessageDict);
            }
        }
        finally
        {
            File.Delete(path);
        }

        var r = new HiveStreamReader(new MemoryStream(output.ToArray()));
        r.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var jump = new JumpTableInfo();
        jump.Read(r);
        r.Seek(jump.GetEntryCount(), 0);
        var index = new IndexBlockList();
        index.ReadIndexBlocks(r);
        Assert.Equal(1, index.BlockCount());
        r.Seek(index[0].GetTimestamp(), 0);
        r.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
        long section = r.GetAbsolutePosition();
        uint functionCount = r.ReadVarUInt32();
        long[] offsets = r.ReadInt64Array();
        var names = new List<string>();
        var counts = new List<uint>();
        var extended = new List<bool>();
        // The compressed function descriptions: a spectrum function's name is its "Function" attribute (tag 55),
        // a trace's its title (tag 2).
        r.PushDecompressedBuffer();
        for (int f = 0; f < functionCount; f++)
        {
            r.ExpectSymbol(HiveSymbols.BeginOfFunctionDescription);
            extended.Add(r.ReadBool());
            string name = null;
            while (r.IsPositiveFixInt())
            {
                uint tag = r.ReadSmallUInt();
                r.ReadTypedValue(out object value);
                if (extended[f] && tag == 55) name = kernel::StringCodec.ParseSymbolPairs((string)value)["Function"];
                else if (!extended[f] && tag == 2) name = (string)value;
            }
            r.ExpectSymbol(HiveSymbols.EndOfFunctionDescription);
            names.Add(name);
        }
        r.PopBuffer();
        for (int f = 0; f < functionCount; f++)
        {
            // A spectrum function points at its scan index, a trace at its one data block.
            if (!extended[f]) { counts.Add(1); continue; }
            r.Seek(section + offsets[f], 0);
            r.ExpectSymbol(HiveSymbols.BeginOfSpectrumIndexBlock);
            counts.Add(r.ReadUInt32());
        }
        return (index[0].GetState(), names, counts);
    }

    // Job: a measurement with its qual, quan, DAD and analog analyses.
    [Fact]
    public void ExportWritesEveryAnalysisOfTheMeasurement()
    {
        var (m, functions, counts) = Export();
        Assert.Equal(("Sample A", "ID-7", InstrumentManufacturers.Waters), (m.GetSampleName(), m.GetSampleId(), m.GetManufacturer()));
        var properties = m.GetExtraProperties();
        Assert.Equal(("C18", "2.5", "1", "1"), (properties["Column"], properties[AlroliaFileTags.DILUTION_RATIO], properties[AlroliaFileTags.QUAL_ANALYSIS_COUNT], properties[AlroliaFileTags.ANALOG_ANALYSIS_COUNT]));
        Assert.Equal(new[] { "MS1+", "MS2+", "Caffeine", "DAD", "Pressure" }, functions);
        Assert.Equal(new uint[] { 2, 1, 1, 1, 1 }, counts);
    }

    // The MS1-only option drops MS2 spectra, and the qual data collection declares only the spectra written.
    [Fact]
    public void Ms1OnlyOptionWritesLevelOneSpectra()
    {
        var (_, functions, counts) = Export(o => o.KeepOnlyMs1Spectra = true);
        Assert.Equal(new[] { "MS1+", "Caffeine", "DAD", "Pressure" }, functions);
        Assert.Equal(2u, counts[0]);
    }

    // Output kinds: an MRM analysis is dropped without MRM output, and DAD data without DAD output.
    // (A measurement left with nothing throws MessageStore.ALROLIA013001, whose text is a hidden string.)
    [Fact]
    public void AnalysisKindsFollowTheOptions()
    {
        Assert.Equal(new[] { "MS1+", "MS2+", "DAD", "Pressure" }, Export(o => o.DesiredQuanAnalysisType = AlroliaQuanAnalysisTypes.SIM).Functions);
        Assert.Equal(new[] { "MS1+", "MS2+", "Caffeine" }, Export(o => o.DesiredAnalysisType = AlroliaAnalysisTypes.Qual | AlroliaAnalysisTypes.Quan).Functions);
    }

    // The profile option writes a centroid spectrum's profile points as a profile spectrum beside it.
    [Fact]
    public void ProfileOptionWritesProfilePoints()
    {
        Assert.Equal(new[] { "MS1+" }, Export(null, ProfileBody).Functions);
        var (_, functions, counts) = Export(o => o.KeepProfileSpectra = true, ProfileBody);
        Assert.Equal(new[] { "MS1+", "MS1+ profile" }, functions);
        Assert.Equal(new uint[] { 1, 1 }, counts);
    }

    /// <summary>A body with one qual function: one centroid MS1 spectrum that has a profile spectrum.</summary>
    private static string ProfileBody()
    {
        string path = Path.GetTempFileName();
        using var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        var w = new AnnotationWriter(stream);
        w.Write(HiveBlockKind.StartOfHive);
        long centroid = w.GetPosition();
        HiveFileBuilder.WriteSpectrum(w, [100f, 200f], [10f, 20f]);
        long profile = w.GetPosition();
        HiveFileBuilder.WriteSpectrum(w, [99.9f, 100f, 100.1f], [1f, 10f, 1f]);
        long scanIndex = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfSpectrumIndexBlock);
        long scanBase = w.GetPosition();
        w.Write(1u);
        w.Write(true);
        w.Write(new[] { centroid - scanBase });
        w.Write(new[] { profile - scanBase });
        var description = new SpectrumDescription();
        description.SetMinimumMz(1.0);
        description.SetChargeState(1);
        description.SetPolarity(PolarityTypes.Positive);
        description.SetIsProfile(false);
        description.SetSpectrumType(SpectrumTypes.Centroid);
        HiveFileBuilder.WriteCompressed(w, x => description.WriteSpectrumDescription(x));
        w.Write(HiveBlockKind.EndOfSpectrumIndexBlock);
        long functionIndex = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfFunctionIndexBlock);
        long section = w.GetPosition();
        w.Write((ushort)1);
        w.Write(new[] { scanIndex - section });
        var function = new FunctionDescription();
        function.SetFunctionType(AnalysisKind.MassSpectrometry);
        HiveFileBuilder.WriteCompressed(w, x => function.WriteFunctionDescription(x));
        w.Write(HiveBlockKind.EndOfFunctionIndexBlock);
        long measurementIndex = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfMeasurementIndexBlock);
        w.Write((ushort)1);
        HiveFileBuilder.WriteCompressed(w, x => { x.Write(functionIndex); new MeasurementDescription().Write(x); });
        w.Write(HiveBlockKind.EndOfMeasurementIndexBlock);
        w.Write(HiveBlockKind.GlobalJumpTable);
        w.Write(measurementIndex);
        w.Write(0L);
        w.Dispose();
        return path;
    }

    // The converter as HmdConverter calls it refuses options of another file format before writing.
    [Fact]
    public void ConvertRefusesAnotherFormatVersion()
    {
        var converter = new HiveUpdateConverter { ConversionOptions = new RawDataDefaultConversionOptions { FileFormatVersion = 2 } };
        Assert.Throws<HiveConversionCoreException>(() => converter.Convert("in.hmd", new MemoryStream()));
    }
}
