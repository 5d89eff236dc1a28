/*
 * Read-only view over a private list of SpectrumEntry, offering a count, index access and
 * concatenation.
 */
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS1591
/// <summary>
/// スペクトル項目のリストクラス
/// </summary>
internal sealed class ResultCollection
{
    // プロパティ
    private System.Collections.Generic.List<SpectrumEntry> _items = new System.Collections.Generic.List<SpectrumEntry>();

    public ResultCollection()
    {
    }

    private System.Collections.Generic.List<SpectrumEntry> Items()
    {
        return _items;
    }

    private void Items(System.Collections.Generic.List<SpectrumEntry> value)
    {
        _items = value;
    }

    /// <summary>
    /// 要素数
    /// </summary>
    internal int Count()
    {
        return Items().Count;
    }

    /// <summary>
    /// 添え字プロパティ
    /// </summary>
    /// <param name="index">添え字</param>
    /// <returns>添え字の位置の項目</returns>
    internal SpectrumEntry this[int index]
    {
        // Indexes the list directly, so an index outside 0..Count()-1 throws
        // ArgumentOutOfRangeException.
        get { return Items()[index]; }
    }

    internal System.Collections.Generic.List<SpectrumEntry> Concat(ResultCollection value)
    {
        // Builds a new list with this collection's items first, then those of value, and leaves
        // both collections unchanged; a null value throws.
        return Items().Concat(value.Items()).ToList();
    }

    /// <summary>
    /// 文字列化
    /// </summary>
    /// <returns>要素数を含む文字列</returns>
    public override string ToString()
    {
        // For example, three items give "count:3".
        return string.Format("count:{0}", Count());
    }
}
#pragma warning restore CS1591
