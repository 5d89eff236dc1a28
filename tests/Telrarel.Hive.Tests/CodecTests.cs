/*
 * Builds small byte streams through ReaderOf. ReaderOf runs a write callback on an
 * AnnotationWriter over a MemoryStream, rewinds the stream, and opens a DataReader at
 * HiveFileBuilder.Version or at a given version. The tests then read the values back in the order
 * they were written. The other tests call IntegerCodec, UInt12 and VersionHelper directly.
 */
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.Exceptions;
using Xunit;

/// <summary>
/// The encodings the reading jobs rest on: bit-packed integers, typed values, Zstd blocks and
/// tagged descriptor fields.
/// </summary>
public class CodecTests
{
    private static DataReader ReaderOf(Action<AnnotationWriter> write, Version version = null)
    {
        var stream = new MemoryStream();
        write(new AnnotationWriter(stream));
        // Writing leaves the position at the end; without the rewind, the reader would start past
        // the data.
        stream.Position = 0;
        var reader = new DataReader(stream);
        reader.SetFormatVersion(version ?? HiveFileBuilder.Version);
        return reader;
    }

    [Theory]
    [InlineData(12, false, 4, 4095L)]
    [InlineData(18, true, 6, -131071L)]
    public void IntegerCodecRoundTrips(int bits, bool signed, int offset, long value)
    {
        // Both cases sit at the edges: 4095 is the largest 12-bit unsigned value, and -131071 is
        // one above the smallest 18-bit signed value, -131072.
        var codec = new IntegerCodec(bits, signed);
        Assert.Equal(value, codec.DecodeInt64(codec.Encode(value, offset), offset));
    }

    [Fact]
    public void IntegerCodecClampsAndUInt12Rejects()
    {
        var codec = new IntegerCodec(4, false);
        // A 4-bit unsigned field tops out at 15, so 20 comes back as 15 rather than wrapping to 4.
        Assert.Equal(15u, codec.DecodeUInt32(codec.Encode(20u, 0)[0], 0));
        // 4096 is one past the 12-bit maximum of 4095, so UInt12 rejects it.
        Assert.Throws<ArgumentOutOfRangeException>(() => new UInt12(4096));
    }

    [Fact]
    public void TypedValuesRoundTripAndMismatchesThrow()
    {
        var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        using var reader = ReaderOf(w =>
        {
            w.Write(new UInt12(3000));
            w.Write("ascii");
            // Forty copies of a non-ASCII character, read back after the plain ASCII string.
            w.Write(new string('µ', 40));
            w.Write(when);
            w.Write(new[] { 1L, -2L });
            w.Write(1.5);
        });
        Assert.Equal(3000u, reader.ReadMediumUInt());
        Assert.Equal("ascii", reader.ReadString());
        Assert.Equal(new string('µ', 40), reader.ReadString());
        Assert.Equal(when, reader.ReadDateTime());
        Assert.Equal(typeof(long[]), reader.ReadTypedValue(out object array));
        Assert.Equal(new[] { 1L, -2L }, (long[])array);
        // The next value written is the double 1.5, so asking for an Int32 throws, and expecting a
        // spectrum block kind throws too.
        Assert.Throws<HiveException>(() => reader.ReadInt32());
        Assert.Throws<HiveException>(() => reader.ExpectDataKind(HiveBlockKind.BeginOfSpectrum));
    }

    [Fact]
    public void ZstdSpectrumBlockIsRead()
    {
        using var reader = ReaderOf(w =>
        {
            w.Write(HiveBlockKind.BeginOfSpectrum);
            w.Write(new FixedUInt(1));
            w.Write(HiveBlockKind.SpectrumZstdCompression);
            HiveFileBuilder.WriteCompressed(w, x =>
            {
                x.Write(2);
                // The payload holds the count 2 and then four floats; the first two become x and
                // the last two intensities, giving (101, 3) and (202, 4).
                x.Write(HiveFileBuilder.Floats(101f, 202f, 3f, 4f));
            });
            w.Write(HiveBlockKind.EndOfSpectrum);
        });
        SpectrumPoint[] points = reader.ReadSpectrum();
        Assert.Equal(new[] { (101.0, 3.0), (202.0, 4.0) }, points.Select(p => (p.X, p.Intensity)));
    }

