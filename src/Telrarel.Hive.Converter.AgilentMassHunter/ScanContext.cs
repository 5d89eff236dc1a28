/// <summary>
/// Mutable holder for a scan's start tick count and its current ScanData, which starts as a new
/// instance rather than null.
/// </summary>
internal sealed class ScanContext
{
    private long startTicks;
    private ScanData currentData = new ScanData();

    public ScanContext()
    {
    }

    internal long GetStartTicks() => this.startTicks;
    internal void SetStartTicks(long value) => this.startTicks = value;
    internal ScanData GetCurrentData() => this.currentData;
    internal void SetCurrentData(ScanData value) => this.currentData = value;
}
