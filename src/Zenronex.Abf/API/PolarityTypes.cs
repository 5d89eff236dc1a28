/*
 * Ion polarities as combinable flags, serialized by data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// ion polarity type.
    /// </summary>
    [Flags, DataContract]
    public enum PolarityTypes
    {
        [EnumMember]
        NA = 0,
        [EnumMember]
        Positive = 1,
        [EnumMember]
        Negative = 2,
        /// <summary>
        /// Both is Positive | Negative, so 1 | 2 = 3.
        /// </summary>
        [EnumMember]
        Both = 3
    }
}
