namespace Telrarel.ALROLIA.Common
{
    /// <summary>
    /// Extension checks on the IDATimeSegmentValueTypes flags, used by the start/end segment to
    /// decide whether a bound is null.
    /// </summary>
    public static class IDATimeSegmentHelper
    {
        /// <summary>
        /// Returns true if the start time is defined as a valid value.
        /// </summary>
        /// <param name="tsType">The <see cref="IDATimeSegmentValueTypes"/> object that validates StartTime.</param>
        /// <returns>
        /// True if the TimeSegment has a valid start time.
        /// </returns>
        public static bool IsStartDefined(this IDATimeSegmentValueTypes tsType)
        {
            return (tsType & IDATimeSegmentValueTypes.StartDefined) == IDATimeSegmentValueTypes.StartDefined;
        }

        /// <summary>
        /// Returns true if the end time is defined as a valid value.
        /// </summary>
        /// <param name="tsType">The <see cref="IDATimeSegmentValueTypes"/> object that validates EndTime.</param>
        /// <returns>
        /// True if the TimeSegment has a valid end time.
        /// </returns>
        public static bool IsEndDefined(this IDATimeSegmentValueTypes tsType)
        {
            return (tsType & IDATimeSegmentValueTypes.EndDefined) == IDATimeSegmentValueTypes.EndDefined;
        }

        /// <summary>
        /// Returns true if the TimeSegment is not defined with valid start nor end value.
        /// </summary>
        /// <param name="tsType">The <see cref="IDATimeSegmentValueTypes"/> object that validates the segment.</param>
        /// <returns>
        /// True if the TimeSegment has no valid value.
        /// </returns>
        public static bool IsNotDefined(this IDATimeSegmentValueTypes tsType)
        {
            // Exact equality, so a value with any flag set counts as defined.
            return tsType == IDATimeSegmentValueTypes.NotDefined;
        }

        /// <summary>
        /// Returns true if the TimeSegment is defined with correct start and end values.
        /// </summary>
        /// <param name="tsType">The ValueTypes object that validates the segment.</param>
        /// <returns>
        /// True if the TimeSegment has valid start and end values.
        /// </returns>
        public static bool IsBothDefined(this IDATimeSegmentValueTypes tsType)
        {
            // Both bits must be set; only one defined bound returns false.
            return (tsType & IDATimeSegmentValueTypes.BothDefined) == IDATimeSegmentValueTypes.BothDefined;
        }
    }
}
