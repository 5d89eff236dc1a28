using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Clearcore2.Data;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;
using Xunit;

public class SciexTests
{
    /// <summary>
    /// Function names of the first measurement of a header-less .hmd stream, the measurement count, and the
    /// retention times of its spectra in the order their data was written.
    /// </summary>
    private static (int Count, List<string> Names, double[] SpectrumTimes) ReadBack(byte[] data)
    {
        var (measurements, functions, _) = HmdReadBack.Read(data);
        var spectra = functions[0].SelectMany(f => f.Items.Zip(f.Times)).ToList();
        return (measurements.Count, functions[0].Select(f => f.Name).ToList(), spectra.OrderBy(p => p.First).Select(p => p.Second).ToArray());
    }

    // Job: a .wiff2 file whose two experiments (MS1 and product ion) are merged by retention time, one sample; a third
    // experiment without spectra is skipped.
    [Fact]
    public void ConvertWiff2MergesExperimentsByRetentionTime()
    {
        string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wiff2");
        File.WriteAllText(src, string.Join("\n", "#WIFF2 1", "SAMPLE s1 Sample One", "USER=anna", "START=2024-05-01T10:00:00Z",
            "EXPERIMENT e1 TOFMS 1 + 1", "SPECTRUM 0.10", "100 10", "SPECTRUM 0.30", "100 30",
            "EXPERIMENT e2 TOFMSMS 2 + 1", "SPECTRUM 0.20 445.1 35 0.5 0.5", "150 5", "EXPERIMENT e3 TOFMSMS 2 + 1"));
        var ms = new MemoryStream();
        var converter = new SciexWiffConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        using (var writer = new HmdFileWriter(ms, converter.ConversionOptions, false))
        {
            converter.Convert(src, writer);
        }
        var (count, names, times) = ReadBack(ms.ToArray());
        Assert.Equal(1, count);
        Assert.Equal(new[] { "MS1+", "MS2+", "TIC", "TIC MS1" }, names);
        Assert.Equal(new[] { 0.10, 0.20, 0.30 }, times.Select(t => Math.Round(t, 2)));
        File.Delete(src);
    }

    // Job: a .wiff batch (two samples; MS and product-ion scans, one MRM, one DAD channel) as HmdConverter calls the
    // converter. It reaches the WIFF reader (SampleExporter) and stops there at the hidden Clearcore2 licence key
    // (StringLookup.GetString: no string resource is shipped); every later step of the reader names hidden strings too.
    [Fact]
    public void ConvertWiffReachesTheWiffReaderAndStopsAtItsHiddenKey()
    {
        string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wiff");
        var sample = new[] { "EXPERIMENT MS Profile + 100 300", "SCAN 0.10 1", "200.00 0", "200.01 50", "200.02 0",
            "EXPERIMENT Product Profile + 50 300", "SCAN 0.15 2 445.1 30", "150.00 0", "150.01 20", "150.02 0",
            "EXPERIMENT MRM Mrm + 0 0", "RANGE MRM 445.1 300.2 t1", "0.1 5", "0.2 7", "DAD", "SPECTRUM 0.1", "254 0.5", "280 0.7" };
        File.WriteAllLines(src, new[] { "#WIFF 1", "SAMPLE one", "SampleID=1" }.Concat(sample).Concat(new[] { "SAMPLE two" }).Concat(sample));
        var converter = new SciexWiffConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        using (var writer = new HmdFileWriter(new MemoryStream(), converter.ConversionOptions, false))
        {
            Assert.Throws<NullReferenceException>(() => converter.Convert(src, writer));
        }
        File.Delete(src);
    }

    // The step of the .wiff job that runs behind the hidden strings: the DAD channel of a sample. The exporter is
    // set up as its constructor does after the licence-key lookup (SetFileWriter with the file writer); it writes the DAD
    // spectra of the open sample as one DAD function.
    [Fact]
    public void WiffDadChannelIsWrittenAsDadSpectra()
    {
        string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wiff");
        File.WriteAllLines(src, new[] { "#WIFF 1", "SAMPLE one", "DAD", "SPECTRUM 0.1", "254 0.5", "280 0.7", "SPECTRUM 0.2", "254 0.6", "280 0.8" });
        var sample = Clearcore2.Data.AnalystDataProvider.AnalystDataProviderFactory.CreateBatch(src, null).GetSample(0);
        var ms = new MemoryStream();
        using (var writer = new HmdFileWriter(ms, new RawDataDefaultConversionOptions(), false))
        {
            var fileWriter = new HmdRawDataWriter(writer);
            var exporter = (SampleExporter)RuntimeHelpers.GetUninitializedObject(typeof(SampleExporter));
            exporter.SetFileWriter(fileWriter);
            exporter.SetDadChannelCount(1);
            AlroliaSampleWriter sampleWriter = fileWriter.CreateSampleWriter(1);
            sampleWriter.BeginExperiment();
            sampleWriter.FlushRecordCache();
            int detectorIndex = 0;
            exporter.WriteDetectorChannels(sample, ref detectorIndex);
            sampleWriter.EndExperiment();
            fileWriter.EndExperiment();
            Assert.Equal(1, detectorIndex);
        }
        var (count, names, times) = ReadBack(ms.ToArray());
        Assert.Equal(new[] { "DAD" }, names);
        Assert.Equal(new[] { 0.1, 0.2 }, times.Select(t => Math.Round(t, 2)));
        File.Delete(src);
    }

    private static MassSpectrum Profile(bool continuum = true)
    {
        // Two Gaussian peaks at 200.05 and 200.45 on a 0.01 m/z grid.
        double[] x = Enumerable.Range(0, 61).Select(i => Math.Round(200.0 + i * 0.01, 4)).ToArray();
        double[] y = x.Select(m => 1000 * Math.Exp(-Math.Pow((m - 200.05) / 0.01, 2)) + 500 * Math.Exp(-Math.Pow((m - 200.45) / 0.01, 2))).ToArray();
        return new MassSpectrum(x, y, continuum);
    }

    // Job: CentroidProcessor centroids a profile spectrum to one point a peak.
    [Fact]
    public void CentroidingGivesOnePointPerPeak()
    {
        var processor = new CentroidProcessor(Profile());
        processor.ProcessSpectrum();
        var (masses, intensities) = processor.GetResultArrays();
        Assert.Equal(new[] { 200.05, 200.45 }, masses.Select(m => Math.Round(m, 2)));
        Assert.True(intensities[0] > intensities[1]);
    }

    [Fact]
    public void CentroidingLeavesCentroidDataAndTinySpectraAlone()
    {
        var centroid = new CentroidProcessor(Profile(continuum: false));
        centroid.ProcessPeaks(1);
        Assert.False(centroid.GetContinuumMode());
        var tiny = new CentroidProcessor(new MassSpectrum(new[] { 1.0, 2.0 }, new[] { 5.0, 6.0 }, true));
        tiny.ProcessPeaks(1);
        Assert.False(tiny.GetContinuumMode());
    }
}
