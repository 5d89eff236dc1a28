/// <summary>
/// Holds session start and end ticks, parameters, read and written byte counts, retries, version
/// and flags.
/// </summary>
internal struct SessionCounters
{
    public long StartTicks;
    public long EndTicks;
    public SessionParameters Parameters;
    public nuint BytesRead;
    public nuint BytesWritten;
    public uint Retries;
    public long Timestamp;
    public uint Version;
    public uint Flags;
}
