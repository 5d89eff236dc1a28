/*
 * Tests the spectrum import from an analysis file that MSAnalysisClass opens, writing through
 * DocumentWriter into an in-memory .hmd. Import creates the importer without running its
 * constructor and sets by reflection each field WriteSpectra needs. It then wraps that call in
 * document and section start and end calls, in nesting order. ReadTypes reads the written bytes
 * back with DataReader and lists the spectrum type of every spectrum. The tests compare the
 * written scans and those types under the profile and MS1-only options.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EDAL;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;
using MeasurementCollection = Telrarel.Hive.DataAccess.MeasurementCollection;
using SpectrumTypes = Telrarel.Hive.DataAccess.Qual.SpectrumTypes;

public class BrukerCompassXtractTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("edal").FullName;

    /// <summary>
    /// Each spectrum line gives a time in seconds, the polarity, the MS level and, optionally, a
    /// precursor m/z, followed by its line and profile rows.
    /// </summary>
    public BrukerCompassXtractTests()
    {
        // A line spectrum, a profile-only spectrum, a spectrum with both, and an MS2 with isolation data.
        File.WriteAllLines(Path.Combine(dir, MSAnalysisClass.FileName), new[]
        {
            "SampleName=S1",
            "spectrum 30 + 1", "line 100:10 200:20",
            "spectrum 36 + 1", "profile 100:1 100.5:4 101:1",
            "spectrum 42 - 1", "line 300:30", "profile 299.5:2 300:30",
            "spectrum 48 + 2 445.12", "line 150:5",
        });
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        var converter = new BrukerCompassXtractConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        Assert.Throws<TypeInitializationException>(() => converter.Convert(dir, Path.Combine(dir, "out.hmd")));
    }

    /// <summary>
    /// Writes the spectra as the importer does once the analysis is open. The importer's
    /// constructor and its acquisition attributes stop at hidden strings, so it is made without
    /// its field initializers and driven from WriteSpectra.
    /// </summary>
    private DocumentWriter Import(bool keepProfile, bool keepOnlyMs1, MemoryStream output)
    {
        var options = new RawDataDefaultConversionOptions { DesiredAnalysisType = AlroliaAnalysisTypes.Qual, KeepProfileSpectra = keepProfile, KeepOnlyMs1Spectra = keepOnlyMs1 };
        var document = new DocumentWriter(new HmdFileWriter(output, options, false), options, default);
        // GetUninitializedObject runs no constructor or field initializer, so every field that
        // WriteSpectra uses is set below.
        var importer = (MSAnalysisImporter)RuntimeHelpers.GetUninitializedObject(typeof(MSAnalysisImporter));
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        // Initialize binds the importer to the document it writes into.
        typeof(ImporterBase).GetMethod("Initialize", flags).Invoke(importer, new object[] { document });
        // Field initializers did not run, so the list of missing precursor scans is created here.
        typeof(MSAnalysisImporter).GetField("missingPrecursorScans", flags).SetValue(importer, new System.Collections.Generic.List<string>());
        var analysis = new MSAnalysisClass();
        analysis.Open(dir);
        typeof(MSAnalysisImporter).GetField("analysis", flags).SetValue(importer, analysis);

        // The document starts before the section and the section ends before the document, with
        // WriteSpectra in between.
        document.WriteStart();
        var section = document.CreateSection(1);
        section.WriteStart();
        importer.WriteSpectra(section);
        section.WriteEnd();
        document.WriteEnd();
        return document;
    }

    // The spectrum types, function by function, as the program's reader reads them back behind the header.
    private static SpectrumTypes[] ReadTypes(MemoryStream output)
    {
        using var file = new DataReader(new MemoryStream(output.ToArray()));
        file.SetFormatVersion(VersionChecker.GetRequiredVersion());
        // Single requires exactly one measurement, and the spectra of all its qual analyses are
        // flattened in order.
        return Assert.Single(new MeasurementCollection(file)).QualAnalysisCollection.SelectMany(q => q.SpectrumCollection).Select(s => s.SpectrumType).ToArray();
    }

    [Fact]
    public void PrefersLineDataAndKeepsPrecursorAndProfile()
    {
        var output = new MemoryStream();
        var scans = Import(true, false, output).Groups.Single().Scans;
        // With nothing skipped, the four spectra are numbered 1 to 4 in file order.
        Assert.Equal(new uint[] { 1, 2, 3, 4 }, scans.Select(x => x.ScanNumber));
        Assert.Equal(new[] { 100d, 200d }, scans[0].Data[0].Mz);
        // A profile-only spectrum keeps its profile points as its data.
        Assert.Equal(new[] { 100d, 100.5, 101d }, scans[1].Data[0].Mz);
        // When a spectrum has both, its line points are the data and its profile points go to
        // Profile.
        Assert.Equal(new[] { 300d }, scans[2].Data[0].Mz);
        Assert.Equal(new[] { 299.5, 300d }, scans[2].Profile.Value.Mz);
        Assert.Equal(AlroliaPolarityTypes.Negative, scans[2].Polarity);
        // The file's 48 seconds are read as a retention time of 0.8.
        Assert.Equal(0.8, scans[3].RetentionTime, 6);
        Assert.Equal(445.12, scans[3].PrecursorMz);
        // MS1+ (line, profile-only), MS1- (the line+profile scan's line data), its kept profile, MS2+.
        Assert.Equal(new[] { SpectrumTypes.Centroid, SpectrumTypes.Profile, SpectrumTypes.Centroid, SpectrumTypes.Profile, SpectrumTypes.Centroid }, ReadTypes(output));
    }

    [Fact]
    public void SkipsFragmentsAndProfilesAsTheOptionsSay()
    {
        var output = new MemoryStream();
        var group = Import(false, true, output).Groups.Single();
        // With MS2 skipped, three scans are counted and numbered 1 to 3, and the line-and-profile
        // scan keeps no profile.
        Assert.Equal(3u, group.GetSpectrumCount());
        Assert.Equal(new uint[] { 1, 2, 3 }, group.Scans.Select(x => x.ScanNumber));
        Assert.Null(group.Scans[2].Profile);
        // The profile-only scan is still written as a Profile spectrum, but no extra profile
        // spectrum follows the third scan.
        Assert.Equal(new[] { SpectrumTypes.Centroid, SpectrumTypes.Profile, SpectrumTypes.Centroid }, ReadTypes(output));
    }
}
