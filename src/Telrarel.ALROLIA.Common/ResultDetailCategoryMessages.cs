/*
 * Fixed table mapping each AlroliaResultDetailCategoryTags value to a Japanese display label.
 * Labels are listed as tuples, indexed once into a dictionary during static initialization, and
 * GetDescriptionsByCategory returns that one dictionary each time.
 */
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

internal static class ResultDetailCategoryMessages
{
    /// <summary>
    /// 静的にメッセージコードを登録.
    /// </summary>
    private static List<(AlroliaResultDetailCategoryTags, string)> _list = new List<(AlroliaResultDetailCategoryTags, string)>()
    {
        (AlroliaResultDetailCategoryTags.AgRetrieveDiaInfo,
            "リトリーブ情報：A1"),
        (AlroliaResultDetailCategoryTags.AgMultiplePrecursor,
            "見つからないまたは複数の表現型：A2"),
        (AlroliaResultDetailCategoryTags.AgMrmMissMatch,
            "MRM情報らしきもの(不整合)：A3"),
        (AlroliaResultDetailCategoryTags.AgAnalogAnalysisList,
            "アナログ解析データリスト：A4"),
        (AlroliaResultDetailCategoryTags.SxSampleError,
            "サンプルエラー"),
        (AlroliaResultDetailCategoryTags.TfSrmTableInfo,
            "TF情報：T1"),
        (AlroliaResultDetailCategoryTags.SzCompoundToEvent,
            "化合物->イベント対応：Z1"),
        (AlroliaResultDetailCategoryTags.SzEventToCompound,
            "イベント->化合物対応：Z1-"),
        (AlroliaResultDetailCategoryTags.SzCompoundComment1RtRange,
            "Z2コメント: RT区間情報部分：Z2-1"),
        (AlroliaResultDetailCategoryTags.SzUnusedRefIon,
            "Z2-5" +
            "ISTD補正に使われない参照イオン"),
        (AlroliaResultDetailCategoryTags.PrecursorNotFound,
            "Z2-7" +
            "見つからないprecursor param"),
        (AlroliaResultDetailCategoryTags.AnalogAnalysis,
            "アナログ解析データリスト：A4"),

        (AlroliaResultDetailCategoryTags.NoDataSample,
            "No-Dataサンプル"),
    };


    /// <summary>
    /// Built from _list, which must be declared above it because static fields initialize in order.
    /// Tags must be unique or ToDictionary throws and type initialization fails. Labels may repeat:
    /// AgAnalogAnalysisList and AnalogAnalysis both map to the same A4 text.
    /// </summary>
    private static readonly Dictionary<AlroliaResultDetailCategoryTags, string> _tagKeyDic =
        _list.ToDictionary(a => a.Item1, a => a.Item2);

    /// <summary>
    /// Hands out the shared dictionary itself, so callers see the same instance and any edits to
    /// it.
    /// </summary>
    internal static Dictionary<AlroliaResultDetailCategoryTags, string> GetDescriptionsByCategory()
    {
        return _tagKeyDic;
    }



}
