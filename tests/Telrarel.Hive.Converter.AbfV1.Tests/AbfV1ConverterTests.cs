/*
 * Feeds a multi-measure BRANOTOR file, written by the library's own writer, through AbfV1Converter
 * and reads the resulting .hmd stream back with HmdReadBack. The tests check that every
 * measurement and function is converted and how many data items each function becomes. They also
 * check the points stored for spectra and chromatograms, and that the analysis-type option filters
 * the functions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.BRANOTOR;
using Telrarel.Hive.Converter;
using Xunit;

public class AbfV1ConverterTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own directory, which
    /// Dispose removes with its contents.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "abfv1-" + Guid.NewGuid().ToString("N"));

    public AbfV1ConverterTests() => Directory.CreateDirectory(dir);

    public void Dispose() => Directory.Delete(dir, true);

    [System.Runtime.Serialization.DataContract]
    public class Tag
    {
        [System.Runtime.Serialization.DataMember] public string Title;
    }

    private static BRANOTOR_Spectrum Spectrum(uint scan, double rtMin, uint msLevel, char polarity, params double[] mzInt)
    {
        var s = new BRANOTOR_Spectrum { ScanNum = scan, RTmin = rtMin, MsLevel = msLevel, Polarity = polarity };
        var peaks = new List<double[]>();
        for (int i = 0; i < mzInt.Length; i += 2) peaks.Add(new[] { mzInt[i], mzInt[i + 1] });
        s.AssignRawSpectrum(peaks);
        return s;
    }

    /// <summary>Two measurements, each with a scan function, an MRM function and a TIC (analog) function.</summary>
    private string WriteFile()
    {
        string path = Path.Combine(dir, "m.abf");
        using (var w = new BRANOTORConvert_Writer(path, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure))
        {
            w.StartWriter();
            foreach (string name in new[] { "S1", "S2" })
            {
                var h = w.StartMeasurementHeader();
                h.DataFileName = name;
                w.StartMeasurementBody();
                w.StartNewFunction(1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "1S [100-1000] +");
                w.AddSpectrumData(Spectrum(1, 1.0, 1, '+', 100, 10, 200, 50));
                w.AddSpectrumData(Spectrum(2, 2.0, 1, '-', 150, 20));
                w.StartNewFunction(2, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "Q1: Tr: 500.2500 @ Q3: Ex: 200.1000");
                w.AddSpectrumData(Spectrum(1, 1.5, 2, '+', 200.1, 99));
                w.AddSpectrumData(Spectrum(2, 2.5, 2, '+', 200.1, 40));
                // Function 3 is an analog trace written with MS level 0. CompleteWriter follows
                // each measurement and passes a Tag as the annotation object.
                w.StartNewFunction(3, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_ANALOG, "TIC");
                w.AddSpectrumData(Spectrum(1, 1.2, 0, '+', 254, 7));
                w.CompleteWriter("Test", new Tag { Title = name });
            }
        }
        return path;
    }

    private static byte[] Convert(string file, RawDataConversionOptionsAbs options)
    {
        var converter = new AbfV1Converter { ConversionOptions = options };
        var stream = new MemoryStream();
        // The writer is disposed before the stream is copied, so the bytes are taken only after
        // writing has finished.
        using (var writer = new HmdFileWriter(stream, options, false))
        {
            converter.Convert(file, writer);
        }
        Assert.NotNull(converter.ConversionResult);
        return stream.ToArray();
    }

    // Job: Convert(src, dest) as HmdConverter calls it, behind the .hmd header (a hidden string).
    [Fact]
    public void ConvertsEveryMeasurementWithItsFunctions()
    {
        var (measurements, functions, reader) = HmdReadBack.Read(Convert(WriteFile(), new RawDataDefaultConversionOptions()));
        Assert.Equal(new[] { "S1", "S2" }, measurements.Select(m => m.GetName()));
        Assert.Equal(new[] { "1S [100-1000] +", "Q1: Tr: 500.2500 @ Q3: Ex: 200.1000", "TIC" }, functions[1].Select(f => f.Name));
        // The scan function's two scans become two spectra. The MRM function's two MS2 scans
        // collapse into one chromatogram, read back below as intensities 99 and 40, and the TIC
        // trace is a single item.
        Assert.Equal(new[] { 2, 1, 1 }, functions[1].Select(f => f.Items.Count));
        reader.Seek(functions[1][0].Items[0], 0);
        Assert.Equal(new[] { 100.0, 200 }, reader.ReadSpectrumPoints().Select(p => Math.Round(p.X, 3)));
        reader.Seek(functions[1][1].Items[0], 0);
        Assert.Equal(new[] { 99.0, 40 }, reader.ReadChromatogramPoints().Select(p => p.Intensity));
    }

    // The analysis-type option selects the functions: with Qual alone only the scan function is written.
    [Fact]
    public void QualOnlyOptionWritesTheScanFunctionAlone()
    {
        var options = new RawDataDefaultConversionOptions { DesiredAnalysisType = AlroliaAnalysisTypes.Qual };
        var (_, functions, _) = HmdReadBack.Read(Convert(WriteFile(), options));
        // With Qual alone, the MRM and TIC functions are left out of the first measurement.
        Assert.Equal(new[] { "1S [100-1000] +" }, functions[0].Select(f => f.Name));
    }
}
