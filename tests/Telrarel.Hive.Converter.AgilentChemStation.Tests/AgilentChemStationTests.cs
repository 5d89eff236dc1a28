/*
 * Tests the signal, MS and DAD spectrum file readers on small files written into a temporary
 * directory. Each file has six fixed-width UTF-16 header fields, an int record count and then
 * type-specific records. The MS test also sends its total-ion trace through a RawDataConversionJob
 * into memory and reads it back with DataReader. The DAD test checks that spectra reach the
 * channel set only after a semaphore is released. The converter test only checks that Convert
 * throws a TypeInitializationException.
 */
extern alias reader;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;
using DataReader = reader::DataReader;
using MeasurementCollection = reader::Telrarel.Hive.DataAccess.MeasurementCollection;

public class AgilentChemStationTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own directory, which
    /// Dispose deletes with its contents.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("cs").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>A file of the readers' format: the six UTF-16 header fields, the record count, the records.</summary>
    private string WriteFile(string name, int count, Action<BinaryWriter> records)
    {
        var path = Path.Combine(dir, name);
        using var w = new BinaryWriter(File.Create(path));
        // Field order matters: S1 is read back as the sample name and Op as the operator name by
        // the tests below.
        foreach (var text in new[] { name, "S1", "Op", "2024-05-01 10:00", "LC/MSD", "B.04" })
        {
            // Each text is zero-padded to ChemStationHeader.FieldBytes; CopyTo throws if the
            // UTF-16 bytes of a text are longer than that.
            var bytes = new byte[ChemStationHeader.FieldBytes];
            Encoding.Unicode.GetBytes(text).CopyTo(bytes, 0);
            w.Write(bytes);
        }
        // The record count comes straight after the header; WriteFile does not check it against
        // the records the callback writes.
        w.Write(count);
        records(w);
        return path;
    }

    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        // One signal record: time 0.1 and value 2.0, both as doubles.
        WriteFile("DAD1.CH", 1, w => { w.Write(0.1); w.Write(2.0); });
        var converter = (IRawDataConverter)new AgilentChemStationConverter { ConversionOptions = new RawDataDefaultConversionOptions { FileFormatVersion = 3 } };
        // The exception surfaces while a type is initialized inside Convert, so the test pins that
        // exception type rather than a result.
        Assert.Throws<TypeInitializationException>(() => converter.Convert(dir, Path.Combine(dir, "out.hmd")));
    }

    [Fact]
    public void DecodesScaledValuesAndFixedLengthTexts()
    {
        // A raw value with its top bits clear decodes unchanged; 0x4005 decodes to 40, which is 5
        // shifted left by 3.
        Assert.Equal(5u, ((ushort)0x0005).DecodeScaledValue());
        Assert.Equal(40u, ((ushort)0x4005).DecodeScaledValue());
        // All bits set decode to 0x3FFF shifted left by 9.
        Assert.Equal(0x3FFFu << 9, ((ushort)0xFFFF).DecodeScaledValue());
        // UTF-16 reading stops at the first zero code unit, so the C after it is not returned.
        Assert.Equal("AB", new byte[] { 65, 0, 66, 0, 0, 0, 67, 0 }.ReadUnicodeString());
        // Bytes 0 and 1 form the little-endian unit 0x0100, so a zero low byte alone does not end
        // the text.
        Assert.Equal("A\u0100", new byte[] { 65, 0, 0, 1 }.ReadUnicodeString());
        // ASCII reading also stops at the first zero byte, which drops the trailing X.
        Assert.Equal("MS", new byte[] { 77, 83, 0, 88 }.ReadAsciiString());
        Assert.Equal("MSX", Encoding.ASCII.GetBytes("MSX").ReadAsciiString());
        // An odd UTF-16 length is refused (the message text of the error is a hidden string).
        Assert.ThrowsAny<Exception>(() => new byte[] { 65, 0, 66 }.ReadUnicodeString());
    }

    [Fact]
    public void ReadsMsScansAndTheirSelectedIonChromatograms()
    {
        var path = WriteFile("MSD1.MS", 2, w =>
        {
            // Two scans, at 1.0 and 1.1; the 445.1 ion has the raw abundance 0x0010 in the first
            // scan and 0x4010 in the second.
            foreach (var (time, scale) in new[] { (1.0, (ushort)0x0010), (1.1, (ushort)0x4010) })
            {
                w.Write(time);
                // The ushort 2 is the pair count, and each pair is a mass in twentieths followed
                // by a raw abundance: 445.1 is stored as 8902 and 300 as 6000.
                w.Write((ushort)2);
                w.Write((ushort)(445.1 * 20)); w.Write(scale);
                w.Write((ushort)(300 * 20)); w.Write((ushort)3);
            }
        });
        var sim = new MsAcqInfo();
        // With SIM acquisition info applied, the target-fragment status reads true; a chromatogram
        // without it returns null, as the last assert shows.
        sim.SetMode(MsAcqModes.SIM);
        var chromatogram = new MassChromatogram();
        chromatogram.applyMsAcqInfo(sim);
        // Wait blocks until parsing has finished, so the assertions below see both records.
        chromatogram.parseDataFileAsync(path, false, 0).Wait();

        Assert.Equal("Op", chromatogram.getOperatorName());
        Assert.True(chromatogram.getTargetFragmentStatus());
        // Each total-ion point sums its scan's decoded abundances: 16 + 3 = 19, and 0x4010 decodes
        // to 128, so 128 + 3 = 131.
        Assert.Equal(new[] { 19d, 131d }, chromatogram.getChromatogramPoints().Select(x => x.GetValue()));
        var extracted = chromatogram.GetExtractedChromatograms().ToArray();
        // The extracted chromatograms come back as 300 then 445.1, although each scan lists 445.1
        // first.
        Assert.Equal(new[] { 300d, 445.1 }, extracted.Select(x => Math.Round(x.target, 2)));
        // The 445.1 trace holds only that ion's decoded abundances, 16 and 128.
        Assert.Equal(new[] { 16d, 128d }, extracted[1].points.Select(x => x.GetValue()));
        Assert.Equal(2, chromatogram.GetLcChromatogramModelCount());
        Assert.Null(new MassChromatogram().getTargetFragmentStatus());

        // The total-ion trace handed to the job as RawDataExporter hands it (its property keys are hidden strings),
        // saved and read back through the program's reader: an MS trace with its properties.
        var output = new MemoryStream();
        // The writer writes into the in-memory stream, whose bytes are read back after job.Save.
        var job = new RawDataConversionJob(new HmdFileWriter(output, new RawDataDefaultConversionOptions(), false), null, default, null);
        job.GetIntervalSettings(1).Save();
        var analysis = job.GetQuanAnalysis(1);
        analysis.Load();
        analysis.SetDetectorType(AlroliaDetectorTypes.MS);
        RecordHelper.AddProperty(analysis, "Key1", "MSD1.MS");
        analysis.ClearUnits();
        // The total-ion points from the parse become the analysis's LC chromatogram.
        MassChromatogramExporter.WriteLcChromatograms(analysis, chromatogram.getChromatogramPoints());
        analysis.Save();
        job.Save();
        using var file = new DataReader(new MemoryStream(output.ToArray()));
        file.SetFormatVersion(VersionChecker.GetRequiredVersion());
        // The nested Single calls require exactly one measurement with exactly one quan analysis,
        // and Key1 must survive the round trip.
        Assert.Equal("MSD1.MS", Assert.Single(Assert.Single(new MeasurementCollection(file)).QuanAnalysisCollection).SupplementalProperties["Key1"]);
    }

    [Fact]
    public void WritesDadSpectraToTheChannelSetOnceReleased()
    {
        var path = WriteFile("DAD1.UV", 2, w =>
        {
            foreach (var time in new[] { 0.5, 0.6 })
            {
                // Each DAD record holds a time, the start wavelength 200, the step 2 and the point
                // count 3, followed by three raw values.
                w.Write(time); w.Write(200.0); w.Write(2.0); w.Write((ushort)3);
                w.Write((ushort)1000); w.Write((ushort)2000); w.Write((ushort)3000);
            }
        });
        var channelSet = new CsChannelSet(1);
        var data = new MsWindData();
        using var semaphore = new SemaphoreSlim(0);
        // The header is read before this returns, while the task waits on the semaphore before it
        // hands spectra to the channel set.
        var task = data.initMSWindData(path, false, semaphore, channelSet, true, null);
        Assert.Equal(2, data.GetHeader().GetPointCount());
        // Without a release the task is still pending after 100 ms.
        Assert.False(task.Wait(100));
        semaphore.Release();
        task.Wait();

        var spectra = channelSet.GetSpectra().ToArray();
        Assert.Equal(new double?[] { 0.5, 0.6 }, spectra.Select(x => x.TimeOffset));
        // The wavelengths run from 200 in steps of 2 for three points, and the raw values 1000,
        // 2000 and 3000 come out as 1, 2 and 3.
        Assert.Equal(new[] { 200d, 202d, 204d }, spectra[0].X);
        Assert.Equal(new[] { 1d, 2d, 3d }, spectra[0].Y);
        // Each chromatogram point sums its spectrum, 1 + 2 + 3 = 6, for both records.
        Assert.Equal(new[] { 6d, 6d }, data.GetChromatogramPoints().Select(x => x.GetValue()));
    }

    [Fact]
    public void ReadsSignalPoints()
    {
        // Two records, each a pair of doubles giving the time and then the value.
        var path = WriteFile("ADC1A.CH", 2, w => { w.Write(0.1); w.Write(2.5); w.Write(0.2); w.Write(3.5); });
        var signal = new DadDataInfo();
        signal.init(path, false);
        Assert.Equal("S1", signal.getHeader().SampleName);
        Assert.Equal(new[] { 0.1, 0.2 }, signal.getChromatogramPoints().Select(x => x.GetRetentionTime()));
        Assert.Equal(new[] { 2.5, 3.5 }, signal.getChromatogramPoints().Select(x => x.GetValue()));
    }
}
