using System.Xml.Serialization;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// When new type of chromatogram will be added, XIC type should be moved to larger value, and new tyoe should be inserted in the middle.
    /// </summary>
    [System.Flags]
    public enum VdpChromatogramTypes : byte
    {
        /// <summary>
        /// Both is TIC | BPC, and XIC uses the separate bit 4.
        /// </summary>
        None = 0,
        TIC = 1,
        BPC = 2,
        Both = 3,
        XIC = 4
    }
}
