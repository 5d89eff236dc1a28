using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// X座標と輝度値を持つ構造体Point
    /// </summary>
    public struct SpectrumPoint : ISpectrumPoint
    {
        /// <summary>
        /// X座標
        /// </summary>
        private readonly double x;

        /// <summary>
        /// 輝度値
        /// </summary>
        private readonly double intensity;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="intensity">輝度値</param>
        public SpectrumPoint(double x, double intensity) {
            this.x=x;
            this.intensity = intensity;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="intensity">輝度値</param>
        public SpectrumPoint(float x, float intensity) {
            // A float widens to double exactly, so 0.1f is stored as about 0.100000001490116
            // rather than 0.1.
            this.x=x;
            this.intensity=intensity;
        }

        /// <summary>
        /// X座標
        /// </summary>
        public double X { get => x; }

        /// <summary>
        /// 輝度値
        /// </summary>
        public double Intensity { get => intensity; }

        /// <summary>
        /// 文字列形式への変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            return $"{X}, {Intensity}";
        }
    }
}
