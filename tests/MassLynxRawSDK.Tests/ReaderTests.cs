/*
 * Builds a throwaway text raw folder with WriteRaw and checks the MassLynxRawSDK readers against
 * it. The checks cover function and acquisition details, the three ReadScan overloads, TIC, BPI,
 * mass and MRM chromatograms, the analog channel, centroiding and combining, and how failing
 * return codes become MassLynxException. Each test opens its own folder and builds the other
 * readers and the processor on its info reader.
 */
using System;
using System.IO;
using MassLynxRawSDK;
using Xunit;

public class ReaderTests
{
    // Function 0: MS ES+ continuum, 3 scans; function 1: MRM ES-, 2 transitions; one analog channel.
    internal static string WriteRaw(string text = null)
    {
        // A GUID in the name gives each call its own folder, so no two tests share or overwrite
        // data.
        var dir = Path.Combine(Path.GetTempPath(), "ml" + Guid.NewGuid().ToString("N") + ".raw");
        Directory.CreateDirectory(dir);
        // Each scan line gives a retention time, a point count, and then that many m/z-intensity
        // pairs (5, 3 and 2 here); passing text replaces this default with malformed input.
        File.WriteAllText(Path.Combine(dir, "MassLynxRaw.txt"), text ??
            "acquisition 1\nheader 301 Sample A\n" +
            "function 200 108 1 50 1000\n" +
            "scan 0.5 5 100 0 100.1 10 100.2 30 100.3 10 100.4 0\nflags 0 1 2 1 0\nitem 400 12.5\n" +
            "scan 1.0 3 100.2 5 200 7 300 9\n" +
            "scan 1.5 2 100.2 1 200 3\n" +
            "function 209 109 0 0 0\nmrm 500.3 200.1\nmrm 600.4 300.2\n" +
            "scan 0.7 2 500.3 11 600.4 22\nscan 1.2 2 500.3 33 600.4 44\n" +
            "channel mAU UV detector 254 nm\npoint 0.1 5\npoint 0.2 6\n");
        return dir;
    }

    [Fact]
    public void InfoReaderReadsFileAndFunctionInformation()
    {
        using var info = new MassLynxRawInfoReader(WriteRaw());
        Assert.Equal(2, info.GetFunctionCount());
        Assert.Equal(MassLynxFunctionType.MS, info.GetFunctionType(0));
        Assert.Equal(MassLynxFunctionType.MRM, info.GetFunctionType(1));
        Assert.Equal(MassLynxIonMode.ES_NEG, info.GetIonMode(1));
        Assert.Equal("MRM", info.GetFunctionTypeString(MassLynxFunctionType.MRM));
        Assert.Equal("ES+", info.GetIonModeString(MassLynxIonMode.ES_POS));
        Assert.Equal(3, info.GetScansInFunction(0));
        Assert.Equal(2, info.GetMRMCount(1));
        Assert.True(info.IsContinuum(0));
        Assert.False(info.IsContinuum(1));
        Assert.Equal(MassLynxAcquisitionType.MSE, info.GetAcquisitionType());
        float lo = 0, hi = 0, start = 0, end = 0;
        info.GetAcquisitionMassRange(0, ref lo, ref hi);
        info.GetAcquisitionTimeRange(0, ref start, ref end);
        // The time range runs from the first to the last scan time of function 0, 0.5 to 1.5.
        Assert.Equal((50f, 1000f, 0.5f, 1.5f), (lo, hi, start, end));
        // Scan indices are zero-based, so index 1 is the second scan, at 1.0 minutes.
        Assert.Equal(1.0f, info.GetRetentionTime(0, 1));
    }

    [Fact]
    public void ScanReaderReadsPlainFlaggedAndDaughterScans()
    {
        using var info = new MassLynxRawInfoReader(WriteRaw());
        using var scans = new MassLynxRawScanReader(info);
        scans.ReadScan(0, 1, out float[] m, out float[] i);
        Assert.Equal(new[] { 100.2f, 200f, 300f }, m);
        Assert.Equal(new[] { 5f, 7f, 9f }, i);
        scans.ReadScan(0, 0, out m, out i, out byte[] flags);
        Assert.Equal(new byte[] { 0, 1, 2, 1, 0 }, flags);
        // On the MRM function this overload yields the precursor and product masses of the two mrm
        // lines.
        scans.ReadScan(1, 0, out float[] precursors, out _, out float[] products);
        Assert.Equal(new[] { 500.3f, 600.4f }, precursors);
        Assert.Equal(new[] { 200.1f, 300.2f }, products);
    }

