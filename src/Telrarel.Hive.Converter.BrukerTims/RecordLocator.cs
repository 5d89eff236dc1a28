/// <summary>
/// Holds three stream offsets for a record and writes a tagged header carrying the data and
/// checksum offsets. The start offset is not written; it only yields the payload offset, a fixed 20
/// past it.
/// </summary>
internal sealed class RecordLocator
{
	private long startOffset;

	private long dataOffset;

	private long checksumOffset;

	internal long GetStartOffset()
	{
		return startOffset;
	}

	internal void SetStartOffset(long value)
	{
		startOffset = value;
	}

	internal long GetPayloadOffset()
	{
		// For example, a start offset of 1000 gives a payload offset of 1020.
		return GetStartOffset() + 20;
	}

	internal long GetDataOffset()
	{
		return dataOffset;
	}

	internal void SetDataOffset(long value)
	{
		dataOffset = value;
	}

	internal long GetChecksumOffset()
	{
		return checksumOffset;
	}

	internal void SetChecksumOffset(long value)
	{
		checksumOffset = value;
	}

	internal void WriteHeader(BinaryPacketWriter writer)
	{
		// The tag goes first, then the data offset, then the checksum offset.
		writer.Write(PacketTag.RecordLocator);
		writer.Write(GetDataOffset());
		writer.Write(GetChecksumOffset());
	}
}
