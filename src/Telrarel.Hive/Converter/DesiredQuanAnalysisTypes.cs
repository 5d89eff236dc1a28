namespace Telrarel.Hive.Converter
{
    using System;

    /// <summary>Which analysis methods will this converter handle</summary>
    [Flags]
    public enum DesiredQuanAnalysisTypes : byte
    {
        /// <summary>No filter/not applicable</summary>
        NA = 0x00,
        /// <summary>Basic SRM/MRM</summary>
        SRM = 0x01,
        /// <summary>
        /// Selected ion monitoring, on its own bit so it can be combined with SRM.
        /// </summary>
        SIM = 0x02,
        /// <summary>All of the modes</summary>
        All = 0xFF
    }
}
