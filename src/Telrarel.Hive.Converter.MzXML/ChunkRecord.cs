/*
 * Mutable holder of two long positions and a ScanSettings instance that starts as a new object.
 */
using Telrarel.ALROLIA.PWizXML.PWizBinary;

internal sealed class ChunkRecord
{
    internal long GetOffset()
    {
        return offset;
    }

    internal void SetOffset(long value)
    {
        offset = value;
    }

    internal long GetLastOffset()
    {
        return lastOffset;
    }

    internal void SetLastOffset(long value)
    {
        lastOffset = value;
    }

    internal ScanSettings GetChunk()
    {
        return chunk;
    }

    internal void SetChunk(ScanSettings value)
    {
        chunk = value;
    }

    private long offset;

    /// <summary>
    /// Starts at -1, while offset starts at 0.
    /// </summary>
    private long lastOffset = -1L;

    private ScanSettings chunk = new ScanSettings();
}
