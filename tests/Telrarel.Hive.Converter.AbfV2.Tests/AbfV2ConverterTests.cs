/*
 * Builds a version-2 ABF file with the V2 writer from two function providers, converts it with
 * AbfV2Converter into an in-memory .hmd stream, and reads that back with HmdReadBack. One test
 * checks the sample name, manufacturer, function names and stored points. The other checks that a
 * Quan-only option keeps just the MRM trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;
using Zenronex.Abf.V2;

public class AbfV2ConverterTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "abfv2-" + Guid.NewGuid().ToString("N"));

    public AbfV2ConverterTests() => Directory.CreateDirectory(dir);

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Spectrum provider for function 1. Its data elements are the scans assigned to
    /// ScanSeriesProvider, so that property must be set before writing.
    /// </summary>
    private sealed class Scans : IFunctionOfSpectraDataProvider
    {
        public int FunctionNumber => 1;
        public VdpFunctionTypes FunctionType => VdpFunctionTypes.MS_Spectra;
        public ValueRange<double> TimeRange => new ValueRange<double>(0.0, 1.0);
        public Action<VdpFunctionWriter> OptionParameterSetter => null;
        public IEnumerable<IScanDataProvider> ScanSeriesProvider { get; set; }
        public IEnumerable<IFunctionDataElement> DataElementsProvider => ScanSeriesProvider;
    }

    /// <summary>
    /// MRM provider for function 2: a three-point chromatogram over 0.1 to 0.3 min, with the setter
    /// supplying Q1, Q3 and the compound name C1.
    /// </summary>
    private sealed class Mrm : IFunctionOfChromatogramDataProvider
    {
        public int FunctionNumber => 2;
        public VdpFunctionTypes FunctionType => VdpFunctionTypes.Quant_MRM;
        public ValueRange<double> TimeRange => new ValueRange<double>(0.1, 0.3);
        public Action<VdpFunctionWriter> OptionParameterSetter => null;
        public Action<VdpFunctionForChromatogramWriter> OptionChromatogramParameterSetter => w => { w.MrmTransitionQ1 = 500.5; w.MrmTransitionQ3 = 200.25; w.MrmCompoundName = "C1"; };
        public IEnumerable<ChromatogramPeak> ChromatogramData => new[] { new ChromatogramPeak(0.1f, 0f), new ChromatogramPeak(0.2f, 30f), new ChromatogramPeak(0.3f, 10f) };
        public bool IsMRM => true;
        public IEnumerable<IFunctionDataElement> DataElementsProvider => null;
    }

    /// <summary>
    /// Builds a positive-polarity scan from alternating m/z and intensity values, with a null
    /// precursor for MS1.
    /// </summary>
    private static ScanDataProvider Scan(uint n, float rt, VdpMsLevel level, float? precursor, params float[] mzIntensity)
    {
        var s = new ScanDataProvider(n, rt) { Polarity = VdpPolarity.Positive, MsLevel = level, PrecursorMz = precursor };
        for (int i = 0; i < mzIntensity.Length; i += 2) s.AddSpectrumPeak(new SpectrumPeak(mzIntensity[i], mzIntensity[i + 1]));
        return s;
    }

    /// <summary>One measurement: an MS/MS qual function (an MS1 and an MS2 scan) and an MRM quan function.</summary>
    private string WriteAbf()
    {
        string file = Path.Combine(dir, "a.abf");
        // FileMode.CreateNew fails on an existing file, which the per-test directory avoids. The
        // calls must run in order: start, then the measurement, then complete.
        using (var fileWriter = new VersatileDataFileWriter(file, FileMode.CreateNew))
        {
            var abfWriter = new AbfAsVdpWriter();
            abfWriter.WriteAbfStart(fileWriter);
            var providers = new List<Zenronex.Abf.V2.IFunctionDataProvider>
            {
                new Scans { ScanSeriesProvider = new[] { Scan(1, 0.1f, VdpMsLevel.MS1Only, null, 100f, 10f, 200f, 50f), Scan(2, 0.2f, VdpMsLevel.MS2Only, 200f, 80f, 5f) } },
                new Mrm(),
            };
            // The maker text set here comes back as the manufacturer enumeration value asserted
            // later.
            var measurement = new VdpMeasurementWholeWriter(1, "orig.raw", providers, abfWriter) { SampleName = "S1", InstrumentMaker = "Waters Corp" };
            abfWriter.AppendWriteMeasurement(measurement, fileWriter);
            abfWriter.WriteAbfComplete(fileWriter);
        }
        return file;
    }

    private static (byte[] Data, AbfV2Converter Converter) Convert(string file, RawDataConversionOptionsAbs options)
    {
        var converter = new AbfV2Converter { ConversionOptions = options };
        var stream = new MemoryStream();
        using (var writer = new HmdFileWriter(stream, options, false))
        {
            converter.Convert(file, writer);
        }
        // The converter is returned as well, so its ConversionResult can be checked after the
        // writer has closed.
        return (stream.ToArray(), converter);
    }

    // Job: Convert(src, dest) as HmdConverter calls it, behind the .hmd header (a hidden string).
    [Fact]
    public void ConvertsMeasurementSpectraAndMrmTrace()
    {
        var (data, converter) = Convert(WriteAbf(), new RawDataDefaultConversionOptions());
        Assert.NotNull(converter.ConversionResult);
        var (measurements, functions, reader) = HmdReadBack.Read(data);
        var m = Assert.Single(measurements);
        Assert.Equal(("S1", Telrarel.Hive.DataAccess.InstrumentManufacturers.Waters), (m.GetSampleName(), m.GetManufacturer()));
        // The spectrum function is named "Qual 1", and the MRM function takes its compound name.
        Assert.Equal(new[] { "Qual 1", "C1" }, functions[0].Select(f => f.Name));
        Assert.Equal(2, functions[0][0].Items.Count);
        reader.Seek(functions[0][0].Items[1], 0);
        // Item 1 is the MS2 scan, whose single peak lies at 80.
        Assert.Equal(new[] { 80.0 }, reader.ReadSpectrumPoints().Select(p => Math.Round(p.X, 3)));
        reader.Seek(functions[0][1].Items[0], 0);
        Assert.Equal(new[] { 0.0, 30, 10 }, reader.ReadChromatogramPoints().Select(p => p.Intensity));
    }

    // Quan-only output (DesiredAnalysisType) skips the qual volume.
    [Fact]
    public void QuanOnlyOptionWritesTheMrmTraceAlone()
    {
        var options = new RawDataDefaultConversionOptions { DesiredAnalysisType = AlroliaAnalysisTypes.Quan };
        var (data, _) = Convert(WriteAbf(), options);
        var (_, functions, _) = HmdReadBack.Read(data);
        // With Quan, the qual function and both of its scans are left out.
        Assert.Equal(new[] { "C1" }, functions[0].Select(f => f.Name));
    }
}
