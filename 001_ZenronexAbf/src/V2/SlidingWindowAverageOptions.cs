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
        PeakPositionAtWindowCenterWithMissingSegmentEdges
    }
}
