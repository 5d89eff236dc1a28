/*
 * Polarity flags; Both is Positive | Negative, and NC is zero with no bit set.
 */
namespace Telrarel.ALROLIA.Common
{
    [System.Flags]
    public enum IDAPolarities : byte
    {
        NC = 0,
        Positive = 1,
        Negative = 1 << 1,
        Both = Positive | Negative
    }
}
