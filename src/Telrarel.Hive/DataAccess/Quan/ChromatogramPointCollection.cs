/*
 * Presents an array of retention-time/intensity points as a read-only list, where Count, the
 * indexer and the enumerator all read one backing array in its order. Implicit conversions build
 * it. A List is copied into a new array, while an array is wrapped without copying, so the
 * caller's later writes remain visible.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// ChromatogramPoint配列を保持するクラス
    /// </summary>
    public class ChromatogramPointCollection: System.Collections.Generic.IReadOnlyList<ChromatogramPoint>
    {
        /// <summary>
        /// ChromatogramPointの配列
        /// </summary>
        private ChromatogramPoint[] ROs;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="chrom">ChromatogramPointの配列</param>
        internal ChromatogramPointCollection(ChromatogramPoint[] chrom) { ROs=chrom; }

        /// <summary>
        /// ChromatogramPoint数
        /// </summary>
        public int Count => ROs.Length;

        /// <summary>
        /// index番目のChromatogramPointを取得
        /// </summary>
        /// <param name="index">配列index</param>
        /// <returns>index番目のChromatogramPoint</returns>
        public ChromatogramPoint this[int index] => ROs[index];

        /// <summary>
        /// ChromatogramPointオブジェクトを取得する列挙子
        /// </summary>
        /// <returns>ChromatogramPointの列挙子</returns>

        public IEnumerator<ChromatogramPoint> GetEnumerator() {
            // Casting to IEnumerable<ChromatogramPoint> picks the generic enumerator, which the
            // array's own GetEnumerator does not return.
            return ((IEnumerable<ChromatogramPoint>)this.ROs).AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// ChromatogramPointオブジェクトを取得する列挙子
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // Shares the typed enumerator with non-generic callers.
            return this.GetEnumerator();
        }

        /// <summary>
        /// List<ChromatogramPoint>からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="chrom">キャスト元</param>
        public static implicit operator ChromatogramPointCollection(List<ChromatogramPoint> chrom) {
            // The list is copied here, so the collection does not follow later list changes.
            return new ChromatogramPointCollection(chrom.ToArray());
        }

        /// <summary>
        /// ChromatogramPoint[]からコレクションクラスへのキャスト
        /// </summary>
        /// <param name="chrom">キャスト元</param>
        public static implicit operator ChromatogramPointCollection(ChromatogramPoint[] chrom) {
            // The array is wrapped directly, and element writes by its owner show through.
            return new ChromatogramPointCollection(chrom);
        }

        /// <summary>
        /// 文字列形式に変換
        /// </summary>
        /// <returns>文字列形式</returns>
        public override string ToString() {
            // Gives only the member count, not the points.
            return $"ChromatogramPointCollection with {Count} members.";
        }
    }
}
