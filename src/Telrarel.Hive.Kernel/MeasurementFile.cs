/*
 * Joins measurement data from several files into one file on disk by copying each source's data
 * region after the target's data and writing one combined index. OpenForReading must come first:
 * it reads the target's header, jump table and index blocks, then reopens the target for writing.
 * Each AppendFile copies a source's data to writePosition and keeps its index blocks together with
 * the byte offset that shifts their stored values. WriteIndex then writes all blocks, the end
 * symbols and the updated jump table, truncates the file and closes the stream, so the object can
 * do no more work after it. MergeFiles does the same for one pair of paths in a single static
 * call.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.Hive.Internal;

internal sealed class MeasurementFile : IDisposable
{
	private FileStream fileStream;
	/// <summary>
	/// One IndexBlockList per file read, in reading order: the target first, then each appended
	/// source; timestampOffsets holds the matching offset at the same index.
	/// </summary>
	private List<IndexBlockList> indexBlockLists = new List<IndexBlockList>();
	private List<long> timestampOffsets = new List<long>();
	private JumpTableInfo jumpTable;
	/// <summary>
	/// Bytes of data gathered so far: GetEntryCount minus GetJumpTableAddress for the target, plus
	/// each appended source's length.
	/// </summary>
	private long dataLength;
	/// <summary>
	/// Where the next copied data goes; it starts at the target's old index position, so appended
	/// data overwrites the old index, which WriteIndex writes again afterwards.
	/// </summary>
	private long writePosition;
	private bool disposed = false;

	public MeasurementFile()
	{
	}

	public void OpenForReading(string path)
	{
		path = TempFiles.ToExtendedPath(path, true);
		this.fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

		HiveStreamReader reader = new HiveStreamReader(this.fileStream);
		HiveFileHeader header = new HiveFileHeader();
		header.Read(reader);
		this.jumpTable = new JumpTableInfo();
		this.jumpTable.Read(reader);

		IndexBlockList indexBlocks = new IndexBlockList();
		// The value from GetEntryCount is used as the absolute position of the index blocks, which
		// sit right after the data region.
		reader.Seek(this.jumpTable.GetEntryCount(), 0);
		indexBlocks.ReadIndexBlocks(reader);

		this.indexBlockLists.Add(indexBlocks);

		this.dataLength = this.jumpTable.GetEntryCount() - this.jumpTable.GetJumpTableAddress();
		// The target's own blocks get offset 0, since its data does not move.
		this.timestampOffsets.Add(0);

		reader.Dispose();
		this.fileStream.Dispose();

		this.writePosition = jumpTable.GetEntryCount();
		// The read-only stream was closed above so the same path can be opened again for read and
		// write.
		this.fileStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
	}

	public void AppendFile(string path)
	{
		path = TempFiles.ToExtendedPath(path, true);
		JumpTableInfo sourceJumpTable;
		HiveStreamReader reader;
		FileStream sourceStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
		reader = new HiveStreamReader(sourceStream);
		try
		{
			HiveFileHeader header = new HiveFileHeader();
			header.Read(reader);
			sourceJumpTable = new JumpTableInfo();
			sourceJumpTable.Read(reader);

			IndexBlockList indexBlocks = new IndexBlockList();
			reader.Seek(sourceJumpTable.GetEntryCount(), 0);
			indexBlocks.ReadIndexBlocks(reader);
			this.indexBlockLists.Add(indexBlocks);

			// Worked example: target data from 100 to 600 (dataLength 500) and source data from 40
			// to 340 give addressDelta 60, sourceLength 300 and offset 560; the source data lands
			// at 600 to 900, and a stored value of 40 becomes 600.
			long addressDelta = jumpTable.GetJumpTableAddress() - sourceJumpTable.GetJumpTableAddress();
			long sourceLength = sourceJumpTable.GetEntryCount() - sourceJumpTable.GetJumpTableAddress();
			this.timestampOffsets.Add(addressDelta + this.dataLength);

			this.fileStream.Seek(this.writePosition, SeekOrigin.Begin);
			// Only the source's data region is copied; its header, index and jump table are left
			// behind.
			sourceStream.Seek(sourceJumpTable.GetJumpTableAddress(), SeekOrigin.Begin);
			CopyBytes(this.fileStream, sourceStream, sourceLength);

			this.dataLength += sourceLength;
			this.writePosition += sourceLength;
		}
		finally
		{
			reader.Dispose();
			sourceStream.Dispose();
		}
	}

	/// <summary>インデックスブロックを書き出す</summary>
	public void WriteIndex()
	{
		HiveWriter writer = new HiveWriter(this.fileStream);
		try
		{
			writer.SeekTo(this.writePosition);
			writer.WriteSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);

			// The count covers the blocks of every file read, target and sources together.
			int cnt = indexBlockLists.Sum(list => list.BlockCount());
			// Counts above 65535 take a UInt32, any other count a UInt16; for example 70000 blocks
			// are written in four bytes, 500 in two.
			if (ushort.MaxValue < cnt)
			{
				writer.WriteUInt32((uint)cnt);
			}
			else
			{
				writer.WriteUInt16((ushort)cnt);
			}
			writer.BeginDeferredWrites();

			for (int i = 0; i < indexBlockLists.Count; i++)
			{
				IndexBlockList blocks = indexBlockLists[i];
				for (int j = 0; j < blocks.BlockCount(); j++)
				{
					writer.ReserveBytes(10240);

					ProcessingState state = blocks[j];
					// Blocks of list i get timestampOffsets[i] added before they are written, so
					// their values move by the same distance their file's data moved.
					state.SetTimestamp(state.GetTimestamp() + this.timestampOffsets[i]);
					writer.WriteInt64(blocks[j].GetTimestamp());
					blocks[j].GetState().Write(writer);
				}
			}

			writer.EndDeferredWrites();
			writer.FlushBuffer();

			writer.WriteSymbol(HiveSymbols.EndOfMeasurementIndexBlock);
			writer.WriteSymbol(HiveSymbols.LimitOfHive);
			writer.FlushBuffer();

			// ハイブファイル構造情報を格納したバッファを書き出す
			this.jumpTable.SetEntryCount(this.writePosition);
			this.jumpTable.SetEntrySize(0);
			this.jumpTable.SetJumpTableOffset(writer.GetStream().Position);
			this.jumpTable.Write(writer);
			// Truncating at the current position drops any bytes left over from the file's old,
			// longer tail.
			writer.GetStream().SetLength(writer.GetStream().Position);
		}
		finally
		{
			writer.Dispose();
			// The stream is closed and set to null, so WriteIndex ends the object's use; Dispose
			// afterwards finds nothing to release.
			this.fileStream.Close();
			this.fileStream = null;
		}
	}

	/// <summary>2つのHiveファイルを結合する</summary>
	/// <param name="targetPath">変換先（結合先）Hiveファイルパス</param>
	/// <param name="sourcePath">変換元（結合元）Hiveファイルパス</param>
	public static void MergeFiles(string targetPath, string sourcePath)
	{
		targetPath = TempFiles.ToExtendedPath(targetPath, true);
		sourcePath = TempFiles.ToExtendedPath(sourcePath, true);
		HiveWriter writer;
		JumpTableInfo targetJumpTable;
		FileStream targetStream = new FileStream(targetPath, FileMode.Open, FileAccess.Read);
		FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);

		HiveStreamReader targetReader = new HiveStreamReader(targetStream);
		HiveStreamReader sourceReader = new HiveStreamReader(sourceStream);
		HiveFileHeader targetHeader = new HiveFileHeader();
		HiveFileHeader sourceHeader = new HiveFileHeader();
		targetHeader.Read(targetReader);
		sourceHeader.Read(sourceReader);
		targetJumpTable = new JumpTableInfo();
		JumpTableInfo sourceJumpTable = new JumpTableInfo();
		targetJumpTable.Read(targetReader);
		sourceJumpTable.Read(sourceReader);

		IndexBlockList targetBlocks = new IndexBlockList();
		IndexBlockList sourceBlocks = new IndexBlockList();
		targetReader.Seek(targetJumpTable.GetEntryCount(), 0);
		sourceReader.Seek(sourceJumpTable.GetEntryCount(), 0);
		targetBlocks.ReadIndexBlocks(targetReader);
		sourceBlocks.ReadIndexBlocks(sourceReader);

		targetReader.Dispose();
		targetStream.Dispose();

		long addressDelta = targetJumpTable.GetJumpTableAddress() - sourceJumpTable.GetJumpTableAddress();
		// Both lengths are GetEntryCount minus GetJumpTableAddress; target blocks keep their
		// values, while source blocks are shifted by targetLength + addressDelta, the same offset
		// AppendFile computes for a first append.
		long targetLength = targetJumpTable.GetEntryCount() - targetJumpTable.GetJumpTableAddress();
		long sourceLength = sourceJumpTable.GetEntryCount() - sourceJumpTable.GetJumpTableAddress();

		// The target is reopened for writing only after its blocks are held in memory.
		targetStream = new FileStream(targetPath, FileMode.Open, FileAccess.ReadWrite);
		writer = new HiveWriter(targetStream);
		// Source data is written from the target's old index position, overwriting its old index.
		writer.SeekTo(targetJumpTable.GetEntryCount());
		sourceStream.Seek(sourceJumpTable.GetJumpTableAddress(), SeekOrigin.Begin);
		CopyBytes(targetStream, sourceStream, sourceLength);

		sourceReader.Dispose();
		sourceStream.Dispose();

		// The new index starts right after the copied source data.
		long indexPosition = targetStream.Position;

		writer.WriteSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);
		// As in WriteIndex, counts above 65535 are written as UInt32, otherwise as UInt16.
		int cnt = targetBlocks.BlockCount() + sourceBlocks.BlockCount();
		if (ushort.MaxValue < cnt)
		{
			writer.WriteUInt32((uint)cnt);
		}
		else
		{
			writer.WriteUInt16((ushort)cnt);
		}
		writer.BeginDeferredWrites();

		int targetIndex;
		for (targetIndex = 0; targetIndex < targetBlocks.BlockCount(); targetIndex++)
		{
			writer.ReserveBytes(10240);
			writer.WriteInt64(targetBlocks[targetIndex].GetTimestamp());
			targetBlocks[targetIndex].GetState().Write(writer);
		}

		int sourceIndex;
		for (sourceIndex = 0; sourceIndex < sourceBlocks.BlockCount(); sourceIndex++)
		{
			writer.ReserveBytes(10240);

			ProcessingState state = sourceBlocks[sourceIndex];
			state.SetTimestamp(state.GetTimestamp() + (targetLength + addressDelta));
			writer.WriteInt64(sourceBlocks[sourceIndex].GetTimestamp());
			sourceBlocks[sourceIndex].GetState().Write(writer);
		}

		writer.EndDeferredWrites();
		writer.FlushBuffer();

		writer.WriteSymbol(HiveSymbols.EndOfMeasurementIndexBlock);
		writer.WriteSymbol(HiveSymbols.LimitOfHive);
		writer.FlushBuffer();

		// As in WriteIndex, the jump table records the new index position and its own position,
		// and the file is then cut at its end.
		targetJumpTable.SetEntryCount(indexPosition);
		targetJumpTable.SetEntrySize(0);
		targetJumpTable.SetJumpTableOffset(writer.GetStream().Position);
		targetJumpTable.Write(writer);
		writer.GetStream().SetLength(writer.GetStream().Position);
		writer.Dispose();
		targetStream.Close();
	}

	private static void CopyBytes(Stream destination, Stream source, long length)
	{
		// Rent may return a larger array; reads are sized from buffer.Length, and the array goes
		// back to the shared pool at the end.
		byte[] buffer = ArrayPool<byte>.Shared.Rent(262144);//262144 = 256 * 1024
		long remaining = length;
		do
		{
			// A length of 0 still runs the loop once with a zero-byte read, which neither throws
			// nor writes anything.
			int toRead = buffer.Length < remaining ? buffer.Length : (int)remaining;
			// A zero-byte read before length is reached means the source is truncated.
			int read = source.Read(buffer, 0, toRead);
			if (read == 0 && 0 < remaining) throw new EndOfStreamException();
			destination.Write(buffer, 0, read);
			remaining -= read;
		} while (0 < remaining);
		ArrayPool<byte>.Shared.Return(buffer);
	}

	protected void ReleaseResources(bool disposing)
	{
		// After the first call, repeated calls from Dispose or the finalizer return at once.
		if (this.disposed) return;
		this.fileStream?.Dispose();
		this.disposed = true;
	}

	public void Dispose()
	{
		this.ReleaseResources(true);
		GC.SuppressFinalize(this);
	}

	~MeasurementFile()
	{
		this.ReleaseResources(false);
	}
}
