/// <summary>
/// 処理状態クラス
/// </summary>
internal sealed class ProcessingState
{
    /// <summary>開始ポジション</summary>
    private long startPosition;
    /// <summary>設定</summary>
    private RunSettings settings = new RunSettings();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ProcessingState()
    {
    }

    /// <summary>
    /// 開始ポジションを取得する処理
    /// </summary>
    /// <returns>開始ポジション</returns>
    internal long GetOffset()
    {
        // This is a plain field holder; it does no checking, so negative offsets or a null
        // settings value are stored as given.
        return this.startPosition;
    }

    /// <summary>
    /// 開始ポジションを設定する処理
    /// </summary>
    /// <param name="value">開始ポジション</param>
    internal void SetOffset(long value)
    {
        this.startPosition = value;
    }

    /// <summary>
    /// 設定を取得する処理
    /// </summary>
    /// <returns>設定</returns>
    internal RunSettings GetSettings()
    {
        return this.settings;
    }

    /// <summary>
    /// 設定を設定する処理
    /// </summary>
    /// <param name="value">設定</param>
    internal void SetSettings(RunSettings value)
    {
        this.settings = value;
    }
}
