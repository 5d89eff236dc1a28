/*
 * Checks the mzXML scan path without XML. ArrayLoader decodes big-endian base64 peak text into
 * interleaved m/z and intensity pairs, SpectrumProcessor carries one scan's fields, and
 * DetectorSession writes the scans through a HiveFileConverter into a MemoryStream. Run sets the
 * order: device Start, scan settings Start, add a parameter, ClearItems and SetIndex, add the
 * scans, WriteCounts, wait for the session's running task, then Stop settings and device. The
 * remaining tests call FilterSettings centroiding, the Numpress decoders and decode errors
 * directly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

// The mzXML element and attribute names are hidden strings (EncodedStrings), so a whole file cannot be
// parsed here: these tests begin behind the names, with the steps the scan handlers drive.
public class MzXMLTests
{
    private static string Base64(double[] values, bool bits64, bool zlib)
    {
        // Enumerable.Reverse flips each value's BitConverter bytes, which are little-endian on
        // common hosts, to the big-endian order that Loader sets. Callers pass m/z and intensity
        // pairs one after another, as mzXML peaks store them.
        byte[] bytes = values.SelectMany(v => Enumerable.Reverse(bits64 ? BitConverter.GetBytes(v) : BitConverter.GetBytes((float)v))).ToArray();
        if (zlib)
        {
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal))
                z.Write(bytes, 0, bytes.Length);
            bytes = packed.ToArray();
        }
        return Convert.ToBase64String(bytes);
    }

    // As DetectorHandler.ReadDetector sets a loader from the peaks attributes.
    private static ArrayLoader Loader(bool bits64, bool zlib)
    {
        var loader = new ArrayLoader();
        loader.Options.SetPrecision(bits64 ? ArrayLoader.Precision.Double : ArrayLoader.Precision.Single);
        loader.Options.SetCompression(zlib ? ArrayLoader.Compression.Zlib : ArrayLoader.Compression.None);
        loader.Options.SetByteOrder(ArrayLoader.ByteOrder.BigEndian);
        return loader;
    }

    private static HiveFileConverter Session(MemoryStream output) =>
        new HiveFileConverter("run.mzXML", new HmdFileWriter(output, new RawDataDefaultConversionOptions { FileFormatVersion = 3 }, false), CancellationToken.None, false);

    private static SpectrumProcessor Scan(uint number, ArrayLoader loader, bool? profile, bool keepProfile)
    {
        var scan = new SpectrumProcessor();
        scan.SetNumber(number);
        // The offset is the number plus 10 and the scale is half the number. For scan 2 that gives
        // ScanNumber 12 and RetentionTime 1.0, as asserted later.
        scan.SetOffset(number + 10);
        scan.SetMsLevel(1);
        scan.SetScale(number * 0.5);
        scan.SetPolarity(AlroliaPolarityTypes.Positive);
        scan.SetIsCentroided(profile);
        // A null or false profile flag means no centroiding and no filter. True centroids with
        // FilterSettings(0.1, 0, 0.1, false).
        bool centroid = profile.GetValueOrDefault();
        scan.StartProcessing(loader, centroid, keepProfile, centroid ? new FilterSettings(0.1, 0, 0.1, false) : null);
        return scan;
    }

    // As AlroliaFileReader.ReadFile and the scan handler drive a run: settings, a DetectorSession, the scans, Stop.
    private static HiveFileConverter Run(MemoryStream output, params SpectrumProcessor[] scans)
    {
        var device = Session(output);
        device.Start();
        var settings = device.GetScanSettings(1);
        settings.Start();
        // "X1" under "model" is what GetCommitted().Single().GetDescription() reports after the
        // run.
        ParamHelpers.AddParameter((IItemContainer)settings, "model", "X1");
        settings.ClearItems();
        settings.SetIndex(1);
        var session = new DetectorSession(device, settings, 1, scans.Length, true, false);
        foreach (var scan in scans)
            session.Add(scan);
        session.WriteCounts();
        // Waiting on the running task before the Stop calls lets every added scan be written
        // first.
        session.GetRunningTask().Wait();
        settings.Stop();
        device.Stop();
        return device;
    }

    [Fact]
    public void ConvertRefusesFileFormatVersionOtherThan3()
    {
        var converter = new MzXMLConverter { ConversionOptions = new RawDataDefaultConversionOptions { FileFormatVersion = 2 } };
        // Version 2 is refused by throwing, and no ConversionResult is left behind.
        Assert.Throws<HiveConversionCoreException>(() => converter.Convert("in.mzXML", new MemoryStream()));
        Assert.Null(converter.ConversionResult);
    }

    [Fact]
    public void TwoScansOf32And64BitPeaksAreWrittenInOrder()
    {
        var a = Loader(false, true);
        // Scan 1 holds the 32-bit zlib pairs (100.5, 10) and (200.25, 20), both exact in float.
        a.AppendText(Base64(new[] { 100.5, 10, 200.25, 20 }, false, true), null);
        var b = Loader(true, false);
        string text = Base64(new[] { 300.125, 30 }, true, false);
        // The split at 5 characters is not on a 4-character base64 boundary, so the loader has to
        // join the appended text before decoding.
        b.AppendText(text.Substring(0, 5), null);
        b.AppendText(text.Substring(5), null);
        var output = new MemoryStream();
        var device = Run(output, Scan(1, a, false, false), Scan(2, b, false, false));

        // Spectra land on the channel at index 2, whose id is also 2.
        var channel = device.GetChannels()[2];
        Assert.Equal(2u, channel.GetChannelId());
        Assert.Equal(new[] { 1u, 2u }, channel.Spectra.Keys);
        Assert.Equal(new[] { 100.5, 200.25 }, channel.Spectra[1].Mz);
        Assert.Equal(new[] { 10.0, 20.0 }, channel.Spectra[1].Intensity);
        Assert.Equal(new[] { 300.125 }, channel.Spectra[2].Mz);
        Assert.Equal(12u, channel.Spectra[2].ScanNumber);
        Assert.Equal(1.0, channel.Spectra[2].RetentionTime);
        Assert.Equal(1, device.GetSettings()[1].DetectorCount);
        Assert.Equal("X1", device.GetSettings()[1].GetCommitted().Single().GetDescription());
        Assert.True(output.Length > 0);
    }

    [Fact]
    public void ProfileScanIsCentroidedAndKeptOnlyWhenAsked()
    {
        double[] mz = Enumerable.Range(0, 9).Select(i => 500 + i * 0.01).ToArray();
        double[] intensity = { 0, 1, 4, 9, 16, 9, 4, 1, 0 };
        string text = Base64(mz.Zip(intensity, (m, y) => new[] { m, y }).SelectMany(p => p).ToArray(), true, true);
        // Each scan gets its own loader, because a loader holds the text appended to it.
        ArrayLoader Load() { var l = Loader(true, true); l.AppendText(text, null); return l; }

        // Both scans are profile and centroided, but only scan 1 asks to keep its profile.
        var device = Run(new MemoryStream(), Scan(1, Load(), true, true), Scan(2, Load(), true, false));

        var spectra = device.GetChannels()[2].Spectra;
        Assert.Equal(500.04, Assert.Single(spectra[1].Mz), 6);
        // The centroid's intensity is the apex value of 16.
        Assert.Equal(16.0, spectra[1].Intensity[0]);
        // Scan 1 keeps the original nine m/z values beside its centroid.
        Assert.Equal(mz, spectra[1].RawMz);
        Assert.Null(spectra[2].RawMz);
        // Scan 2 drops its raw m/z but still records that it was a profile scan.
        Assert.True(spectra[2].WasProfile);
    }

    [Fact]
    public void FilterSettingsSplitsRegionsAndDropsPointsAtThreshold()
    {
        // Gaps larger than 0.1 split the points into three regions: 10.0–10.1, 20.0–20.2 and 30.0.
        // The middle region gives two peaks (8 and 4), and the lone point at 30.0 with intensity 1
        // gives none, so three peaks remain.
        var solver = new FilterSettings(0.1, 1, 0.1, false);
        double[] xs = { 10.0, 10.05, 10.1, 20.0, 20.05, 20.1, 20.15, 20.2, 30.0 };
        double[] ys = { 2, 6, 2, 3, 8, 2, 4, 2, 1 };
        solver.SolveCurve(xs, ys, out var px, out var py);
        Assert.Equal(new[] { 6.0, 8.0, 4.0 }, py);
        Assert.Equal(10.05, px[0], 6);
        Assert.InRange(px[1], 20.04, 20.06);
        Assert.Equal(3, px.Count);
    }

    [Fact]
    public void NumpressDecoders()
    {
        // Gives a double's eight bytes in big-endian order, used as the Numpress fixed-point
        // header.
        byte[] fixedPoint(double f) => Enumerable.Reverse(BitConverter.GetBytes(f)).ToArray();
        // With fixed point 100, the stored ints 100 and 200 decode to 1.0 and 2.0. The third value
        // follows from linear prediction, 2 × 2.0 − 1.0 = 3.0, plus the residual in the trailing
        // byte.
        var linear = fixedPoint(100).Concat(BitConverter.GetBytes(100)).Concat(BitConverter.GetBytes(200)).Concat(new byte[] { 0x80 }).ToArray();
        // A single slof value round(ln 2 × 1000) = 693 with fixed point 1000 decodes as exp(0.693)
        // − 1 ≈ 0.9997, which matches 1.0 to three places.
        var slof = fixedPoint(1000).Concat(BitConverter.GetBytes((ushort)Math.Round(Math.Log(2) * 1000))).ToArray();
        var loader = new ArrayLoader();
        loader.Options.SetDataKind(ArrayLoader.DataKind.NumpressLinear);
        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, (double[])loader.DecodeBase64(Convert.ToBase64String(linear)));
        loader.Options.SetDataKind(ArrayLoader.DataKind.NumpressPic);
        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, (double[])loader.DecodeBase64(Convert.ToBase64String(new byte[] { 0x71, 0x72, 0x73 })));
        loader.Options.SetDataKind(ArrayLoader.DataKind.NumpressSlof);
        Assert.Equal(1.0, ((double[])loader.DecodeBase64(Convert.ToBase64String(slof)))[0], 3);
    }

    [Fact]
    public void DecodeErrors()
    {
        var loader = Loader(false, true);
        // Invalid base64 text raises FormatException.
        Assert.Throws<FormatException>(() => loader.DecodeBase64("not base64!"));
        // Valid base64 whose four bytes are not a zlib stream raises InvalidDataException.
        Assert.Throws<InvalidDataException>(() => loader.DecodeBase64(Convert.ToBase64String(new byte[] { 1, 2, 3, 4 })));
        loader = new ArrayLoader();
        loader.Options.SetDataKind(ArrayLoader.DataKind.NumpressLinear);
        // Numpress linear rejects fourteen zero bytes, and Numpress pic rejects the single byte
        // below.
        Assert.Throws<InvalidDataException>(() => loader.DecodeBase64(Convert.ToBase64String(new byte[14])));
        loader.Options.SetDataKind(ArrayLoader.DataKind.NumpressPic);
        Assert.Throws<InvalidDataException>(() => loader.DecodeBase64(Convert.ToBase64String(new byte[] { 0x30 })));
    }
}
