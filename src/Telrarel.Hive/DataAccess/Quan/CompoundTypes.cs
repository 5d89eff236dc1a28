/*
 * Compound role flags; Both sets ISTD and Reference, and UNDEFINED aliases zero-valued Unknown.
 */
using System;
namespace Telrarel.Hive.DataAccess.Quan
{
    [Flags]
    public enum CompoundTypes : byte
    {
        Unknown = 0x00,

        ISTD = 0x01,
        Reference = 0x02,

        Both = ISTD | Reference,

        PROTEIN = 0x04,
        CARBOHYDRATE = 0x08,
        UNDEFINED = Unknown
    }
}
