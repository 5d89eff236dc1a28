/*
 * MS/MS acquisition type codes: NA is 0, DDA is 1 and DIA is 2.
 */
namespace Telrarel.CommonBase
{
    public enum MsMsAcquisitionTypes : byte
    {
        NA = 0,
        DDA,
        DIA
    }
}
