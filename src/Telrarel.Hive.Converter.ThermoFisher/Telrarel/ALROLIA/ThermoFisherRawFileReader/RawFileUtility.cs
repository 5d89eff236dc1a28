namespace Telrarel.ALROLIA.ThermoFisherRawFileReader
{
    /// <summary>
    /// Column headers of the SRM table in the instrument method text, and the caller names that
    /// SrmMethodTableEntry hands to RawDataAccessException.
    /// </summary>
    internal static class RawFileUtility
    {
        internal const string DATA_HEADER_PRECURSOR_MASS = "Precursor (m/z)";
        internal const string DATA_HEADER_PRODUCT_MASS = "Product (m/z)";
        internal const string DATA_HEADER_PRODUCT_MASS2 = "Product Mass";
        internal const string DATA_HEADER_Q3_WIDTH = "Q3 Width";
        internal const string DATA_HEADER_COLLISION_ENERGY = "Collision Energy (V)";
        internal const string DATA_HEADER_RETENTION_TIME_START = "Start Time (min)";
        internal const string DATA_HEADER_RETENTION_TIME_STOP = "End Time (min)";
        internal const string DATA_HEADER_TIME = "Time (min)";
        internal const string DATA_HEADER_COMPOUND_ID_TAG = "Compound ID";
        internal const string DATA_HEADER_COMPOUND_NAME = "Compound";
        internal const string METHOD_NAME_CONSTRUCTOR = ".ctor";
        internal const string CLASS_NAME_SRM_METHOD_TABLEENTRY = nameof(SrmMethodTableEntry);
    }
}
