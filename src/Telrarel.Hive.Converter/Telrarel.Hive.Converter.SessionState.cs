/// <summary>
/// Bundles session counters, a six-word digest block, and native-sized offset, length, capacity and
/// limit.
/// </summary>
internal struct SessionState
{
    public SessionCounters Counters;
    public WordBlock Digest;
    public nuint Offset;
    public nuint Length;
    public nuint Capacity;
    public nuint Limit;
}
