using System;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// 変換結果の種類
    /// </summary>
    public enum HiveConversionResultTypes
    {
        /// <summary>
        /// These numeric values mirror the ALROLIA severity names one for one.
        /// </summary>
        NA = 0,
        Error = 1,
        Warning = 2,
        Information = 3
    }
}
