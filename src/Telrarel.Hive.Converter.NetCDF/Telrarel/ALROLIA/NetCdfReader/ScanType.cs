/*
 * Defines six named scan kinds, given implicit values 0 through 5 in declaration order.
 */
namespace Telrarel.ALROLIA.NetCdfReader
{
    public enum ScanType
    {
        MS,
        MS2,
        MS3,
        MS4,
        SWATH,
        MSe
    }
}
