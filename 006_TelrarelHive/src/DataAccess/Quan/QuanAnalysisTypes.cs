using System;
namespace Telrarel.Hive.DataAccess.Quan
{
    [Flags]
    public enum QuanAnalysisTypes : byte
    {
        NA = 0,

        SRM = 1,
        SIM = 2,

        /// <summary>
        /// All sets every bit, not just SRM | SIM (3).
        /// </summary>
        All = 255
    }
}
