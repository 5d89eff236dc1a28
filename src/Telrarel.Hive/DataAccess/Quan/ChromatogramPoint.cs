using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// Quan用クロマトグラムの構造体
    /// </summary>
    public struct ChromatogramPoint : IChromatogramPoint
    {
        /// <summary>
        /// RT
        /// </summary>
        private readonly double retentionTime;

        /// <summary>
        /// 輝度値
        /// </summary>
        private readonly double intensity;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="rt">RT</param>
        /// <param name="intensity">輝度値</param>
        public ChromatogramPoint(double rt, double intensity) {
            this.retentionTime=rt;
            this.intensity = intensity;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="rt">RT</param>
        /// <param name="intensity">輝度値</param>
        public ChromatogramPoint(float rt, float intensity) {
            // A float widens to double exactly, so 0.1f is stored as about 0.100000001490116
            // rather than 0.1.
            this.retentionTime=rt;
            this.intensity=intensity;
        }

        /// <summary>
        /// RT
        /// </summary>
        public double RetentionTime { get => retentionTime; }

        /// <summary>
        /// 輝度値
        /// </summary>
        public double Intensity { get => intensity; }

        /// <summary>
        /// 文字列形式に変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            return $"{RetentionTime}, {Intensity}";
        }
    }
}
