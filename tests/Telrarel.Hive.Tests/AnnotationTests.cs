/*
 * Each test makes its changes through Edit and checks them through Read. Both reopen the file from
 * disk, so every assertion sees what reached the file rather than state held in memory. Edit gives
 * the callback the measurements' annotation index, an AnnotationWriter over the opened stream, and
 * the measurements. The writer is disposed before the reader.
 */
using Telrarel.Hive.DataAccess;
using Xunit;

/// <summary>
/// File and measurement annotations written into the file and read back after reopening it.
/// HiveFile and Measurement check the header's read-only flag first; these tests call the
/// annotation index as they do after that check.
/// </summary>
public class AnnotationTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own freshly built file,
    /// which Dispose deletes.
    /// </summary>
    private readonly string path = HiveFileBuilder.Build();

    public void Dispose() => File.Delete(path);

    private void Edit(Action<AnnotationIndex, AnnotationWriter, MeasurementCollection> edit)
    {
        var (reader, measurements) = HiveFileBuilder.Open(path);
        using (reader)
        using (var writer = new AnnotationWriter(reader.GetStream()))
        {
            edit(measurements.store, writer, measurements);
        }
    }

    private T Read<T>(Func<AnnotationIndex, DataReader, MeasurementCollection, T> read)
    {
        var (reader, measurements) = HiveFileBuilder.Open(path);
        using (reader)
        {
            return read(measurements.store, reader, measurements);
        }
    }

    [Fact]
    public void MeasurementAnnotationIsWrittenReplacedAndCleared()
    {
        byte[] first = [1, 2, 3, 4, 5];
        // 300 bytes replace a 5-byte annotation; the byte cast wraps the values after 255 back to
        // 0 through 43.
        byte[] longer = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        Edit((store, writer, _) => store.WriteExistingEntry(writer, 0, first));
        Assert.Equal(first, Read((store, reader, _) => store.GetEntries()[0].ReadSegment(reader)));

        Edit((store, writer, _) => store.WriteExistingEntry(writer, 0, longer));
        Assert.Equal(longer, Read((store, reader, _) => store.GetEntries()[0].ReadSegment(reader)));
        // The measurement data stays readable around the annotation blocks.
        Assert.Equal("Sample A", Read((_, _, m) => m[0].SampleName));

        // Clearing goes through the measurement; afterwards the entry's segment reads as null.
        Edit((_, _, m) => m[0].ClearMeasurementAnnotation());
        Assert.Null(Read((store, reader, _) => store.GetEntries()[0].ReadSegment(reader)));
    }

    [Fact]
    public void FileAnnotationIsWrittenAndTruncated()
    {
        byte[] data = [9, 8, 7];
        Edit((store, writer, _) => store.WriteNewEntry(writer, data));
        Assert.Equal(data, Read((store, reader, _) => store.GetFirstEntry().ReadSegment(reader)));

        Edit((store, writer, _) => store.Truncate(writer));
        // After truncation the file entry's offset is 0, yet the measurement's three spectra still
        // read.
        Assert.Equal(0L, Read((store, _, _) => store.GetFirstEntry().GetOffset()));
        Assert.Equal(3, Read((_, _, m) => m[0].QualAnalysisCollection[0].SpectrumCollection.Count));
    }

    [Fact]
    public void CompactingKeepsOnlyTheFileAnnotation()
    {
        byte[] file = [9, 8, 7];
        Edit((store, writer, _) => store.WriteNewEntry(writer, file));
        Edit((store, writer, _) => store.WriteExistingEntry(writer, 0, [1, 2, 3, 4, 5]));
        Edit((store, writer, _) => store.CompactEntries(writer));
        // Compaction removes the measurement annotation, so entry 0's offset is 0, while the file
        // annotation reads back unchanged.
        Assert.Equal(0L, Read((store, _, _) => store.GetEntries()[0].GetOffset()));
        Assert.Equal(file, Read((store, reader, _) => store.GetFirstEntry().ReadSegment(reader)));
    }
}
