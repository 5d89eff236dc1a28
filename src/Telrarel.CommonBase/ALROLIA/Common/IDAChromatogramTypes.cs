/*
 * Bit flags for chromatogram kinds; Both combines TIC and BPC, while XIC is a separate bit.
 */
namespace Telrarel.ALROLIA.Common
{
    [System.Flags]
    public enum IDAChromatogramTypes : byte
    {
        None = 0,
        TIC = 1 << 0,
        BPC = 1 << 1,
        Both = TIC | BPC,
        XIC = 1 << 2,
    }
}
