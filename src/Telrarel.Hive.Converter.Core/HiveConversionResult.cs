using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// 変換結果
    /// </summary>
    public class HiveConversionResult
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="alroliaConversionResultDetail">RDA変換結果</param>
        public HiveConversionResult(AlroliaConversionResultDetail alroliaConversionResultDetail)
        {
            // Each ALROLIA severity maps to the Hive severity with the same name; a key outside these
            // four cases is silently dropped.
            foreach (var pair in alroliaConversionResultDetail.ResultMessageDict)
            {
                switch (pair.Key)
                {
                    case AlroliaConversionResultTypes.NA:
                        this.ResultMessageDict.Add(HiveConversionResultTypes.NA, pair.Value);
                        break;
                    case AlroliaConversionResultTypes.Error:
                        // Dictionary.Add throws on a duplicate key, so this constructor only works
                        // on a fresh, empty ResultMessageDict.
                        this.ResultMessageDict.Add(HiveConversionResultTypes.Error, pair.Value);
                        break;
                    case AlroliaConversionResultTypes.Warning:
                        this.ResultMessageDict.Add(HiveConversionResultTypes.Warning, pair.Value);
                        break;
                    case AlroliaConversionResultTypes.Information:
                        this.ResultMessageDict.Add(HiveConversionResultTypes.Information, pair.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// 変換結果 <変換結果の種類 <処理名, メッセージ>>
        /// </summary>
        public Dictionary<HiveConversionResultTypes, Dictionary<string, string>> ResultMessageDict
        {
            // The setter allows replacing the whole map, so callers cannot assume the instance
            // built in the constructor is still the one held.
            get;
            set;
        } = new Dictionary<HiveConversionResultTypes, Dictionary<string, string>>();
    }
}
