/*
 * Tests parts of the TIMS frame reader against files written into a temporary directory: a binary
 * frame file opened through TimsNative, and an SQLite Frames table. One test sums the mobility
 * scans of a frame by peak index. Another turns a Frames row into a FrameRecord. A third
 * round-trips ScanSummary through its WriteTo and ReadFrom spool format, with and without a
 * precursor block.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

public class BrukerTimsTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("tims").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>timsdata.bin of the native stand-in: m/z = 100 + index / 100, 1/K0 = 0.6 + scan / 1000.</summary>
    private void WriteFrames(params (long id, uint[][] scans, uint[] profile)[] frames)
    {
        // The file starts with four doubles: the m/z offset 100 and step 0.01, then the 1/K0
        // offset 0.6 and step 0.001.
        using var w = new BinaryWriter(File.Create(Path.Combine(dir, "timsdata.bin")));
        foreach (var v in new[] { 100d, 0.01, 0.6, 0.001 }) w.Write(v);
        foreach (var (id, scans, profile) in frames)
        {
            w.Write(id);
            w.Write((uint)scans.Length);
            foreach (var scan in scans)
            {
                // A scan's array holds its indices and then its intensities, so the pair count is
                // half its length: {10, 20, 5, 7} has two pairs.
                w.Write((uint)(scan.Length / 2));
                foreach (var v in scan) w.Write(v);
            }
            w.Write((uint)profile.Length);
            foreach (var v in profile) w.Write(v);
        }
    }

    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        WriteFrames((1, new[] { new uint[] { 10, 5 } }, new uint[0]));
        var converter = new BrukerTimsConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        // The .hmd signature of the writer and the file names of the reader are hidden strings.
        Assert.Throws<TypeInitializationException>(() => converter.Convert(dir, Path.Combine(dir, "out.hmd")));
        // After the failed Convert, ConversionResult is still null.
        Assert.Null(converter.ConversionResult);
    }

    [Fact]
    public void SumsTheMobilityScansOfAFrame()
    {
        // Frame 1: scan 0 with indices 10, 20; scan 1 with index 10 again.
        WriteFrames((1, new[] { new uint[] { 10, 20, 5, 7 }, new uint[] { 10, 3 } }, new uint[0]));
        // The handle is closed in finally, even when an assertion fails.
        var handle = TimsNative.tims_open(dir, 0);
        try
        {
            var peaks = new List<TimsFileReader.ScanPeaks>
            {
                new TimsFileReader.ScanPeaks(new[] { 10d, 20d }, new[] { 5d, 7d }, handle, 1),
                new TimsFileReader.ScanPeaks(new[] { 10d }, new[] { 3d }, handle, 1),
            };
            // Index 10 occurs in both scans, so its intensities add to 5 + 3 = 8, while index 20
            // keeps 7.
            var merged = TimsFileReader.ScanSummary.MergeSpectra(peaks);
            // The m/z values are 100 + index / 100, so index 10 gives 100.1 and index 20 gives
            // 100.2.
            Assert.Equal(new[] { 100.1, 100.2 }, merged.GetMz().Select(x => Math.Round(x, 6)));
            Assert.Equal(new[] { 8d, 7d }, merged.GetIntensities());
        }
        finally
        {
            TimsNative.tims_close(handle);
        }
    }

    [Fact]
    public void ReadsTheFrameTable()
    {
        // analysis.tsf is created as a new SQLite database inside the temporary directory.
        using var connection = new SQLiteConnection("Data Source = " + Path.Combine(dir, "analysis.tsf"));
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "CREATE TABLE Frames (Id INTEGER, Time REAL, Polarity TEXT, MsMsType INTEGER, Parent INTEGER, NumPeaks INTEGER); INSERT INTO Frames VALUES (1, 60.0, 'NEGATIVE', 8, 0, 2)";
        command.ExecuteNonQuery();
        command.CommandText = "SELECT * FROM Frames";
        // The one row's column values, in table order, become a FrameRecord.
        var frame = new TimsFileReader.FrameRecord(QueryRunner.ExecuteToCollection(command).Single());
        // NEGATIVE maps to negative polarity, MsMsType 8 to MS level code 2, and NumPeaks 2 to an
        // extra count of 2.
        Assert.Equal(AlroliaPolarityTypes.Negative, frame.GetPolarity());
        Assert.Equal((ushort)2, frame.GetMsLevelCode());
        Assert.Equal(2, frame.GetExtraCount());
    }

    [Fact]
    public void SpooledSummariesReadBackWithTheirPrecursorBlock()
    {
        // The spool writes each summed spectrum with WriteTo and reads it back with ReadFrom; a
        // frame of any level but 0 carries its precursor (extra) block. (SpectrumSpool.WriteAll
        // needs the reader, whose static constructor stops at the hidden library file name.)
        var ms1 = new TimsFileReader.FrameRecord(new object[] { 1L, 30.0, "POSITIVE", 0L, 0L, 2L });
        // This frame is of a level other than 0, so its summary carries the precursor record
        // through the spool.
        var pasef = new TimsFileReader.FrameRecord(new object[] { 2L, 31.0, "POSITIVE", 8L, 1L, 2L });
        // The third value, 445.12, is what GetRetentionTime returns after the round trip.
        var precursor = new TimsFileReader.PrecursorRecord(new object[] { 2L, 7L, 445.12, 2.0, 2L, 25.0 });
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // The MS1 summary has start index 0, end index 2 and no precursor block.
        new TimsFileReader.ScanSummary(new List<TimsFileReader.ScanPeaks>(), ms1, 0, 2).WriteTo(writer);
        new TimsFileReader.ScanSummary(new List<TimsFileReader.ScanPeaks>(), pasef, 3, 9, precursor).WriteTo(writer);
        // Flushing before the rewind puts every written byte in the stream.
        writer.Flush();
        stream.Position = 0;
        var reader = new BinaryReader(stream);
        var first = TimsFileReader.ScanSummary.ReadFrom(reader);
        var second = TimsFileReader.ScanSummary.ReadFrom(reader);
        // The level-0 frame wrote no extra block, so reading it back gives null.
        Assert.Null(first.GetExtra());
        Assert.Equal(1L, first.GetRecord().GetId());
        Assert.Equal(445.12, second.GetExtra().GetRetentionTime());
        Assert.Equal((3, 9), (second.GetStartIndex(), second.GetEndIndex()));
        // A final position equal to the stream length shows that the two ReadFrom calls consumed
        // exactly what the two WriteTo calls wrote.
        Assert.Equal(stream.Length, stream.Position);
    }
}
