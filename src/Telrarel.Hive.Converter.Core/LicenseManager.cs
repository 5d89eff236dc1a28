/*
 * Stops further use once the local clock reaches a fixed end time, by throwing a license exception
 * from a static check.
 */
using System;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// ライセンス管理
    /// </summary>
    public class LicenseManager
    {
        public LicenseManager()
        {
        }

        /// <summary>
        /// 終了日
        /// </summary>
        private static DateTime _endTime = new DateTime(2024, 10, 1);

        /// <summary>
        /// ライセンス確認
        /// </summary>
        public static void Confirm()
        {
            // Uses local time, and the comparison is inclusive, so the check already fails at
            // exactly the end time.
            if (DateTime.Now >= _endTime)
                throw new HiveLicenseCoreException("ライセンス");
        }
    }
}
