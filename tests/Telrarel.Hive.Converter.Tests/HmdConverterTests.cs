/*
 * Tests cover source-kind detection and HmdConverter's argument checks and failure handling inside
 * a temporary directory per test. MakeFile and MakeFolder create placeholder sources, so detection
 * rests on names, folder contents and, for .abf, file content. The failing conversions end in a
 * TypeInitializationException for HiveFileHeader, after which the tests check that the destination
 * was removed and that the statuses recorded the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Exceptions;
using Xunit;

public class HmdConverterTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("hmdconv").FullName;

    /// <summary>
    /// Recursive delete removes every file and folder the test created.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    private string MakeFile(string name, string text = "x")
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    private string MakeFolder(string name, params string[] files)
    {
        var path = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
        foreach (var file in files)
        {
            // A trailing "/" marks a subdirectory, e.g. "AcqData/" for the MassHunter layout.
            if (file.EndsWith("/")) Directory.CreateDirectory(Path.Combine(path, file));
            else File.WriteAllText(Path.Combine(path, file), "x");
        }
        return path;
    }

    [Fact]
    public void EachSourceKindIsDetected()
    {
        var abf = Path.Combine(dir, "v2.abf");
        // A real empty ABF from the library is detected as AbfV2, while the text file v1.abf is
        // AbfV1, so detection of .abf depends on content.
        Zenronex.Abf.API.RawObject.CreateEmptyRawObject(abf).Dispose();
        // ".raw" is a Thermo file but a Waters folder when it holds _FUNC001.DAT, and each .d
        // folder is told apart by the file it contains.
        var expected = new Dictionary<string, SpectrumRecord>
        {
            [abf] = SpectrumRecord.AbfV2,
            [MakeFile("v1.abf")] = SpectrumRecord.AbfV1,
            [MakeFile("a.wiff")] = SpectrumRecord.Wiff,
            [MakeFile("a.wiff2")] = SpectrumRecord.Wiff,
            [MakeFile("a.mzData")] = SpectrumRecord.AgilentMzData,
            [MakeFile("thermo.raw")] = SpectrumRecord.ThermoFisher,
            [MakeFile("a.cdf")] = SpectrumRecord.NetCdf,
            [MakeFile("a.mzML")] = SpectrumRecord.MzML,
            [MakeFile("a.mzXML")] = SpectrumRecord.MzXML,
            [MakeFolder("waters.raw", "_FUNC001.DAT")] = SpectrumRecord.WatersRaw,
            [MakeFolder("tims.d", "analysis.tdf")] = SpectrumRecord.BrukerTdf,
            [MakeFolder("tsf.d", "analysis.tsf")] = SpectrumRecord.BrukerTsf,
            [MakeFolder("baf.d", "analysis.baf")] = SpectrumRecord.BrukerCompass,
            [MakeFolder("mh.d", "AcqData/")] = SpectrumRecord.AgilentMassHunter,
            [MakeFolder("cs.D", "DATA.MS")] = SpectrumRecord.AgilentChemStation,
        };
        foreach (var pair in expected)
        {
            Assert.Equal(pair.Value, FileKindDetector.Detect(pair.Key).GetSourceRecord());
        }
        // A .qgd is checked by manufacturer rather than by source record.
        Assert.Equal(Telrarel.Hive.DataAccess.InstrumentManufacturers.Shimadzu, FileKindDetector.Detect(MakeFile("a.qgd")).GetInstrumentManufacturer());
        Assert.Null(FileKindDetector.Detect(MakeFile("notes.txt")));
        // A .d folder with no known content is not recognised.
        Assert.Null(FileKindDetector.Detect(MakeFolder("empty.d")));
    }

    [Fact]
    public void UnknownSourceGivesTheConvertersOwnError()
    {
        var converter = new HmdConverter();
        converter.SetFiles(MakeFile("notes.txt"), Path.Combine(dir, "out.hmd"), true);
        var ex = Assert.Throws<HmdConverterException>(() => converter.Convert());
        Assert.StartsWith("Failed to find the raw data file or directory: ", ex.Message);

        converter = new HmdConverter();
        converter.SetFiles(MakeFile("method.run"), Path.Combine(dir, "out.hmd"), true);
        // A .run file gets a specific message rather than the generic not-found one.
        Assert.Contains("\".run\" is reserved by Agilent ChemStation", Assert.Throws<HmdConverterException>(() => converter.Convert()).Message);
    }

    [Fact]
    public void SourceMustExistAndDifferFromDestination()
    {
        var converter = new HmdConverter();
        var src = MakeFile("a.mzXML");
        Assert.Throws<HmdConverterException>(() => converter.SetFiles(src, src, true));
        Assert.Throws<HmdConverterException>(() => converter.SetFiles(Path.Combine(dir, "missing.mzXML"), Path.Combine(dir, "out.hmd"), true));
        // With false, an existing destination is refused.
        Assert.Throws<HmdConverterException>(() => converter.SetFiles(src, MakeFile("exists.hmd"), false));
        // The failed SetFiles calls leave the converter without file information.
        Assert.Equal("File information has not been set.", Assert.Throws<HmdConverterException>(() => converter.Convert()).Message);
    }

    [Fact]
    public void PluginFailureIsPassedOnAndItsOutputRemoved()
    {
        // The mzXML plug-in is picked and runs; it stops where the .hmd signature (a hidden string)
        // is written, and the converter removes what was written.
        var converter = new HmdConverter();
        var dst = Path.Combine(dir, "out.hmd");
        converter.SetFiles(MakeFile("a.mzXML", "<mzXML/>"), dst, true);
        var progress = new List<float>();
        // Progress is collected so the test can check that the last report after a failure is 0.
        converter.TotalProgressReportCallback = progress.Add;
        Assert.Equal("HiveFileHeader", Assert.Throws<TypeInitializationException>(() => converter.Convert()).TypeName);
        Assert.False(File.Exists(dst));
        Assert.Equal(0f, progress[^1]);
    }

    [Fact]
    public async Task ListOfPairsRecordsEachFailureAndFailsWhenNoneConverts()
    {
        var converter = new HmdConverter();
        // One pair has an unknown source and the other an mzXML that cannot convert, so no pair
        // succeeds.
        converter.SetFiles(new[] { (MakeFile("a.txt"), Path.Combine(dir, "a.hmd")), (MakeFile("b.mzXML"), Path.Combine(dir, "b.hmd")) }, true);
        var ex = await Assert.ThrowsAsync<HmdConverterException>(() => converter.ConvertAsync());
        Assert.Equal("No valid file/directory found in source path.", ex.Message);
        foreach (var status in converter.ConversionStatuses)
        {
            // Each status holds exactly one entry, keyed Exception.
            Assert.Equal(ConversionResultTypes.Exception, Assert.Single(status.ConversionResultMessageDictionary).Key);
        }
        Assert.StartsWith("Failed to find the raw data file", converter.ConversionStatuses[0].ConversionResultMessageDictionary[ConversionResultTypes.Exception]["Exception"]);
    }

    [Fact]
    public void MergeStopsAtTheFirstSourceAndRemovesTheOutput()
    {
        var converter = new HmdConverter();
        var dst = Path.Combine(dir, "merged.hmd");
        // Both sources merge into one destination; the failure comes from the first one.
        converter.SetFiles(new[] { MakeFile("a.mzXML"), MakeFile("b.mzXML") }, dst, true);
        Assert.Equal("HiveFileHeader", Assert.Throws<TypeInitializationException>(() => converter.Convert()).TypeName);
        Assert.False(File.Exists(dst));
    }
}
