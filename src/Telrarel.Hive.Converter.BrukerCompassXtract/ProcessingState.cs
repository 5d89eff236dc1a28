/// <summary>
/// Holds a tick count, zero until set, and a ProcessingOptions instance that starts as a new
/// default object; both are read and replaced through get and set methods.
/// </summary>
internal sealed class ProcessingState
{
    private long ticks;
    private ProcessingOptions options = new ProcessingOptions();

    public ProcessingState() : base() { }

    internal long GetTicks()
    {
        return ticks;
    }

    internal void SetTicks(long value)
    {
        ticks = value;
    }

    internal ProcessingOptions GetOptions()
    {
        return options;
    }

    internal void SetOptions(ProcessingOptions value)
    {
        options = value;
    }
}