    [Fact]
    public void UnknownDescriptorTagsAreSkipped()
    {
        using var reader = ReaderOf(w =>
        {
            w.Write(HiveBlockKind.BeginOfSpectrumDescription);
            // Tags 40 and 41 are unknown, and their double and string payloads are skipped; tag 4
            // sets the minimum m/z to 3.25.
            MeasurementHelpers.WriteField(w, 40, 9.5);
            MeasurementHelpers.WriteField(w, 41, "later field");
            MeasurementHelpers.WriteField(w, 4, 3.25);
            w.Write(false);
            w.Write(HiveBlockKind.EndOfSpectrumDescription);
        });
        var description = new SpectrumDescription();
        description.ReadSpectrumDescription(reader);
        Assert.Equal(3.25, description.GetMinimumMz());
    }

    [Fact]
    public void SpectrumDescriptionKeepsMsLevel()
    {
        var written = new SpectrumDescription();
        written.SetMsLevel(2);
        // Passing the method group means the reader sees exactly what WriteSpectrumDescription
        // writes.
        using var reader = ReaderOf(written.WriteSpectrumDescription);
        var description = new SpectrumDescription();
        description.ReadSpectrumDescription(reader);
        Assert.Equal(2, description.GetMsLevel());
    }

    [Fact]
    public void Version2MeasurementSkipsUnknownKeys()
    {
        using var reader = ReaderOf(w =>
        {
            w.Write(BlockMarker.BeginOfMeasurementDescriptor);
            w.Write(0);
            w.Write("sample.raw");
            MeasurementHelpers.WriteField(w, 40u, "later field");
            MeasurementHelpers.WriteField(w, 5u, "Sample A");
            w.Write(BlockMarker.EndOfMeasurementDescriptor);
        }, new Version(2, 0));
        var description = new MeasurementDescription();
        // The fallback steps after the fields look up key names in the string table, which is
        // not shipped; the fields read before them are checked.
        Record.Exception(() => description.Read(reader));
        // Tag 5's value comes back through GetSerialNumber even though the unknown tag 40 comes
        // before it.
        Assert.Equal("Sample A", description.GetSerialNumber());
    }

    [Fact]
    public void AnalysisSettingsEnabledFlagReplacesStoredCanRoute()
    {
        using var reader = ReaderOf(w =>
        {
            MeasurementHelpers.WriteField(w, 13u, true);
            MeasurementHelpers.WriteField(w, 55u, new Dictionary<string, string> { ["CanRoute"] = "No" });
            w.Write(HiveBlockKind.EndOfFunctionDescription);
        });
        var settings = new AnalysisSettings();
        settings.ReadFrom(reader);
        // Tag 13 set to true overrides the stored CanRoute value of No, so the extra parameter
        // reads Yes.
        Assert.Equal("Yes", settings.GetExtraParameters()["CanRoute"]);
    }

    [Fact]
    public void OnlyMajorAndMinorDecideANewerVersion()
    {
        // 3.6.9 is not newer than the minimum and 3.7 is, which puts the minimum's major and minor
        // version at 3.6, whatever its build.
        Assert.False(VersionHelper.IsNewerVersion(new Version(3, 6, 9), VersionHelper.GetMinimumVersion()));
        Assert.True(VersionHelper.IsNewerVersion(new Version(3, 7), VersionHelper.GetMinimumVersion()));
        Assert.True(VersionHelper.IsNewerVersion(new Version(4, 0), new Version(3, 9)));
    }
}
