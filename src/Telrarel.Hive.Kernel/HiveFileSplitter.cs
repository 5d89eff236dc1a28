/*
 * Splits a hive file that holds several function index blocks into one output file per block, then
 * deletes the source. Each output starts with the same header bytes. Next comes the source region
 * from where the previous output stopped up to the end of its own block's data. Each output ends
 * with a new measurement index block, end symbols and a global jump table that points at that
 * block.
 */
using System.Buffers;
using System.IO;

using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Internal;

internal sealed class HiveFileSplitter
{
    public HiveFileSplitter() {
    }

    public static void Split(string hivePath) {
        hivePath = TempFiles.ToExtendedPath(hivePath, true);

        using (var fs = new System.IO.FileStream(hivePath, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
            HiveStreamReader reader = new HiveStreamReader(fs);
            {
                HiveFileHeader fileHeader = new HiveFileHeader();
                fileHeader.Read(reader);
            }

            // Everything before this position is repeated at the start of every output file.
            long offsetOfHeaderSize = reader.GetAbsolutePosition();

            JumpTableInfo jumpTable = new JumpTableInfo();
            jumpTable.Read(reader);

            IndexBlockList indexBlocks = new IndexBlockList();

            byte[] buf = new byte[offsetOfHeaderSize];
            fs.Seek(0, SeekOrigin.Begin);
            fs.Read(buf, 0, (int)offsetOfHeaderSize);

            reader.Seek(jumpTable.GetEntryCount(), 0);
            indexBlocks.ReadIndexBlocks(reader);

            int functionCount = indexBlocks.BlockCount();

            // With zero or one block there is nothing to split, and the source file is kept.
            if(functionCount <= 1) return;

            // The header is written once to a temporary file, which serves as the template for
            // every output.
            string temporaryPath = TempFiles.CreateTempFile(string.Empty);
            using (var temporaryFs = new System.IO.FileStream(temporaryPath, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {
                temporaryFs.Write(buf, 0, buf.Length);
            }

            // Start of the next region to copy. It moves to each block's end, so the outputs carry
            // consecutive, non-overlapping slices of the source.
            long preHierarchyTreeEndOffset = jumpTable.GetJumpTableAddress();

            int countUp = 0;
            for(int functionIndex=0;functionIndex<functionCount;functionIndex++) {
                ProcessingState functionElement = indexBlocks[functionIndex];
                string outHivePath = GetSplitFilePath(hivePath, ref countUp);

                // Every block except the last gets a copy of the template. The last block takes
                // the template itself by a move, so no temporary file is left.
                if(functionIndex + 1 < functionCount)
                    System.IO.File.Copy(temporaryPath, outHivePath, true);
                else
                    System.IO.File.Move(temporaryPath, outHivePath);
                using(var hiveFs = new System.IO.FileStream(outHivePath, System.IO.FileMode.Open, System.IO.FileAccess.Write)) {
                    hiveFs.Seek(0, System.IO.SeekOrigin.End);

                    // GetTimestamp serves as the absolute offset of the block's begin symbol. The
                    // fields after that symbol are skipped up to the block's data size.
                    reader.Seek(functionElement.GetTimestamp(), 0);
                    reader.ExpectSymbol(HiveSymbols.BeginOfFunctionIndexBlock);

                    reader.ReadVarUInt32();
                    reader.ReadInt64Array();

                    // The stored size counts from after its own four-byte field, hence the +4.
                    int ofsFunctionToMeasurementTotalOffset = reader.ReadInt32() + 4;
                    long startOffsetInParent = reader.GetAbsolutePosition();
                    long endOffsetInParent = reader.GetAbsolutePosition()+ofsFunctionToMeasurementTotalOffset;

                    fs.Seek(preHierarchyTreeEndOffset, System.IO.SeekOrigin.Begin);
                    Copy(hiveFs, fs, endOffsetInParent-preHierarchyTreeEndOffset);

                    long endOffset = hiveFs.Position;
                    // Position of the block's begin symbol in the new file. Example: header 200,
                    // previous end 500, GetTimestamp 1000, start 1020, size 100. The end is 1120
                    // and 620 bytes are copied, so endOffset is 820. Then 820 - 100 - 20 = 700,
                    // which equals 200 + (1000 - 500).
                    long offsetToMeasurement = endOffset - ofsFunctionToMeasurementTotalOffset - (startOffsetInParent - functionElement.GetTimestamp());

                    HiveWriter writer = new HiveWriter(hiveFs);

                    writer.WriteSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);
                    writer.WriteUInt16((ushort)1);
                    writer.BeginDeferredWrites();
                    writer.ReserveBytes(10240);
                    writer.WriteInt64(offsetToMeasurement);
                    {
                        var elementState = functionElement.GetState();
                        elementState.Write(writer);
                    }
                    writer.EndDeferredWrites();

                    writer.FlushBuffer();

                    writer.WriteSymbol(HiveSymbols.EndOfMeasurementIndexBlock);

                    writer.WriteSymbol(HiveSymbols.LimitOfHive);

                    // The jump table points at endOffset, where the measurement index block
                    // written above begins.
                    writer.WriteSymbol(HiveSymbols.GlobalJumpTable);
                    writer.WriteInt64(endOffset);
                    writer.WriteInt64(0L);

                    writer.FlushBuffer();

                    writer.Dispose();

                    preHierarchyTreeEndOffset = endOffsetInParent;
                }
            }
        }

        // Reached only after at least two outputs were written.
        System.IO.File.Delete(hivePath);
    }

    /// <summary>
    /// Copies exactly copySize bytes from the source's current position through a pooled 256 KiB
    /// buffer. It throws EndOfStreamException if the source ends first. A copySize of 0 makes one
    /// empty read and writes nothing.
    /// </summary>
    private static void Copy(Stream copyDestStream, Stream sourceStream, long copySize) {
        byte[] buf = ArrayPool<byte>.Shared.Rent(262144);

        long restCopySize = copySize;
        do {
            int size = buf.Length < restCopySize ? buf.Length : (int)restCopySize;
            int readCount = sourceStream.Read(buf, 0, size);
            if (readCount == 0 && 0 < size) throw new EndOfStreamException();
            copyDestStream.Write(buf, 0, readCount);
            restCopySize -= readCount;
        } while (0 < restCopySize);

        ArrayPool<byte>.Shared.Return(buf);
    }

    /// <summary>
    /// Inserts a formatted running number, countUp + 1, between the stem and the extension of
    /// testPath, then advances countUp. An existing file of that name is deleted. If deletion
    /// fails, the next number is tried, so countUp can advance more than once per call.
    /// </summary>
    private static string GetSplitFilePath(string testPath, ref int countUp) {
        string outputTestPath = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(testPath),
            System.IO.Path.GetFileNameWithoutExtension(testPath) + string.Format(StringDecoder.Lookup(-1765060946), countUp + 1) + System.IO.Path.GetExtension(testPath));
        countUp = countUp + 1;
        {
            if(System.IO.File.Exists(outputTestPath)) {
                try {
                    System.IO.File.Delete(outputTestPath);
                }
                catch {
                    return GetSplitFilePath(testPath, ref countUp);
                }
            }
        }

        return outputTestPath;
    }
}
