/*
 * Detector that writes spectra into the owner's output and, on Stop, records which analysis type
 * its data belongs to. ResetState clears the quantitative analysis type to NONE, and each call to
 * Analyze writes one spectrum. Stop registers the result against the detector count after the base
 * stop has run.
 */
using System;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;


#pragma warning disable CS1591
/// <summary>
/// 定量解析種別を保持し、スペクトルデータを書き出す検出器
/// </summary>
internal sealed class QuantificationTask : DetectorBase, IAlroliaQuanAnalysis, IAlroliaDetector, IItemContainer, IRunnable
{
    private AlroliaQuanAnalysisTypes _analysisType;

    public QuantificationTask(AppContext anadataHandler) : base(anadataHandler)
    {
    }

    /// <summary>
    /// 素材定量解析種別
    /// </summary>
    public AlroliaQuanAnalysisTypes GetAnalysisType()
    {
        return _analysisType;
    }

    /// <summary>
    /// 素材定量解析種別
    /// </summary>
    public void SetAnalysisType(AlroliaQuanAnalysisTypes value)
    {
        _analysisType = value;
    }

    /// <summary>
    /// 開始
    /// </summary>
    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// 終了
    /// </summary>
    public override void Stop()
    {
        // The base Stop runs first. Then bpr on Owner.my() receives the detector count with Qual
        // for an MS detector, or Ultravioletvisible for any other detector type.
        base.Stop();

        // 検出器情報としてMSが設定されている場合
        if (GetDetectorType() == AlroliaDetectorTypes.MS)
        {
            // 素材解析種別としてMSが設定
            Owner.my().bpr(GetDetectorCount(), AlroliaAnalysisTypes.Qual);
            return;
        }
        // 素材解析種別として吸光光度計を設定
        Owner.my().bpr(GetDetectorCount(), AlroliaAnalysisTypes.Ultravioletvisible);
    }

    /// <summary>
    /// 状態の初期化
    /// </summary>
    protected override void ResetState()
    {
        base.ResetState();

        // 素材解析種別を初期化する
        SetAnalysisType(AlroliaQuanAnalysisTypes.NONE);
    }

    /// <summary>
    /// 項目のクリア
    /// </summary>
    public override void ClearItems()
    {
        base.ClearItems();
    }

    /// <summary>
    /// スペクトル情報
    /// </summary>
    /// <param name="mzArray">質量対電荷比配列</param>
    /// <param name="intensityArray">強度配列</param>
    public void Analyze(double[] mzArray, double[] intensityArray)
    {
        // スペクトル解析データ作成
        BinaryChunk processSpecData = apf();
        // mzArray must not be null, because its Length is read here before anything is written.
        processSpecData.GetData().cit().pk(mzArray.Length);


        SectionWriter dataRecord = Owner.nk().kt();
        // The chunk is added to the record's items before its data is written.
        dataRecord.GetItems().Add(processSpecData);

        // ピーク追加
        if (GetDetectorType() == AlroliaDetectorTypes.MS)
        {
            dataRecord.WriteItemData(processSpecData, mzArray, intensityArray, Owner.nk().kv().MsIntensityAccuracyPower());
        }
        else
        {
            dataRecord.WriteItemData(processSpecData, mzArray, intensityArray, Owner.nk().kv().AnalogIntensityAccuracyPower());
        }

        // After each spectrum is written, the collection returned by __nfc418c4b90dadb7dc880bf3d
        // is cleared.
        __nfc418c4b90dadb7dc880bf3d().Clear();
    }
}
#pragma warning restore CS1591
