/*
 * Defines fourteen byte-sized codes for how one value range relates to another, with 0 (NA) as the
 * unassigned default that a new field or array slot holds.
 */
namespace Telrarel.Hive.DataAccess
{
    public enum ComparisonsOfValueRanges : byte
    {
        /// <summary>
        /// Non asigned yet.
        /// </summary>
        NA = 0,

        Identical = 1,

        IncludesWithSameLo = 2,

        IncludesWithSameHi = 3,

        IncludesCompletely = 4,

        BeingIncludedWithSameLo = 5,

        BeingIncludedWithSameHi = 6,

        BeingFullyIncluded = 7,

        /// <summary>
        /// Codes 8 to 10 and 11 to 13 pair up as mirror images, one group for ranges lying before
        /// and one for ranges lying after.
        /// </summary>
        LocatesBeforeWithTailToHead = 8,

        LocatesBeforeWithOverlapped = 9,

        LocatesBeforeSeparately = 10,


        LocatesAfterWithHeadtoTail = 11,

        LocatesAfterWithOverlapped = 12,

        LocatesAfterSeparately = 13,
    }
}
