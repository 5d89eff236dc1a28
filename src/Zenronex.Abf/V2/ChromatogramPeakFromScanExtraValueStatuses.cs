namespace Zenronex.Abf.V2
{
    /// <summary>
    /// which extra values a chromatogram peak taken from a scan holds.
    /// </summary>
    [System.Flags]
    public enum ChromatogramPeakFromScanExtraValueStatuses : byte
    {
        NA = 0,
        /// <summary>
        /// These are bit flags, and HasBoth is HasScanNumber | HasBasePeak.
        /// </summary>
        HasScanNumber = 1,
        HasBasePeak = 2,
        HasBoth = 3
    }
}
