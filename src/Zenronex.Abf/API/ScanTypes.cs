namespace Zenronex.Abf.API
{
    /// <summary>
    /// Scan types used for scan series filter.
    /// </summary>
    public enum ScanTypes
    {
        /// <summary>
        /// NA is 0 and MS is 1, so the MS2 to MS4 values equal their MS level.
        /// </summary>
        NA,
        MS,
        MS2 = 2,
        MS3 = 3,
        MS4 = 4,
        MSE = 5,
        SWATH = 6
    }
}
