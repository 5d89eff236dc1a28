/*
 * Flags recording which ends of a time segment hold values; BothDefined is 3.
 */
namespace Telrarel.ALROLIA.Common
{
    [System.Flags]
    public enum IDATimeSegmentValueTypes : byte
    {
        NotDefined = 0,
        StartDefined = 1,
        EndDefined = 1 << 1,
        BothDefined = StartDefined | EndDefined,
    }
}
