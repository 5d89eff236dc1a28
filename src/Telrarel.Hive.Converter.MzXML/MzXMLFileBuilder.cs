/*
 * Holds three internal classes used by the converter. SettingsAdapter stores a start-scan position
 * and an item list itself, and passes end scan, step size, scan rate and dwell time through to the
 * AppContext's scan settings. Its Stop method closes a conversion in a fixed order: build an
 * index, commit, close the connection, record the finish, then write the scan counter. CvRegistry
 * builds its CV lookup tables once, in a static constructor, from ModelData and turns
 * "prefix:number" strings or CVID values into parameter sets. CvSaxHandler reads a "run" element
 * and uses CvRegistry to fill a CvParam.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.PWizXML;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using Telrarel.ALROLIA.Common;

/// <summary>
/// スキャン設定と項目を保持し、変換処理の開始・終了を行うクラス。
/// </summary>
internal sealed class SettingsAdapter : IAlroliaScanSettings, IItemContainer, IRunnable
{
    /// <summary>
    /// Source of the scan settings, status recorder and database accessor; every pass-through
    /// getter and setter below reads it again on each call rather than caching values.
    /// </summary>
    private AppContext appContext;

    /// <summary>
    /// The only scan value kept in this object rather than in the scan settings; SetPosition writes
    /// it, GetStartScan reads it, and Stop saves it through WriteScanCounter.
    /// </summary>
    private int scanCount;

    /// <summary>
    /// SetItems replaces this reference, and AddItem then adds to whichever list is current, so a
    /// list handed to SetItems is changed by later AddItem calls.
    /// </summary>
    private List<INamedItem> items = new List<INamedItem>();

    /// <summary>
    /// アプリケーションコンテキストを指定してクラスを初期化する。
    /// </summary>
    public SettingsAdapter(AppContext appContext)
    {
        this.appContext = appContext;
    }

    public int GetStartScan()
    {
        return scanCount;
    }

    public void SetPosition(int value)
    {
        scanCount = value;
    }

    public List<INamedItem> GetItems()
    {
        return items;
    }

    public void SetItems(List<INamedItem> value)
    {
        items = value;
    }

    public int GetEndScan()
    {
        return appContext.GetScanSettings().GetEndScan();
    }

    public void SetEndScan(int value)
    {
        appContext.GetScanSettings().SetEndScan(value);
    }

    public int GetStepSize()
    {
        return appContext.GetScanSettings().GetStepSize();
    }

    public void SetStepSize(int value)
    {
        appContext.GetScanSettings().SetStepSize(value);
    }

    public int GetScanRate()
    {
        return appContext.GetScanSettings().GetScanRate();
    }

    public void SetScanRate(int value)
    {
        appContext.GetScanSettings().SetScanRate(value);
    }

    public int GetDwellTime()
    {
        return appContext.GetScanSettings().GetDwellTime();
    }

    public void SetDwellTime(int value)
    {
        appContext.GetScanSettings().SetDwellTime(value);
    }

    public void AddItem(INamedItem item)
    {
        GetItems().Add(item);
    }

    private Dictionary<string, string> GetAdditionalInformation(IDictionary<string, INamedItem> dictionary, string[] ignoreKeys)
    {
        var regex = new Regex(@"ADD_(.*)((:?pos)|(:?neg))_NAME");
        var exceptKeys = new[] { "MZ1scan" };
        var ignoreKeysArray = ignoreKeys ?? new string[0];
        return dictionary
            .Select(n => {
                var match = regex.Match(n.Key);
                if (match.Success)
                {
                    return new { Key = match.Groups[1].Value, Value = n.Value.GetDescription() };
                }

                if (exceptKeys.Contains(n.Key) && !string.IsNullOrWhiteSpace(n.Value.GetDescription()))
                {
                    return new { Key = n.Key, Value = n.Value.GetDescription() };
                }

                if (!ignoreKeysArray.Contains(n.Key))
                {
                    return new { Key = n.Key, Value = n.Value.GetDescription() };
                }

                return null;
            })
            .Where(n => n != null)
            .ToDictionary(n => n.Key, n => n.Value);
    }

    public void Start()
    {
        // Only records the start; no database work happens here.
        appContext.GetStatusRecorder().Record(RecordTag.ConversionStarted);
    }

    public void Stop()
    {
        // CreateDB needs the accessor's current path and open connection, so it must run before
        // Commit and CloseConnection; the scan counter is written only after the finish is
        // recorded.
        CreateDB(); //データベースにコネクトしインデックス作成
        appContext.GetDBSearchModel().GetDatabaseAccessor().Commit();
        appContext.GetDBSearchModel().GetDatabaseAccessor().CloseConnection(); //データベースとの接続を解除
        appContext.GetStatusRecorder().Record(RecordTag.ConversionFinished);
        appContext.GetScanSettings().WriteScanCounter(GetStartScan());
    }

    // データベースにインデックス作成
    private void CreateDB()
    {
        var mzXMLPath = appContext.GetDBSearchModel().GetDatabaseAccessor().GetCurrentPath();
        // The index table is created under the MD5 hash of the accessor's current path, so the
        // same path always gives the same key.
        appContext.GetDBSearchModel().GetDatabaseAccessor().GetDBIndexCreator().GetIndexTable().Create(KeyValueCodec.ComputeMd5Hash(mzXMLPath));
    }
}

/// <summary>
/// 既定の処理状態を表すCVパラメータコンテナです。
/// </summary>
internal sealed class DefaultProcessorState : CvParamContainer
{
}

/// <summary>
/// CV-ID文字列およびCVID列挙値とCVパラメータセットとの変換を行うクラスです。
/// </summary>
internal sealed class CvRegistry
{
    /// <summary>
    /// CVIDをキーにした辞書
    /// </summary>
    internal static readonly IDictionary<CVID, CvParameterSet> ByCvId;

    /// <summary>
    /// CV定義情報の辞書
    /// </summary>
    internal static readonly IDictionary<string, ControlledVocabulary> CvsById;

    /// <summary>
    /// 登録済みのCVID一覧
    /// </summary>
    internal static readonly IList<CVID> RegisteredIds = new List<CVID>();

    /// <summary>
    /// 有効なCV-IDの接頭辞リスト
    /// </summary>
    internal static readonly IList<string> KnownPrefixes = new List<string>
    {
        CVConstant.MS_PREFIX,
        CVConstant.CUSTOM,
        CVConstant.VAR_MOD_PREFIX,
        CVConstant.UO_PREFIX,
        CVConstant.FIX_MOD_PREFIX,
    };

    /// <summary>
    /// Runs once, before CvRegistry is first used. ToDictionary forces the Select to run, and that
    /// is what fills RegisteredIds. A duplicate accession makes ToDictionary throw. A relation or
    /// item whose id is missing from Documents makes ByCvId[n.Key] throw. Either exception fails
    /// type initialization.
    /// </summary>
    static CvRegistry()
    {
        // Each document becomes one parameter set: identifier to accession, title to name, subject
        // to value, author to unit name, and published flag to enabled.
        ByCvId = ModelData.Documents
            .Select(n => {
                RegisteredIds.Add(n.GetIdentifier());

                var parameterSet = new CvParameterSet();
                parameterSet.SetAccession(n.GetIdentifier());
                parameterSet.SetName(n.GetTitle());
                parameterSet.SetValue(n.GetSubject());
                parameterSet.SetUnitName(n.GetAuthor());
                parameterSet.SetIsEnabled(n.GetIsPublished());
                return parameterSet;
            })
            .ToDictionary(n => n.GetAccession(), n => n);

        // Grouping by first id means each term gets one SetParents call holding all its second
        // ids; child relations below follow the same pattern.
        ModelData.ParentRelations
            .GroupBy(n => n.GetFirstId())
            .ForEach(n => ByCvId[n.Key].SetParents(n.Select(n_ => n_.GetSecondId()).ToList()));

        ModelData.ChildRelations
            .GroupBy(n => n.GetFirstId())
            .ForEach(n => ByCvId[n.Key].SetChildren(n.Select(n_ => n_.GetSecondId()).ToList()));

        // A lookup rather than a dictionary, so one name may map to several ids within a CV.
        ModelData.Items
            .GroupBy(n => n.GetCvId())
            .ForEach(n => ByCvId[n.Key].SetTermsByName(n.ToLookup(n_ => n_.GetName(), n_ => n_.GetId())));

        ModelData.TermInfos
            .GroupBy(n => n.CvId())
            .ForEach(n => ByCvId[n.Key].SetKeys(n.Select(n_ => n_.Value()).ToList()));

        ModelData.Parameters
            .GroupBy(n => n.Id())
            .ForEach(n => ByCvId[n.Key].SetValuesByKey(n.ToLookup(n_ => n_.Name(), n_ => n_.Value())));

        // CV定義情報
        CvsById = new Dictionary<string, ControlledVocabulary>()
        {
            [CVConstant.MS_PREFIX] = new ControlledVocabulary
            {
                FullName = CVConstant.MS_FULLNAME,
                URI = CVConstant.MS_FULLNAME_URI,
                ID = CVConstant.MS_PREFIX,
                Version = CVConstant.MS_VERSION_1_1_0,
            },
            [CVConstant.FIX_MOD_PREFIX] = new ControlledVocabulary
            {
                FullName = CVConstant.FIX_MOD_FULLNAME,
                URI = CVConstant.FIX_MOD_FULLNAME_URI,
                ID = CVConstant.FIX_MOD_PREFIX,
                Version = CVConstant.FIX_MOD_VERSION_20090609,
            },
            [CVConstant.UO_PREFIX] = new ControlledVocabulary
            {
                FullName = CVConstant.UO_PREFIX,
                URI = CVConstant.UO_FULLNAME_URI,
                ID = CVConstant.UO_PREFIX,
                Version = CVConstant.UO_VERSION_12_05_10,
            },
            [CVConstant.VAR_MOD_PREFIX] = new ControlledVocabulary
            {
                FullName = CVConstant.VAR_MOD_PREFIX,
                URI = CVConstant.MS_FULLNAME_URI,
                ID = CVConstant.VAR_MOD_PREFIX,
                Version = CVConstant.MS_VERSION_1_1_0,
            },
            [CVConstant.CUSTOM] = new ControlledVocabulary
            {
                ID = CVConstant.CUSTOM,
                Version = CVConstant.MS_VERSION_1_1_0,
            },
        };
    }

    /// <summary>
    /// CV-ID文字列を受け取り、CVパラメータセットを返します。
    /// </summary>
    /// <param name="cvid">CV-ID文字列</param>
    /// <returns>CVパラメータセット</returns>
    internal static CvParameterSet Resolve(string cvid)
    {
        // Null or empty input is not an error; it resolves to the unknown entry.
        if (string.IsNullOrEmpty(cvid))
        {
            return Resolve(CVID.CVID_Unknown);
        }

        // Prefixes are tried in list order with a case-insensitive match, so the first one that
        // fits wins. The position i is kept because it sets the numeric block in the CVID.
        var prefix = KnownPrefixes.Select((n, i) => new { prefix = n, index = i }).FirstOrDefault(n => cvid.StartsWith(n.prefix, StringComparison.InvariantCultureIgnoreCase));
        // An empty prefix would match every string, so it is treated like no match.
        if (prefix == null || string.IsNullOrEmpty(prefix.prefix))
        {
            return Resolve(CVID.CVID_Unknown);
        }
        else if ((cvid.Length < (prefix.prefix.Length + 2)) || (cvid[prefix.prefix.Length] != ':'))
        {
            return Resolve(CVID.CVID_Unknown);
        }

        int intCvid = 0;
        // Everything after the colon must parse as an int. Non-numeric text or a value too large
        // for int falls back to unknown.
        if (!int.TryParse(cvid.Substring(prefix.prefix.Length + 1), out intCvid))
        {
            return Resolve(CVID.CVID_Unknown);
        }

        // Each prefix owns a block of 100000000 values picked by its list position. For example, a
        // prefix at index 2 with number 12 gives 2*100000000+12 = 200000012. Reordering
        // KnownPrefixes would change every resulting CVID.
        var cvidConvert = (CVID)((prefix.index * 100000000) + intCvid);
        if (ByCvId.ContainsKey(cvidConvert))
        {
            return ByCvId[cvidConvert];
        }

        // A well-formed unit-ontology id that is not registered falls back to unknown. A
        // well-formed id under any other prefix throws, with the computed CVID in the message.
        if (prefix.prefix == CVConstant.UO_PREFIX)
        {
            return ByCvId[CVID.CVID_Unknown];
        }
        else
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520017, null, null, new IndexOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "cvid:{0}はPWizCV構造体に未定義です。", cvidConvert)));
        }
    }

    /// <summary>
    /// CVID列挙値を受け取り、CVパラメータセットを返します。
    /// </summary>
    /// <param name="cvid">CVID列挙値</param>
    /// <returns>CVパラメータセット</returns>
    internal static CvParameterSet Resolve(CVID cvid)
    {
        // Both fallbacks in the string overload call this overload with CVID_Unknown, so that
        // entry has to be present in ByCvId or those fallbacks throw here too.
        if (ByCvId.ContainsKey(cvid))
        {
            return ByCvId[cvid];
        }

        throw new RawDataAccessException(MessageStore.ALROLIA520018, null, null, new ArgumentException(string.Format(CultureInfo.InvariantCulture, "cvidEnum:{0}は登録されていません。", cvid)));
    }
}

/// <summary>
/// PWizXMLを解析します。
/// </summary>
internal sealed class CvSaxHandler : SaxHandler
{
    /// <summary>
    /// 解析結果を格納するCVパラメータです。
    /// </summary>
    private CvParam cvParam;

    /// <summary>
    /// The given CvParam is filled in place by startElement; nothing is returned to the caller
    /// beyond the status.
    /// </summary>
    internal CvSaxHandler(CvParam cvParam)
    {
        this.cvParam = cvParam;
    }

    /// <inheritdoc />
    public override bool ShouldCallDelegateStartElementAgain => true;

    /// <inheritdoc />
    /// <exception cref="RawDataAccessException">
    /// <list type="bullet">
    /// <item>格納先が存在しない場合、または要素名が正しくない場合、例外が出力されます。</item>
    /// </list>
    /// </exception>
    public override ISaxStatus startElement(string name, ISaxAttributes attrs)
    {
        // Checked before the element name, so a missing target throws even for a valid element.
        if (this.cvParam == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520003, null, null, new NullReferenceException("mzMLFileが存在しません。"));
        }

        // Only a "run" element is accepted; any other name throws.
        if (name != "run")
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520004, null, "「" + name, null);
        }

        // If attrs is not an AttributeList, attr is null. Every attribute read then yields null,
        // the CV id and unit id stay unchanged, and the text is set to null.
        var attr = attrs as AttributeList;
        var defaultInstrumentConfigurationRef = attr?.GetAttribute("defaultInstrumentConfigurationRef")?.Value;
        if (!string.IsNullOrEmpty(defaultInstrumentConfigurationRef))
        {
            // The attribute value is resolved as a CV id string. An unrecognized or malformed
            // prefix stores the unknown accession, while a recognized prefix with an unregistered
            // number throws.
            this.cvParam.SetCvId(CvRegistry.Resolve(defaultInstrumentConfigurationRef).GetAccession());
        }

        // Set whether or not the id attribute exists, so an earlier text value is overwritten,
        // with null when the attribute is absent.
        this.cvParam.SetText(attr?.GetAttribute("id")?.Value);

        var defaultSourceFileRef = attr?.GetAttribute("defaultSourceFileRef")?.Value;
        if (!string.IsNullOrEmpty(defaultSourceFileRef))
        {
            this.cvParam.SetUnitId(CvRegistry.Resolve(defaultSourceFileRef).GetAccession());
        }

        // Done is returned only after all three attributes have been handled.
        return SaxStatus.Done;
    }
}
