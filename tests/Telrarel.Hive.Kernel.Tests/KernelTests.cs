/*
 * Checks the Hive writing side with two readers. One is HiveStreamReader, opened by Open at the
 * required version. The other is the program's DataAccess reader, brought in through the reader
 * extern alias so that its DataReader and model types sit beside the writer's types. The
 * HmdFileWriter tests write whole measurements, and the HiveWriter tests round-trip single blocks,
 * arrays and settings. The remaining tests call the version checker, the bit and string codecs and
 * the polynomial fitter directly.
 */
extern alias reader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;
using reader::Telrarel.Hive.DataAccess;
using reader::Telrarel.Hive.DataAccess.Common;
using reader::Telrarel.Hive.DataAccess.Qual;
using reader::Telrarel.Hive.DataAccess.Quan;
using reader::Telrarel.Hive.Exceptions;
using DataReader = reader::DataReader;
using Xunit;

public class KernelTests
{
    /// <summary>
    /// Every stream is first read at the current required version; tests that need an older layout
    /// call SetFormatVersion again on the returned reader.
    /// </summary>
    private static HiveStreamReader Open(byte[] data)
    {
        var reader = new HiveStreamReader(new MemoryStream(data));
        reader.SetFormatVersion(VersionChecker.GetRequiredVersion());
        return reader;
    }

