/*
 * Polarity flags; Both is the bitwise union of Positive and Negative.
 */
namespace Telrarel.CommonBase
{
    [System.Flags]
    public enum MsPolarities : byte
    {
        NC = 0,
        Positive = 1,
        Negative = 1 << 1,
        Both = Positive | Negative
    }
}
