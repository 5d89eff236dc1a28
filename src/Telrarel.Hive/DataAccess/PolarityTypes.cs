using System;
namespace Telrarel.Hive.DataAccess
{
    [Flags]
    public enum PolarityTypes
    {
        NA = 0x00,

        Positive = 0x01,
        Negative = 0x02,

        /// <summary>
        /// Both equals 3; test membership with HasFlag rather than equality.
        /// </summary>
        Both = Positive | Negative,

        // Names under which the reader's descriptors use the same values.
        UNDEFINED = NA,
        POSITIVE = Positive,
        NEGATIVE = Negative
    }
}
