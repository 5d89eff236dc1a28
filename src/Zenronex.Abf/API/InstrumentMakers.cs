namespace Zenronex.Abf.API
{
    /// <summary>
    /// instrument maker for raw format.
    /// because raw object structures varies with instrumet vasendors.
    /// </summary>
    public enum InstrumentMakers
    {
        /// <summary>
        /// NA takes zero by default and Generic is pinned to 1, so the vendor values follow from 2.
        /// </summary>
        NA,
        Generic = 1,
        Agilent,
        Bruker,
        SCIEX,
        Shimadzu,
        Thermo,
        Waters,
        MSI_Tokyo
    }
}
