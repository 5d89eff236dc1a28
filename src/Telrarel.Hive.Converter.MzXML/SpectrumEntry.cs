/*
 * Pairs a long index with InstrumentMetadata. The index starts at 0, the data starts as a fresh
 * instance, and the setters can replace both.
 */
using Telrarel.ALROLIA.PWizXML.PWizBinary;

internal sealed class SpectrumEntry
{
    internal long GetIndex()
    {
        return index;
    }

    internal void SetIndex(long value)
    {
        index = value;
    }

    internal InstrumentMetadata GetData()
    {
        return data;
    }

    internal void SetData(InstrumentMetadata value)
    {
        data = value;
    }

    private long index;

    private InstrumentMetadata data = new InstrumentMetadata();
}
