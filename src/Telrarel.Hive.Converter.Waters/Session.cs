/// <summary>
/// 開始時刻、終了時刻とオプションを保持するクラスです。
/// </summary>
internal sealed class Session
{
  /// <summary>
  /// 開始時刻。
  /// </summary>
  private long startTime;
  /// <summary>
  /// 終了時刻。
  /// </summary>
  private long endTime = -1;
  /// <summary>
  /// 追加メタデータを保有するオブジェクト。
  /// </summary>
  private AnalysisOptions options = new AnalysisOptions();

  /// <summary>
  /// <see cref="startTime"/> を取得する。
  /// </summary>
  internal long StartTime()
  {
    return startTime;
  }

  /// <summary>
  /// <see cref="startTime"/> を設定する。
  /// </summary>
  internal void SetStartTime(long value)
  {
    startTime = value;
  }

  /// <summary>
  /// <see cref="endTime"/> を取得する。
  /// </summary>
  internal long EndTime()
  {
    return endTime;
  }

  /// <summary>
  /// <see cref="endTime"/> を設定する。
  /// </summary>
  internal void SetEndTime(long value)
  {
    endTime = value;
  }

  /// <summary>
  /// <see cref="options"/> を取得する。
  /// </summary>
  internal AnalysisOptions Options()
  {
    return options;
  }

  /// <summary>
  /// <see cref="options"/> を設定する。
  /// </summary>
  internal void SetOptions(AnalysisOptions value)
  {
    options = value;
  }
}
