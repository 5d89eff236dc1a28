using System.Runtime.Serialization;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// for MS level filter. MS1 is also available for DIA mass spectrometry.
    /// </summary>
    [DataContract]
    public enum MsLevelTypes
    {
        [EnumMember]
        NA,
        [EnumMember]
        MS1,
        [EnumMember]
        MS2,
        [EnumMember]
        MS3,

        /// <summary>
        /// MSE and SWATH are set apart at 10 and 20 and are marked as not supported.
        /// </summary>
        [EnumMember, Zenronex.Abf.V2.NotSupported]
        MSE = 10,

        [EnumMember, Zenronex.Abf.V2.NotSupported]
        SWATH = 20
    }
}
