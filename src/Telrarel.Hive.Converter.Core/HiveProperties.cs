/*
 * Keeps process-wide format versions: the static constructor takes this assembly's version as the
 * latest version and starts the selected version from it. Only the selected version can be changed
 * from outside.
 */
using System;
using System.Reflection;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Hiveの設定情報クラス
    /// </summary>
    public class HiveProperties
    {
        static HiveProperties()
        {
            SetLatestVersion(HiveProperties.GetAssemblyVersion());
            // Must follow the line above; run earlier, LatestVersion would still be null and so
            // would the selected version.
            SelectedFileFormatVersion = LatestVersion;
        }

        /// <summary>
        /// ファイル変換時に選択されたデータ形式バージョン
        /// </summary>
        public static Version SelectedFileFormatVersion
        {
            get;
            set;
        }

        /// <summary>
        /// HVEファイルの最新バージョン
        /// </summary>
        public static Version LatestVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// 最新バージョンの設定
        /// </summary>
        /// <param name="value"></param>
        private static void SetLatestVersion(Version value)
        {
            LatestVersion = value;
        }

        internal static Version GetAssemblyVersion()
        {
            return typeof(HiveProperties).Assembly.GetName().Version;
        }
    }
}
