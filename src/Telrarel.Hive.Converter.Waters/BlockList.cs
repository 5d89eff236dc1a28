using System;
using System.Collections.Generic;

/// <summary>
/// 要素のリストを表します。
/// </summary>
internal sealed class BlockList
{
  /// <summary>
  /// 要素のリスト。
  /// </summary>
  private List<SessionState> items = new List<SessionState>();

  /// <summary>
  /// スタンプ値。
  /// </summary>
  private long stamp;

  /// <summary>
  /// 要素のリストを取得します。
  /// </summary>
  private List<SessionState> Items()
  {
    // Items starts as an empty list and nothing in this class adds to it, so Size is zero unless
    // the list is replaced.
    return items;
  }

  /// <summary>
  /// 要素のリストを設定します。
  /// </summary>
  private void SetItems(List<SessionState> value)
  {
    items = value;
  }

  /// <summary>
  /// 要素数を取得します。
  /// </summary>
  internal int Size()
  {
    return Items().Count;
  }

  /// <summary>
  /// 指定したインデックスにある要素を取得します。
  /// </summary>
  /// <param name="index">要素のインデックス</param>
  /// <returns>指定したインデックスにある要素</returns>
  internal SessionState this[int index]
  {
    get
    {
      // Out-of-range indices throw from the underlying List.
      return Items()[index];
    }
  }

  /// <summary>
  /// スタンプ値を取得。
  /// </summary>
  /// <returns></returns>
  internal long Stamp()
  {
    return stamp;
  }
  internal void SetStamp(long value)
  {
    stamp = value;
  }

  /// <summary>
  /// 要素数を文字列で返します。
  /// </summary>
  /// <returns></returns>
  public override string ToString()
  {
    // Only the count is shown, not the stamp or the items.
    return String.Format("Count:{0}", Size());
  }
}
