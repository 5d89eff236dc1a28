using System;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// 共通オプション
    /// </summary>
    public static class CommonOption
    {
        /// <summary>
        /// ABF形式との互換モード
        /// </summary>
        public static bool EnableAbfCompatibleMode
        {
            // Process-wide static switch with no locking; changing it affects every converter in
            // the application domain.
            get;
            set;
        }
    }
}
