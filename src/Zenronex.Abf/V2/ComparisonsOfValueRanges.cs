/*
 * Byte codes for how one value range relates to another: identical, including it, included by it,
 * or lying before or after it.
 */
namespace Zenronex.Abf.V2
{
    /// <summary>
    /// result of comparing two value ranges.
    /// </summary>
    public enum ComparisonsOfValueRanges : byte
    {
        /// <summary>
        /// NA is zero, so it is the value of an unset result.
        /// </summary>
        NA = 0,
        Identical = 1,
        IncludesWithSameLo = 2,
        IncludesWithSameHi = 3,
        IncludesCompletely = 4,
        BeingIncludedWithSameLo = 5,
        BeingIncludedWithSameHi = 6,
        BeingFullyIncluded = 7,
        LocatesBeforeWithTailToHead = 8,
        LocatesBeforeWithOverlapped = 9,
        LocatesBeforeSeparately = 10,
        LocatesAfterWithHeadtoTail = 11,
        LocatesAfterWithOverlapped = 12,
        LocatesAfterSeparately = 13
    }
}
