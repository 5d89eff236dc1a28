/// <summary>
/// チャネルに記録されているデータ型から特定の判定をするためのヘルパー定義クラスです。
/// </summary>
internal static class EdExtensions
{
  /// <summary>
  /// 指定された型が特定の複合ファンクションの型か判定する。
  /// </summary>
  /// <param name="category">判定する型。</param>
  /// <returns>該当する場合は true。それ以外の場合は false。</returns>
  public static bool IsBreak(this Category category)
  {
    // The test is an exact match against the four composite TSPS categories; every other value,
    // including any category added later, gives false.
    if (category == Category.Ms2CompositeTSPSFunction || category == Category.AtofMs2CompositeTSPSFunction ||
      category == Category.SaMs2CompositeTSPSFunction || category == Category.EifMs2CompositeTSPSFunction)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// 指定された型が特定のファンクションの型の範囲にあるか判定する。
  /// </summary>
  /// <param name="category">判定する型。</param>
  /// <returns>該当する場合は true。それ以外の場合は false。</returns>
  public static bool IsRange(this Category category)
  {
    // Despite the method name, this is an exact list of five categories, not a comparison of
    // numeric enum bounds.
    if (category == Category.AMs2Function || category == Category.BMs2Function || category == Category.CMs2Function ||
        category == Category.MsAMs2Function || category == Category.MsBMs2Function)
    {
      return true;
    }
    return false;
  }
}
