using System;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// used for identifying qualitative analysis data or quantitative analysis data of the hole data file or function data.
    /// </summary>
    [Flags]
    public enum RawObjectTypes
    {
        NA = 0,
        /// <summary>
        /// for qualitative analysis
        /// </summary>
        Qual = 1,
        /// <summary>
        /// for quantitative analysis
        /// </summary>
        Quan = 2,
        /// <summary>
        /// Both is Qual | Quan, so a flag test for either bit matches it.
        /// </summary>
        Both = 1 + 2
    }
}
