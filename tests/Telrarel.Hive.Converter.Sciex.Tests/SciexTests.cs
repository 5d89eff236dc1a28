using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clearcore2.Data;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;
using Xunit;

public class SciexTests
{
    /// <summary>Function names of the first measurement of a header-less .hmd stream, and the measurement count.</summary>
    private static (int Count, List<string> Names) ReadBack(byte[] data)
    {
        var reader = new HiveStreamReader(new MemoryStream(data));
        reader.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var jump = new JumpTableInfo();
        jump.Read(reader);
        reader.Seek(jump.GetEntryCount(), 0);
        var index = new IndexBlockList();
        index.ReadIndexBlocks(reader);
        reader.Seek(index[0].GetTimestamp(), 0);
        reader.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
        long section = reader.GetAbsolutePosition();
        reader.ReadVarUInt32();
        var names = new List<string>();
        foreach (long f in reader.ReadInt64Array())
        {
            reader.Seek(section + f, 0);
            reader.ExpectSymbol(HiveSymbols.BeginOfFunctionDescription);
            names.Add(reader.ReadString());
        }
        return (index.BlockCount(), names);
    }

    // Job: a .wiff2 file whose two experiments (MS1 and product ion) are merged by retention time, one sample.
    [Fact]
    public void ConvertWiff2MergesExperimentsByRetentionTime()
    {
        string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wiff2");
        File.WriteAllText(src, string.Join("\n", "#WIFF2 1", "SAMPLE s1 Sample One", "USER=anna", "START=2024-05-01T10:00:00Z",
            "EXPERIMENT e1 TOFMS 1 + 1", "SPECTRUM 0.10", "100 10", "SPECTRUM 0.30", "100 30",
            "EXPERIMENT e2 TOFMSMS 2 + 1", "SPECTRUM 0.20 445.1 35 0.5 0.5", "150 5"));
        var ms = new MemoryStream();
        var converter = new SciexWiffConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        using (var writer = new HmdFileWriter(ms, converter.ConversionOptions, false))
        {
            converter.Convert(src, writer);
        }
        var (count, names) = ReadBack(ms.ToArray());
        Assert.Equal(1, count);
        Assert.Equal(new[] { "MS1+", "MS2+", "TIC", "TIC MS1" }, names);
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
