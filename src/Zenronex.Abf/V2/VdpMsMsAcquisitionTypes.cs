namespace Zenronex.Abf.V2
{
    /// <summary>
    /// used for identifying MS/MS scan type as DDA or DIA.
    /// </summary>
    public enum VdpMsMsAcquisitionTypes : byte
    {
        /// <summary>
        /// PLACE HOLDER
        /// </summary>
        NA,
        /// <summary>
        /// Data Dependent Acquition
        /// </summary>
        DDA,
        /// <summary>
        /// Data Independent Acquition
        /// </summary>
        DIA
    }
}
