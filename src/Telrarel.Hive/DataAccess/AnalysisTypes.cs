using System;
namespace Telrarel.Hive.DataAccess
{
    [Flags]
    public enum AnalysisTypes : byte
    {
        NA = 0,

        Qual = 1,
        Quan = 2,
        DAD = 4,
        Analog = 8,

        /// <summary>
        /// All is 15, the four single bits combined; new kinds must be added here.
        /// </summary>
        All = Qual | Quan | DAD | Analog,

        // Names under which the converter selects the same kinds.
        None = NA,
        Msu = Qual,
        Msms = Quan,
        FullRangeMS = DAD,
        EnableAll = All
    }
}