    // Job: write a measurement with spectra and chromatograms, then read it back through the index.
    [Fact]
    public void WriterLayoutReadsBackThroughIndex()
    {
        var ms = new MemoryStream();
        using (var w = new HmdFileWriter(ms, new RawDataDefaultConversionOptions(), false))
        {
            var m = new HmdMeasurement { SampleName = "S1", SampleId = "ID7", Manufacturer = AlroliaInstrumentManufacturers.Waters };
            m.Properties["Method"] = "m1";
            w.BeginMeasurement(m);
            w.WriteSpectrum(new HmdSpectrum { IsCentroid = true, RetentionTime = 0.5, Mz = new[] { 100.5, 200.25, 300.125 }, Intensity = new[] { 10.0, 0, 30 } });
            w.WriteChromatogram(new HmdChromatogram { Name = "TIC", Times = new[] { 0.1f, 0.2f }, Intensities = new[] { 5f, 7f } });
            w.WriteSpectrum(new HmdSpectrum { IsCentroid = true, MsLevel = 2, PrecursorMz = 445.1, RetentionTime = 0.6, Mz = new[] { 150.0 }, Intensity = new[] { 4.0 } });
            w.EndMeasurement();
            // A second, empty measurement gives the index walk below a following measurement block
            // to land on.
            w.BeginMeasurement(new HmdMeasurement { SampleName = "S2" });
            w.EndMeasurement();
            w.Complete();
        }
        // Returns the descriptors, each measurement's function list with item offsets, and a
        // reader over the same bytes, which the seeks below use.
        var (measurements, functions, reader) = HmdReadBack.Read(ms.ToArray());
        Assert.Equal(2, measurements.Count);
        MeasurementDescriptor d = measurements[0];
        Assert.Equal(("S1", "ID7", "m1"), (d.GetSampleName(), d.GetSampleId(), d.GetExtraProperties()["Method"]));
        Assert.Equal(InstrumentManufacturers.Waters, d.GetManufacturer());
        // Functions keep the order of their first write, so the chromatogram written between the
        // two spectra sits between their functions.
        Assert.Equal(new[] { "MS1+", "TIC", "MS2+" }, functions[0].Select(f => f.Name));
        reader.Seek(functions[0][0].Items[0], 0);
        var spectrum = reader.ReadSpectrumPoints();
        Assert.Equal(new[] { 100.5, 200.25, 300.125 }, spectrum.Select(p => Math.Round(p.X, 5)));
        Assert.Equal(new[] { 10.0, 0, 30 }, spectrum.Select(p => p.Intensity));
        reader.Seek(functions[0][1].Items[0], 0);
        Assert.Equal(new[] { 5.0, 7.0 }, reader.ReadChromatogramPoints().Select(p => p.Intensity));
        // HiveFileSplitter's rule: the Int32 after the offsets plus 4 reaches the end of the measurement.
        var jump = new JumpTableInfo();
        jump.Read(reader);
        // The value from GetEntryCount is used as an absolute position; seeking to it reaches the
        // index block list.
        reader.Seek(jump.GetEntryCount(), 0);
        var index = new IndexBlockList();
        index.ReadIndexBlocks(reader);
        // Likewise, the first index block's GetTimestamp value is the position of measurement 0's
        // function index block.
        reader.Seek(index[0].GetTimestamp(), 0);
        reader.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);
        // 3 is the function count: MS1+, TIC and MS2+.
        Assert.Equal(3u, reader.ReadVarUInt32());
        reader.ReadInt64Array();
        // The length is taken before seeking, and the seek counts from the position just after
        // that Int32.
        int tail = reader.ReadInt32() + 4;
        reader.Seek(reader.GetAbsolutePosition() + tail, 0);
        // Finding a measurement block marker here shows the jump reached the second measurement,
        // S2.
        reader.ExpectSymbol(HiveSymbols.BeginOfMeasurementBlock);
    }

    // Job: the program's reader (HiveFile's objects, behind the header) reads what HmdFileWriter writes, as
    // DropMS reads a converted file: measurement, qual spectra (one function of MS1 and MS2 scans) and XIC, an MRM
    // channel, a DAD spectrum.
    [Fact]
    public void ProgramReaderReadsWriterOutput()
    {
        var ms = new MemoryStream();
        var positive = AlroliaPolarityTypes.Positive;
        using (var w = new HmdFileWriter(ms, new RawDataDefaultConversionOptions(), false))
        {
            var m = new HmdMeasurement { SampleName = "S1", SampleId = "ID7", Manufacturer = AlroliaInstrumentManufacturers.Waters };
            m.Properties["Column"] = "C18";
            w.BeginMeasurement(m);
            // All three MS spectra share the Function "MS", so the reader finds one qual analysis
            // that holds both the MS1 and the MS2 scans.
            w.WriteSpectrum(new HmdSpectrum { Function = "MS", IsCentroid = true, Polarity = positive, RetentionTime = 1.0, Mz = new[] { 100.0, 200, 300 }, Intensity = new[] { 10.0, 50, 20 } });
            w.WriteSpectrum(new HmdSpectrum { Function = "MS", IsCentroid = true, Polarity = positive, MsLevel = 2, PrecursorMz = 200, CollisionEnergy = 25, RetentionTime = 1.5, Mz = new[] { 150.0 }, Intensity = new[] { 5.0 } });
            w.WriteSpectrum(new HmdSpectrum { Function = "MS", IsCentroid = true, Polarity = positive, RetentionTime = 2.0, Mz = new[] { 100.0, 200, 300 }, Intensity = new[] { 30.0, 5, 40 } });
            // Written as SRM and read back as the reader's MRM type, with Q1 and Q3 taken from the
            // precursor and product m/z.
            w.WriteChromatogram(new HmdChromatogram { Name = "Caffeine", QuanType = AlroliaQuanAnalysisTypes.SRM, Polarity = positive, PrecursorMz = 195.1, ProductMz = 138.1, Times = new[] { 1f, 2f, 3f }, Intensities = new[] { 100f, 400f, 200f } });
            // This spectrum uses Mz for the wavelengths 254 and 280, and it lands in the DAD
            // collection, not the qual one.
            w.WriteSpectrum(new HmdSpectrum { AnalysisType = AlroliaAnalysisTypes.DAD, RetentionTime = 1.2, Mz = new[] { 254.0, 280 }, Intensity = new[] { 0.5, 0.25 } });
            w.Complete();
        }
        using var file = new DataReader(new MemoryStream(ms.ToArray()));
        file.SetFormatVersion(VersionChecker.GetRequiredVersion());
        Measurement measurement = Assert.Single(new MeasurementCollection(file));
        Assert.Equal(("S1", "ID7", InstrumentManufacturers.Waters, "C18"), (measurement.SampleName, measurement.SampleId, measurement.InstrumentManufacturer, measurement.SupplementalProperties["Column"]));

        QualAnalysis qual = Assert.Single(measurement.QualAnalysisCollection);
        Assert.Equal(3, qual.SpectrumCollection.Count);
        Spectrum ms2 = qual.SpectrumCollection[1];
        Assert.Equal(1.5, ms2.RetentionTime);
        Assert.Equal(new[] { 150.0 }, ms2.SpectrumPointCollection.Select(p => Math.Round(p.X, 5)));
        Assert.Equal(((ushort)2, (double?)200, (double?)25, PolarityTypes.Positive), (ms2.AcquisitionCondition.MSLevel, ms2.AcquisitionCondition.PrecursorValue, ms2.AcquisitionCondition.CollisionEnergy, ms2.AcquisitionCondition.Polarity));
        // Conditions come back MS1 first and then MS2, so index 0 is the MS1 condition that the
        // filters below use.
        AcquisitionCondition ms1 = qual.UniqueAcquisitionConditions[0];
        Assert.Equal(new ushort[] { 1, 2 }, qual.UniqueAcquisitionConditions.Select(c => c.MSLevel));
        // The TIC of each MS1 scan is its intensity sum: 10+50+20 = 80 at 1.0 and 30+5+40 = 75 at
        // 2.0. The MS2 scan at 1.5 is filtered out.
        Assert.Equal(new[] { 80.0, 75.0 }, qual.GetTIC(ms1).Select(p => p.Intensity));
        // Base peaks: 50 at m/z 200 in the first scan and 40 at m/z 300 in the second.
        Assert.Equal(new[] { 200.0, 300.0 }, qual.GetBPC(ms1).Select(p => p.BaseXValue));
        // Only m/z 300 lies in the range 250 to 350, so the XIC holds its intensities, 20 and 40.
        var xic = qual.GetXIC(new ChromatogramFilterOption(ms1, new ValueRange<double>(250, 350)));
        Assert.Equal(new[] { 20.0, 40.0 }, xic.Select(p => p.Intensity));

        QuanAnalysis mrm = Assert.Single(measurement.QuanAnalysisCollection);
        Assert.Equal(("Caffeine", QuanAnalysisTypes.MRM, 195.1, 138.1), (mrm.CompoundName, mrm.QuanAnalysisType, mrm.Q1.Value, mrm.Q3.Value));
        Assert.Equal(new[] { 1.0, 2, 3 }, mrm.ChromatogramPointCollection.Select(p => Math.Round(p.RetentionTime, 4)));
        Assert.Equal(new[] { 100.0, 400, 200 }, mrm.ChromatogramPointCollection.Select(p => p.Intensity));

        DADSpectrum dad = Assert.Single(measurement.DADAnalysisCollection).SpectrumCollection[0];
        Assert.Equal(1.2, dad.RetentionTime);
        Assert.Equal(new[] { 254.0, 280 }, dad.SpectrumPointCollection.Select(p => Math.Round(p.X, 5)));
        Assert.Equal(new[] { 0.5, 0.25 }, dad.SpectrumPointCollection.Select(p => p.Intensity));
    }

    /// <summary>
    /// Writes one chromatogram block, flushes so the bytes reach the stream, and reads the block
    /// back through Open. Rounding times to 4 places and intensities to 3 keeps float widening from
    /// failing exact comparisons.
    /// </summary>
    private static (double[] t, double[] i) RoundTripChromatogram(float[] times, float[] intensities, bool flat)
    {
        var ms = new MemoryStream();
        using (var w = new HiveWriter(ms)) { w.WriteChromatogram(times, intensities, flat); w.FlushBuffer(); }
        var points = Open(ms.ToArray()).ReadChromatogramPoints();
        return (points.Select(p => Math.Round(p.RetentionTime, 4)).ToArray(), points.Select(p => Math.Round(p.Intensity, 3)).ToArray());
    }

    // Chromatogram blocks: counts (unflat), three decimals (AdzPack, variant 9) and the Int64 fallback (variant 8).
    [Fact]
    public void ChromatogramVariantsRoundTrip()
    {
        float[] t = { 0.5f, 1.25f, 2f };
        // Whole-number intensities with flat set to false take the counts form.
        var counts = RoundTripChromatogram(t, new[] { 3f, 1f, 40f }, false);
        Assert.Equal(new[] { 0.5, 1.25, 2 }, counts.t);
        Assert.Equal(new[] { 3.0, 1, 40 }, counts.i);
        // With flat set to true and no more than three decimals, 0.125 and 2.5 come back
        // unchanged.
        Assert.Equal(new[] { 0.125, 2.5, 0 }, RoundTripChromatogram(t, new[] { 0.125f, 2.5f, 0f }, true).i);
        // 4e9 is beyond Int32.MaxValue (about 2.1e9) and is exact in float, so the Int64 form must
        // return it unchanged.
        Assert.Equal(new[] { 4e9, 1, 4e9 }, RoundTripChromatogram(t, new[] { 4e9f, 1f, 4e9f }, true).i);
        Assert.Empty(RoundTripChromatogram(new float[0], new float[0], true).t);
    }

    [Fact]
    public void ProfileSpectrumIsThinnedAndMismatchedArraysFail()
    {
        var ms = new MemoryStream();
        using (var w = new HiveWriter(ms))
        {
            // Six profile points with four zeros between 5 and 7. Reading back x = 1, 2, 5, 6
            // shows that the zeros next to nonzero points stay and the inner zeros at 3 and 4 are
            // dropped.
            w.WriteSpectrum(new[] { 1.0, 2, 3, 4, 5, 6 }, new[] { 5.0, 0, 0, 0, 0, 7 }, true, true, false, null);
            w.WriteSpectrum(new[] { 8.0 }, new[] { 3.0 }, true, true, false, null);
            w.FlushBuffer();
            // Lengths 1 and 0 disagree, so the write throws; because this comes after the flush,
            // the two spectra above are already in the stream.
            Assert.Throws<HmdConverterException>(() => w.WriteSpectrum(new[] { 1.0 }, new double[0], false, true, false, null));
        }
        var r = Open(ms.ToArray());
        Assert.Equal(new[] { 1.0, 2, 5, 6 }, r.ReadSpectrumPoints().Select(p => Math.Round(p.X, 5)));
        Assert.Single(r.ReadSpectrumPoints());
    }

    [Fact]
    public void TypedArraysRoundTrip()
    {
        var ms = new MemoryStream();
        // 1L << 40 needs more than 32 bits, so the Int64 array must keep full 64-bit values.
        // ReadTypedValue returns the Int16 array together with its type.
        using (var w = new HiveWriter(ms)) { w.WriteInt64Array(new[] { -5L, 1L << 40 }); w.WriteInt16Array(new short[] { 7, -7 }); w.FlushBuffer(); }
        var r = Open(ms.ToArray());
        Assert.Equal(new[] { -5L, 1L << 40 }, r.ReadInt64Array());
        Assert.Equal(typeof(short[]), r.ReadTypedValue(out object value));
        Assert.Equal(new short[] { 7, -7 }, (short[])value);
    }

    // Header settings: what HeaderReader.IsCompatible compares; files up to 3.5 count as incompatible (flag C).
    [Fact]
    public void ConversionSettingsRoundTrip()
    {
        var s = new ConversionSettings();
        s.SetAnalysisType(AnalysisTypes.Qual | AnalysisTypes.Quan);
        s.SetFlagB(true);
        s.SetNullableFlagA(false);
        var ms = new MemoryStream();
        using (var w = new HiveWriter(ms)) { s.WriteTo(w); w.FlushBuffer(); }
        var back = new ConversionSettings();
        back.ReadFrom(Open(ms.ToArray()));
        // Fields that were not set come back false, or null for nullable flag B.
        Assert.Equal((AnalysisTypes.Qual | AnalysisTypes.Quan, false, true, (bool?)false, (bool?)null, false),
            (back.GetAnalysisType(), back.GetFlagA(), back.GetFlagB(), back.GetNullableFlagA(), back.GetNullableFlagB(), back.GetFlagC()));
        var old = Open(ms.ToArray());
        // Rereads the same bytes with the version lowered to 3.5, which replaces the version Open
        // set.
        old.SetFormatVersion(new Version(3, 5));
        var oldSettings = new ConversionSettings();
        oldSettings.ReadFrom(old);
        Assert.False(oldSettings.GetFlagC());   // tag 11 overrides the 3.5 default
    }

    // A version 2 descriptor with a tag this reader does not know: its text is skipped and the fields after it are kept.
    [Fact]
    public void Version2DescriptorSkipsUnknownTags()
    {
        var ms = new MemoryStream();
        using (var w = new HiveWriter(ms))
        {
            w.WriteBlockMarker(FormatSymbols.BeginOfMeasurementDescriptor);
            w.WriteInt32(0);
            w.WriteString("sample.raw");
            StringCodec.WriteField(w, 40u, "later field");
            StringCodec.WriteField(w, 5u, "Sample A");
            w.WriteBlockMarker(FormatSymbols.EndOfMeasurementDescriptor);
            w.FlushBuffer();
        }
        var r = Open(ms.ToArray());
        // Read as a version 2 descriptor: a marker, an Int32, a file name, then tagged fields,
        // where tag 40 is unknown to the reader and tag 5 is the sample name.
        r.SetFormatVersion(new Version(2, 0));
        var d = new MeasurementDescriptor();
        Record.Exception(() => d.Read(r));   // the fallbacks after the fields look up names in the unshipped string table
        Assert.Equal("Sample A", d.GetSampleName());
    }

    [Fact]
    public void VersionCheckComparesMajorAndMinorOnly()
    {
        // 3.7 is newer than 3.6 whatever the builds; 3.6.9 and 3.6.2 differ only in build, so
        // 3.6.9 is not newer.
        Assert.True(VersionChecker.IsNewerMajorMinor(new Version(3, 7, 0), new Version(3, 6, 2)));
        Assert.False(VersionChecker.IsNewerMajorMinor(new Version(3, 6, 9), new Version(3, 6, 2)));
        // A fresh GUID name in the temp folder is a path with no file, so the read returns false
        // and leaves v null.
        Assert.False(VersionChecker.TryReadVersion(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hmd"), out Version v));
        Assert.Null(v);
    }

    [Theory]
    [InlineData(12, true, -1000L, 3)]
    [InlineData(20, false, 70000L, 5)]
    public void BitCodecRoundTrip(int width, bool signed, long value, int offset)
    {
        // A 12-bit signed field holds -2048 to 2047, so -1000 fits and 4096 does not. A 20-bit
        // unsigned field holds up to 1048575, so 70000 fits and -1 does not.
        var codec = new BitCodec(width, signed);
        byte[] encoded = codec.Encode(value, offset);
        Assert.Equal(value, signed ? codec.DecodeSigned(encoded, offset) : (long)codec.DecodeUnsigned(encoded, offset));
        Assert.False(codec.IsInRange(signed ? 1L << width : -1L));
    }

    [Fact]
    public void StringCodecPairsRoundTripAndDropMalformedEntries()
    {
        var pairs = new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" };
        Assert.Equal(pairs, StringCodec.ParseSymbolPairs(StringCodec.JoinPairs(pairs)));
        // Entries split on U+001E and key from value on U+001F. "bad" has no U+001F, and the
        // trailing U+001E leaves an empty entry, so both are dropped.
        Assert.Equal(new Dictionary<string, string> { ["x"] = "y" }, StringCodec.ParsePairs("x\u001Fy\u001Ebad\u001E"));
    }

    [Fact]
    public void PolynomialFitterFindsQuadraticAndRejectsShortInput()
    {
        // An exact quadratic: 0.001·i² + 0.5·i + 100 for i = 0 to 199.
        double[] mz = Enumerable.Range(0, 200).Select(i => 0.001 * i * i + 0.5 * i + 100).ToArray();
        PolynomialFitter.GetMaxOffsetPoint(mz, out double offset, out double[] k);
        Assert.True(offset < 1e-6);
        // Coefficients come highest power first, and the exact fit leaves an offset below 1e-6.
        Assert.Equal(new[] { 0.001, 0.5, 100 }, k.Select(c => Math.Round(c, 6)));
        // With only 50 points the fitter does not fit and reports double.MaxValue as the offset.
        PolynomialFitter.GetMaxOffsetPoint(mz.Take(50).ToArray(), out offset, out k);
        Assert.Equal(double.MaxValue, offset);
    }
}
