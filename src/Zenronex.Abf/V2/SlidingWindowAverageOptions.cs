namespace Zenronex.Abf.V2
{
    public  enum SlidingWindowAverageOptions
    {
        /// <summary>
        /// NA takes value 0, so an option left unset reads as NA.
        /// </summary>
        NA,
        /// <summary>
        /// PLACE HOLDER
        /// </summary>
        PeakPositionAtWindowStartEdge,
        /// <summary>
        /// PLACE HOLDER
        /// </summary>
        PeakPositionAtWindowCenterWithMissingSegmentEdges,
        PeakPositionAtWindowCenter = 4,
        PeakPositionAtWindowMinRealTime = 8,
        PeakPositionAtWindowMinMZ = 16,
        /// <summary>
        /// The bits that choose the peak position.
        /// </summary>
        PeakPositionMask = 0x1F
    }
}
