/// <summary>
/// Pairs an InstrumentRecord, created empty so it is not null at first, with a long start offset;
/// both are plain settable properties.
/// </summary>
internal sealed class InstrumentHolder
{
    private long m_startOffset;

    private InstrumentRecord m_instrument = new InstrumentRecord();

    public InstrumentHolder()
    {
    }

    internal long StartOffset
    {
        get => this.m_startOffset;
        set => this.m_startOffset = value;
    }

    internal InstrumentRecord Instrument
    {
        get => this.m_instrument;
        set => this.m_instrument = value;
    }
}