    [Fact]
    public void ChromatogramReaderReadsTicBpiMassAndMrmTraces()
    {
        using var info = new MassLynxRawInfoReader(WriteRaw());
        using var chrom = new MassLynxRawChromatogramReader(info);
        float[] t = null, i = null;
        chrom.ReadTICChromatogram(0, ref t, ref i);
        Assert.Equal(new[] { 0.5f, 1.0f, 1.5f }, t);
        // TIC sums each scan: 0+10+30+10+0 = 50, 5+7+9 = 21 and 1+3 = 4; the BPI below takes each
        // scan's largest intensity, 30, 9 and 3.
        Assert.Equal(new[] { 50f, 21f, 4f }, i);
        chrom.ReadBPIChromatogram(0, ref t, ref i);
        Assert.Equal(new[] { 30f, 9f, 3f }, i);
        // Scans 1 and 2 each contribute only their 100.2 point, with intensities 5 and 1.
        chrom.ReadMassChromatogram(0, 100.2f, ref t, ref i, 0.25f, false);
        Assert.Equal(new[] { 50f, 5f, 1f }, i);   // 100.1..100.3 lie in the window in scan 0
        // Transition 1 is the second mrm line, with intensities 22 and 44; only two transitions
        // exist, so index 2 throws.
        chrom.ReadMRMChromatogram(1, 1, ref t, ref i);
        Assert.Equal(new[] { 0.7f, 1.2f }, t);
        Assert.Equal(new[] { 22f, 44f }, i);
        Assert.Throws<MassLynxException>(() => chrom.ReadMRMChromatogram(1, 2, ref t, ref i));
    }

    [Fact]
    public void AnalogReaderReadsChannels()
    {
        using var info = new MassLynxRawInfoReader(WriteRaw());
        using var analog = new MassLynxRawAnalogReader(info);
        Assert.Equal(1, analog.GetChannelCount());
        Assert.Equal("UV detector 254 nm", analog.GetChannelDescription(0));
        Assert.Equal("mAU", analog.GetChannelUnits(0));
        float[] t = null, i = null;
        analog.ReadChannel(0, ref t, ref i);
        Assert.Equal(new[] { 0.1f, 0.2f }, t);
        Assert.Equal(new[] { 5f, 6f }, i);
    }

    [Fact]
    public void ScanProcessorCentroidsAndCombinesScans()
    {
        using var info = new MassLynxRawInfoReader(WriteRaw());
        using var scans = new MassLynxRawScanReader(info);
        using var processor = new MassLynxScanProcessor();
        processor.SetRawData(scans);
        float[] m = null, i = null;
        // The 10-30-10 profile becomes one peak whose intensity, 50, is the sum of those points,
        // centred on 100.2.
        processor.Load(0, 0).Centroid().GetScan(ref m, ref i);
        Assert.Equal(new[] { 50f }, i);
        Assert.Equal(100.2f, m[0], 3);
        // Intensities at shared masses add: 5+1 = 6 at 100.2 and 7+3 = 10 at 200, while 300 keeps
        // scan 1's 9.
        processor.Combine(0, new[] { 1, 2 }).GetScan(ref m, ref i);
        Assert.Equal(new[] { 100.2f, 200f, 300f }, m);
        Assert.Equal(new[] { 6f, 10f, 9f }, i);
    }

    [Fact]
    public void ReturnCodesBecomeMassLynxExceptions()
    {
        var missing = Path.Combine(Path.GetTempPath(), "missing" + Guid.NewGuid().ToString("N"));
        var ex = Assert.Throws<MassLynxException>(() => new MassLynxRawInfoReader(missing));
        Assert.Equal(2, ex.Code);
        Assert.False(string.IsNullOrEmpty(ex.Message));
        using var info = new MassLynxRawInfoReader(WriteRaw());
        Assert.Throws<MassLynxException>(() => info.GetScansInFunction(5));
        // With false as its second argument, CheckReturnCode returns false instead of throwing,
        // yet it still records the code for GetLastCode.
        Assert.False(info.CheckReturnCode(4, false));
        Assert.Equal(4, info.GetLastCode());
        Assert.Throws<MassLynxException>(() => new MassLynxRawInfoReader(WriteRaw("bogus line\n")));
    }
}
