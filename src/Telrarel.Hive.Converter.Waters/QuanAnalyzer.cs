/*
 * Detector channel that turns raw x/y series into chromatogram blocks and, at shutdown, records
 * its buffer size as a hit. Each Quantify call creates a session state, sizes its header from the
 * x count, appends it to the current index entry, writes the data, and then empties the labels.
 * The Opti detector type picks the analog intensity accuracy for writing and DAD for the hit
 * record, while every other type uses MS accuracy and Quan. ClearState resets the quantitation
 * type to NA after the base reset.
 */
using Telrarel.ALROLIA.Common;

/// <summary>
/// 検出器チャネルのデータを変換するクラスです。
/// </summary>
internal sealed partial class QuanAnalyzer : DetectorBase, IQuantChannel, IDetectorChannel, ILabelHolder, ILifecycle
{
  /// <summary>
  /// 定量解析のタイプ。
  /// </summary>
  private AlroliaQuanAnalysisTypes quanAnalysisType;

  /// <summary>
  /// 新しいインスタンスを初期化する。
  /// </summary>
  public QuanAnalyzer(AnalysisSession session) : base(session)
  {
  }

  /// <summary>
  /// <see cref="quanAnalysisType"/> を取得または設定する。
  /// </summary>
  public AlroliaQuanAnalysisTypes QuanAnalysisType() => quanAnalysisType;

  public void QuanAnalysisType(AlroliaQuanAnalysisTypes value) => quanAnalysisType = value;

  /// <summary>
  /// 初期化処理を実行する。
  /// </summary>
  public override void Initialize()
  {
    base.Initialize();    
  }

  /// <summary>
  /// 終了処理を実行し、検出器の種類に応じた解析タイプを登録する。
  /// </summary>
  public override void Shutdown()
  {
    base.Shutdown();
    if (DetectorType() == AlroliaDetectorTypes.Opti)
    {
      owner.GetProgress().RecordHit(BufferSize(), AlroliaAnalysisTypes.DAD);
    }
    else
    {
      owner.GetProgress().RecordHit(BufferSize(), AlroliaAnalysisTypes.Quan);
    }
  }

  /// <summary>
  /// チャネルの状態を解除する。
  /// </summary>
  protected override void ClearState()
  {
    base.ClearState();
    QuanAnalysisType(AlroliaQuanAnalysisTypes.NA);
  }

  /// <summary>
  /// 更新処理を実行する。
  /// </summary>
  public override void Refresh()
  {
    base.Refresh();
  }

  /// <summary>
  /// 生データを変換して書き出す。
  /// </summary>
  public void Quantify(double[] xValues, double[] yValues)
  {
    SessionState state = CreateSessionState();

    // The channel count is taken from xValues only; yValues is not checked against it here.
    state.GetScanData().GetChromatogramHeader().SetChannelCount(xValues.Length);
    ChunkWriter writer = owner.GetIndex().GetCurrentEntry();

    // The state joins the entry's block list before its data is written.
    writer.GetBlocks().Add(state);

    if (DetectorType() == AlroliaDetectorTypes.Opti)
    {
      writer.WriteBlockData(state, xValues, yValues, owner.GetIndex().GetContentInfo().GetAnalogIntensityAccuracyPower());
    }
    else
    {
      writer.WriteBlockData(state, xValues, yValues, owner.GetIndex().GetContentInfo().GetMsIntensityAccuracyPower());
    }

    // Labels gathered for this block are dropped, so the next call starts with an empty set.
    Labels().Clear();
  }
}
