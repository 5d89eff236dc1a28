using System.Runtime.Serialization;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// Chromatogram types
    /// </summary>
    [DataContract]
    public enum ChromatogramTypes
    {
        /// <summary>
        /// refer to original og chromatogram.
        /// </summary>
        [EnumMember]
        AsIs,
        /// <summary>
        /// total ion chromatogram
        /// </summary>
        [EnumMember]
        TIC,
        /// <summary>
        /// Base Peak Chromatogram
        /// </summary>
        [EnumMember]
        BPC,
        /// <summary>
        /// Extracted Chromatogram by setting target m/z and mass tolerance.
        /// </summary>
        [EnumMember]
        XIC
    }
}
