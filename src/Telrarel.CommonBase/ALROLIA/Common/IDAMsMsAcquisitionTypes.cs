/*
 * Byte codes for MS/MS acquisition type: NA is 0, DDA is 1 and DIA is 2.
 */
namespace Telrarel.ALROLIA.Common
{
    public enum IDAMsMsAcquisitionTypes : byte
    {
        NA = 0,
        DDA,
        DIA
    }
}
