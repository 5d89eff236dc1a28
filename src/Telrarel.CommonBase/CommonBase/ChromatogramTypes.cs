/*
 * Chromatogram kind flags with the same names and values as IDAChromatogramTypes.
 */
namespace Telrarel.CommonBase
{
    [System.Flags]
    public enum ChromatogramTypes : byte
    {
        None = 0,
        TIC = 1 << 0,
        BPC = 1 << 1,
        Both = TIC | BPC,
        XIC = 1 << 2,
    }
}
