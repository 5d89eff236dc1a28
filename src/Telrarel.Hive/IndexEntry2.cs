/// <summary>
/// Describes a compressed block by its file offset and byte length, and reads and decompresses that
/// block on request through a DataReader.
/// </summary>
internal sealed class IndexEntry2
{
	private long offset;

	private int length;

	internal IndexEntry2()
	{
	}

	public long GetOffset()
	{
		return this.offset;
	}

	public void SetOffset(long value)
	{
		this.offset = value;
	}

	public int GetLength()
	{
		return this.length;
	}

	public void SetLength(int value)
	{
		this.length = value;
	}

	public long GetEndOffset()
	{
		// The end is exclusive: offset 100 with length 20 gives 120.
		return this.GetOffset() + (long)this.GetLength();
	}

	public byte[] ReadSegment(DataReader reader)
	{
		// An offset or a length of zero marks an absent block, so null is returned without
		// touching the stream.
		if (this.GetOffset() == 0L || this.GetLength() == 0)
		{
			return null;
		}
		byte[] buffer = new byte[this.GetLength()];
		reader.GetStream().Seek(this.GetOffset(), System.IO.SeekOrigin.Begin);
		reader.GetStream().Read(buffer, 0, this.GetLength());
		return reader.Decompress(buffer);
	}
}
