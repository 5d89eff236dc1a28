/*
 * Wraps an array of x/intensity points as a read-only list. Count and the indexer read the array
 * directly, and enumeration follows array order. Implicit conversions build it from a List, which
 * is copied, or from an array, which is shared.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// 構造体Pointの配列を保持するクラス
    /// </summary>
    public class SpectrumPointCollection: System.Collections.Generic.IReadOnlyList<SpectrumPoint>
    {
        /// <summary>
        /// SpectumPointの配列
        /// </summary>
        private SpectrumPoint[] ROs;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="spectrum">SpectrumPointの配列</param>
        internal SpectrumPointCollection(SpectrumPoint[] spectrum) { ROs=spectrum; }

        /// <summary>
        /// index番目のSpectumPointを取得
        /// </summary>
        /// <param name="index">配列index</param>
        /// <returns>SpectumPoint</returns>
        public SpectrumPoint this[int index] => ROs[index];

        /// <summary>
        /// SpectumPointの個数
        /// </summary>
        public int Count => ROs.Length;

        /// <summary>
        /// SpectumPointオブジェクトを取得する列挙子
        /// </summary>
        /// <returns>SpectumPointの列挙子</returns>
        public System.Collections.Generic.IEnumerator<SpectrumPoint> GetEnumerator() {
            // The cast gives a typed enumerator over the array, because the array's own
            // GetEnumerator is non-generic.
            return ((System.Collections.Generic.IEnumerable<SpectrumPoint>)this.ROs).AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// SpectumPointオブジェクトを取得する列挙子
        /// </summary>
        /// <returns>SpectumPointの列挙子</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // Delegates to the typed enumerator so both interfaces walk the same sequence.
            return this.GetEnumerator();
        }

        /// <summary>
        /// List<SpectrumPoint>からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="spectrum">キャスト元</param>
        public static implicit operator SpectrumPointCollection(List<SpectrumPoint> spectrum) {
            // ToArray takes a snapshot, so later edits to the list are not seen.
            return new SpectrumPointCollection(spectrum.ToArray());
        }

        /// <summary>
        /// SpectrumPoint[]からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="spectrum">キャスト元</param>
        public static implicit operator SpectrumPointCollection(SpectrumPoint[] spectrum) {
            // No copy is made, so the collection and the caller share this array.
            return new SpectrumPointCollection(spectrum);
        }

        /// <summary>
        /// 文字列形式に変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            // Shows the count only.
            return $"SpectrumPointCollection with {Count} members.";
        }
    }
}
