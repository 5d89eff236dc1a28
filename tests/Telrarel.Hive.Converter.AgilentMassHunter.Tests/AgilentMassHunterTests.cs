/*
 * Tests MsdrExporter's full-scan export against a text scan file that MassSpecDataReader opens
 * from a temporary directory. ExportFullScans uses reflection to supply the analysis flags, the
 * source path and the opened reader that Convert would otherwise set up. It then calls WriteScans
 * on a new sample, ends the file and returns the one section written. Options choose whether MS2
 * scans are kept and whether profiles are written. The TOF test decodes the written bytes through
 * HmdReadBack.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.MassSpectrometry.DataAnalysis;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

public class AgilentMassHunterTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("mh").FullName;

    /// <summary>
    /// Each scan line gives its type, its MS level, the retention time, the collision energy and,
    /// for MSMS, the precursor after mz=, followed by m/z:intensity pairs after the semicolon.
    /// </summary>
    public AgilentMassHunterTests()
    {
        // Full-scan MS1, MS2 (collision energy 20, precursor 445.1) and MS1 spectra of the stand-in's format.
        File.WriteAllLines(Path.Combine(dir, MassSpecDataReader.FileName), new[]
        {
            "sample name=SampleName value=S1",
            "scan type=1 level=MS rt=0.5 ce=0 ; 100:10 200:20",
            "scan type=1 level=MSMS rt=0.6 ce=20 mz=445.1 ; 150:5",
            "scan type=1 level=MS rt=0.7 ce=0 ; 100:12",
        });
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        var converter = (IRawDataConverter)new AgilentMassHunterConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        Assert.Throws<TypeInitializationException>(() => converter.Convert(dir, Path.Combine(dir, "out.hmd")));
    }

    /// <summary>
    /// Runs the export from WriteScans on, as Convert reaches it: SetSourcePath stops before, at
    /// the hidden sample-information keys.
    /// </summary>
    private MhSection ExportFullScans(bool keepOnlyMs1, MemoryStream output = null, bool keepProfile = false)
    {
        // Qual is requested, so the scans are written as qual spectra.
        var options = new RawDataDefaultConversionOptions { DesiredAnalysisType = AlroliaAnalysisTypes.Qual, KeepOnlyMs1Spectra = keepOnlyMs1, KeepProfileSpectra = keepProfile };
        var writer = new HmdFileWriter(output ?? new MemoryStream(), options, false);
        var file = new MhDataFile(writer);
        var exporter = new MsdrExporter(file);
        exporter.SetConversionOptions(options);
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        // This setup step depends on the options, so it is called after SetConversionOptions.
        typeof(ConversionReaderBase).GetMethod("LoadAnalysisFlags", flags).Invoke(exporter, null);
        typeof(ConversionReaderBase).GetField("sourcePath", flags).SetValue(exporter, dir);
        var reader = new MassSpecDataReader();
        Assert.True(reader.OpenDataFile(dir));
        // WriteScans reads scans through this private field, so the opened reader is placed there.
        typeof(MsdrExporter).GetField("_dataReader", flags).SetValue(exporter, reader);

        exporter.WriteScans(file.CreateSample(1));
        ((RecordWriter)file).End();
        Assert.Equal(1, writer.MeasurementCount);
        return (MhSection)file.GetDataSets().Single();
    }

    [Fact]
    public void WritesFullScanSpectraWithTheirLevelAndPrecursor()
    {
        var output = new MemoryStream();
        var spectra = ExportFullScans(false, output).GetSpectra().ToArray();
        Assert.True(output.Length > 0);
        Assert.Equal(new double?[] { 0.5, 0.6, 0.7 }, spectra.Select(x => x.RetentionTime));
        // The MS and MSMS levels are written as ushort values 1 and 2, and the precursor m/z is
        // kept only on the MSMS spectrum.
        Assert.Equal(new object[] { (ushort)1, (ushort)2, (ushort)1 }, spectra.Select(x => x.Attributes["MSLevel"]));
        Assert.Equal(445.1, spectra[1].Attributes["MZOfInterest"]);
        Assert.Equal(new[] { 100d, 200d }, spectra[0].X);
        Assert.Equal(1, spectra[0].Kind);
    }

    // With profiles kept, a TOF scan (flight times 10, 10.1 ... 10.4; m/z = t^2 - 0.5 t, the correction's t clamped into
    // [0, 10.2]) is written as its calibration: read back with the m/z of each point, as a profile (whose writer drops
    // the inner zero of a run of zeros).
    [Fact]
    public void TofProfileIsWrittenWithTheMzOfItsCalibration()
    {
        // The appended TOF scan becomes the fourth MS scan, and its profile is the last item of
        // the first function.
        File.AppendAllLines(Path.Combine(dir, MassSpecDataReader.FileName), new[] { "scan type=1 level=MS rt=0.8 device=TOF tof=1,0,2730,0,10.2,0.5,0,0,0,0,0 ; 95:1 96.96:0 98.94:0 100.99:0 103.06:2" });
        var output = new MemoryStream();
        ExportFullScans(false, output, keepProfile: true);
        var (_, functions, reader) = HmdReadBack.Read(output.ToArray());
        // Seeking to the last item's absolute offset puts the reader at the TOF profile's points.
        reader.Seek(functions[0][0].Items.Last(), 0);
        // The 98.94 point is the zero between two other zeros, so it is dropped, leaving four
        // points.
        Assert.Equal(new[] { 95, 96.96, 100.99, 103.06 }, reader.ReadSpectrumPoints().Select(p => Math.Round(p.X, 3)));
    }

    [Fact]
    public void KeepOnlyMs1DropsTheMs2Scans()
    {
        // Only the MS scans at 0.5 and 0.7 remain, because the MSMS scan at 0.6 is dropped.
        Assert.Equal(new double?[] { 0.5, 0.7 }, ExportFullScans(true).GetSpectra().Select(x => x.RetentionTime));
    }
}
