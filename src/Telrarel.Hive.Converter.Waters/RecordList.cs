/*
 * Holds a list of Sample objects and gives read access by index, a count, and a way to join its
 * contents with another list's into a new list.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>サンプルレジストリクラス</summary>
internal sealed class RecordList
{
    /// <summary>サンプルのリストを取得や設定を行う</summary>
    private List<Sample> Samples { get; set; } = new List<Sample>();

    /// <summary>コンストラクタ</summary>
    public RecordList()
    {
    }

    /// <summary>サンプルの数を取得</summary>
    /// <returns>サンプルの数</returns>
    internal int CountItems()
    {
        return Samples.Count;
    }

    /// <summary>サンプルの取得</summary>
    /// <param name="dataSetIndex">サンプルのインデックス</param>
    /// <returns>サンプル</returns>
    internal Sample this[int dataSetIndex] => Samples[dataSetIndex];

    /// <summary>他のサンプルレジストリの中身をすべて結合</summary>
    /// <param name="other">結合する対象のサンプルレジストリ</param>
    /// <returns>結合したサンプルリスト</returns>
    internal List<Sample> Concatenate(RecordList other)
        => Samples.Concat(other.Samples).ToList();

    /// <summary>
    /// Shows only the number of samples, for example "Count: 3" for three.
    /// </summary>
    public override string ToString() => string.Format("Count: {0}", CountItems());
}
