/*
 * Quan acquisition flags; MRM aliases SRM, and All (255) also sets three unnamed bits.
 */
using System;
namespace Telrarel.Hive.DataAccess.Quan
{
    [Flags]
    public enum QuanAnalysisTypes : byte
    {
        NA = 0,

        SRM = 1,
        SIM = 2,
        XIC = 4,
        GOP = 8,
        OI = 16,
        MRM = SRM,

        All = 255,

        EnableAll = All
    }
}
