/*
 * Describes one chromatogram sample tied back to its source spectrum, and a read-only list of such
 * samples. Each point is an immutable struct holding the spectrum index, retention time, intensity
 * and base-X value. The collection reads one backing array for Count, the indexer and enumeration,
 * in array order. It is created through implicit conversions: a List is copied into a new array,
 * while an array is wrapped by reference.
 */
using System.Linq;
using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// BasedXValueで保持するクロマトクラス
    /// </summary>
    public struct SpectrumBasedChromatogramPoint : IChromatogramPoint
    {
        /// <summary>
        /// Spectrum[]中のindex
        /// </summary>
        private readonly int spectrumIndex;

        /// <summary>
        /// RT
        /// </summary>
        private readonly double retentionTime;

        /// <summary>
        /// 輝度値
        /// </summary>
        private readonly double intensity;

        /// <summary>
        /// BaseXの値=CE値も含む
        /// </summary>
        private readonly double baseXValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="spectrumIndex">スペクトルのindex</param>
        /// <param name="rt">RT</param>
        /// <param name="intensity">輝度値</param>
        /// <param name="baseX">BaseXの値</param>
        public SpectrumBasedChromatogramPoint(int spectrumIndex, double rt, double intensity, double baseX) {
            // The values are stored exactly as given, with no range or ordering checks, and the
            // readonly fields cannot change afterwards.
            this.spectrumIndex=spectrumIndex;
            this.retentionTime=rt;
            this.intensity=intensity;
            this.baseXValue=baseX;
        }

        /// <summary>
        /// Spectrumのindex
        /// </summary>
        public int SpectrumIndex { get => spectrumIndex; }

        /// <summary>
        /// RT
        /// </summary>
        public double RetentionTime { get => retentionTime; }

        /// <summary>
        /// 輝度値
        /// </summary>
        public double Intensity { get => intensity; }

        /// <summary>
        /// 暫定的なCEの値
        /// </summary>
        public double BaseXValue { get => baseXValue; }

        /// <summary>
        /// 文字列形式に変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            // Writes the four values comma-separated in the order index, retention time,
            // intensity, base X.
            return $"{SpectrumIndex}, {RetentionTime}, {Intensity}, {BaseXValue}";
        }
    }

    /// <summary>
    /// SpectrumBasedChromatogram配列を保持するクラス
    /// </summary>
    public class SpectrumBasedChromatogramPointCollection: System.Collections.Generic.IReadOnlyList<SpectrumBasedChromatogramPoint>
    {
        /// <summary>
        /// SpectrumBasedChromatogramの配列
        /// </summary>
        private SpectrumBasedChromatogramPoint[] ROs;

        /// <summary>
        /// SpectumBasedChromatogramの配列から初期化
        /// </summary>
        /// <param name="chroms">SpectumBasedChromatogram配列</param>
        internal SpectrumBasedChromatogramPointCollection(SpectrumBasedChromatogramPoint[] chroms) { ROs=chroms; }

        /// <summary>
        /// SpectumBasedChromatogramのリストから初期化
        /// </summary>
        /// <param name="chroms">SpectumBasedChromatogramのリスト</param>
        internal SpectrumBasedChromatogramPointCollection(System.Collections.Generic.List<SpectrumBasedChromatogramPoint> chroms) { ROs=chroms.ToArray(); }

        /// <summary>
        /// index番目のSpectumBasedChromatogramを取得
        /// </summary>
        /// <param name="index">配列index</param>
        /// <returns>SpectumBasedChromatogram</returns>
        public SpectrumBasedChromatogramPoint this[int index] => ROs[index];

        /// <summary>
        /// SpectumBasedChromatogramの個数
        /// </summary>
        public int Count => ROs.Length;
            
        /// <summary>
        /// SpectumBasedChromatogramオブジェクトを取得する列挙子
        /// </summary>
        /// <returns>SpectumBasedChromatogramの列挙子</returns>
        public System.Collections.Generic.IEnumerator<SpectrumBasedChromatogramPoint> GetEnumerator() {
            // Casting the array to IEnumerable<T> yields a typed enumerator, since an array's own
            // GetEnumerator is only non-generic. Items come back in array order, matching the
            // indexer.
            return ((System.Collections.Generic.IEnumerable<SpectrumBasedChromatogramPoint>)this.ROs).AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// SpectumBasedChromatogramオブジェクトを取得する列挙子
        /// </summary>
        /// <returns>SpectumBasedChromatogramの列挙子</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // Non-generic callers receive the same typed enumerator.
            return this.GetEnumerator();
        }

        /// <summary>
        /// List<SpectrumBasedChromatogram>からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="chrom">キャスト元</param>
        public static implicit operator SpectrumBasedChromatogramPointCollection(System.Collections.Generic.List<SpectrumBasedChromatogramPoint> chrom) {
            // The constructor copies the list with ToArray, so later additions or removals on the
            // list do not reach the collection.
            return new SpectrumBasedChromatogramPointCollection(chrom);
        }

        /// <summary>
        /// SpectrumBasedChromatogram[]からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="chrom">キャスト元</param>
        public static implicit operator SpectrumBasedChromatogramPointCollection(SpectrumBasedChromatogramPoint[] chrom) {
            // The array reference is kept as it is, so writes to the caller's array after
            // conversion show through the indexer and the enumerator.
            return new SpectrumBasedChromatogramPointCollection(chrom);
        }

        /// <summary>
        /// 文字列形式に変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            // Reports only the member count, not the points themselves.
            return $"SpectrumBasedChromatogramPointCollection with {Count} members.";
        }
    }
}
