/*
 * Parses a text method file line by line as soon as the parser is constructed. It collects mass
 * spectrometer settings for each module ordinal and keeps one instrument name. OpenMethodFile runs
 * a small state machine: lines starting with known header prefixes switch the current section and
 * sometimes set the module ordinal, and only lines inside three of the sections reach a handler.
 * Each handler matches RegexDataItem against the line and passes typed values to
 * SetMassSpectrometerInfo, which creates the per-module MsAcqInfo on first use and drops empty or
 * invalid values. Callers read the results afterwards through GetAcqInfos and GetCurrentName.
 */
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// メソッドファイルの読み込み用クラス。
/// </summary>
internal sealed class MsAcqParser
{
    #region 列挙型

    /// <summary>格納タイプ</summary>
    internal enum PropertyKind
    {
        /// <summary>
        /// Selects which MsAcqInfo setter SetMassSpectrometerInfo calls with the boxed value; no
        /// caller in this class passes None, which would fall to the default branch and store
        /// nothing.
        /// </summary>
        None = 0,
        SampleData = 1,
        Polarity = 2,
        RepeatingTime = 3,
        MinCycleTime = 4,
        MsEnabled = 5,
    }

    /// <summary>解析中のセクション</summary>
    internal enum SectionKind
    {
        /// <summary>
        /// Only LcModule, MsModule and MsAcqSsCurveParam make OpenMethodFile hand lines to a
        /// handler; lines in every other section, including Normal, are skipped.
        /// </summary>
        Normal = 0,
        LcFrsm = 1,
        LcModule = 2,
        MsModule = 3,
        MsAcqPccParam = 4,
        MsAcqCseInit = 5,
        MsAcqMcode = 6,
        MsAcqSsCurveParam = 7,
        MsAcqHeader = 8,
        InjInfo = 9,
        RepeatingLinesMsAcqPccParam = 10,
        SsAcqParam = 11,
    }

    #endregion 列挙型

    #region フィールド

    /// <summary>ファイルパス</summary>
    private readonly string FilePath;

    /// <summary>
    /// 現在の名前（NULL可能）
    /// </summary>
    private string _CurrentName;

    /// <summary>
    /// メソッドファイル中に記述されているモジュールに対応した情報を返す辞書です。
    /// </summary>
    private readonly Dictionary<int, MsAcqInfo> _ModuleInfoDict = new Dictionary<int, MsAcqInfo>();

    /// <summary>モジュール序数を取り出す正規表現</summary>
    private static readonly Regex RegexModuleSeq = new Regex(StringLookup.GetString(-1660148064));

    /// <summary>データ項目を取り出す正規表現</summary>
    private static readonly Regex RegexDataItem = new Regex(StringLookup.GetString(-1660148094));

    #endregion フィールド

    #region コンストラクタ

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="methodFilePath">メソッドファイルのパス文字列</param>
    internal MsAcqParser(string methodFilePath)
    {
        // The file is parsed inside the constructor, so an unreadable file or a bad header ordinal
        // surfaces as an exception from the constructor itself; the path must be stored first
        // because OpenMethodFile reads it through GetFilePath.
        this.FilePath = methodFilePath;
        this.OpenMethodFile();
    }

    #endregion コンストラクタ

    #region メソッド

    /// <summary>ファイルパスを返します。</summary>
    internal string GetFilePath()
    {
        return this.FilePath;
    }

    /// <summary>現在の名前を返します。</summary>
    internal string GetCurrentName()
    {
        // Stays null until a line in the LC module section matches RegexDataItem.
        return this._CurrentName;
    }

    /// <summary>現在の名前を設定します。</summary>
    private void SetCurrentName(string name)
    {
        this._CurrentName = name;
    }

    /// <summary>モジュールごとの取得情報を返します。</summary>
    internal Dictionary<int, MsAcqInfo> GetAcqInfos()
    {
        // Returns the live dictionary rather than a copy, so changes made by a caller show up in
        // this parser's results; keys are module ordinals of 1 or more.
        return this._ModuleInfoDict;
    }

    /// <summary>メソッドファイルを開いて解析します</summary>
    /// <exception cref="RawDataAccessException">このメソッドが正常に終了しなかった場合、本例外(メソッドファイルの解析に失敗)がスローされます。</exception>
    private void OpenMethodFile()
    {
        // 念のためにクリア
        this.GetAcqInfos().Clear();

        // メソッドファイルを開く
        using (StreamReader sr = new StreamReader(this.GetFilePath()))
        {
            // ファイルを終端まで読み取る
            SectionKind state = SectionKind.Normal;
            // Holds the ordinal taken from the latest section header that carries one; it persists
            // across lines until another header replaces it or the reset line is seen.
            int moduleSeq = 0;
            // Peek returns -1 only at end of stream, so ReadLine inside the loop does not return
            // null.
            while (sr.Peek() >= 0)
            {
                // ファイルを1行ずつ読み取る
                string sLine = sr.ReadLine();

                // モジュール情報の初期化
                if (sLine.StartsWith(StringLookup.GetString(-1660147819)))
                {
                    // The same prefix also ends the current section further down (state Normal),
                    // so one line both clears the ordinal and closes the section; this check sits
                    // outside the chain below.
                    moduleSeq = 0;
                }

                // セクション開始行のチェック

                // 各セクションの開始行を見つけたら、解析中のセクションを更新する。
                if (sLine.StartsWith(StringLookup.GetString(-1660148372), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The prefixes are tested in order with case ignored, and the first match
                    // wins; a header line never reaches the section handlers, because they sit in
                    // the final else.
                    state = SectionKind.LcFrsm;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148354), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.LcModule;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148402), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsModule;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148386), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqPccParam;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148437), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqPccParam;
                    // Group 1 of RegexModuleSeq holds the ordinal digits; a header without a match
                    // yields 0.
                    Match ma = RegexModuleSeq.Match(sLine);
                    moduleSeq = ma.Success ? int.Parse(ma.Groups[1].Value) : 0;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148476), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqCseInit;
                    Match ma = RegexModuleSeq.Match(sLine);
                    moduleSeq = ma.Success ? int.Parse(ma.Groups[1].Value) : 0;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148472), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqMcode;
                    Match ma = RegexModuleSeq.Match(sLine);
                    moduleSeq = ma.Success ? int.Parse(ma.Groups[1].Value) : 0;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148452), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqSsCurveParam;
                    // This ordinal is what ExtractStepTime receives; if the header carries none it
                    // stays 0, and SetMassSpectrometerInfo throws on the first step-time key
                    // found.
                    Match ma = RegexModuleSeq.Match(sLine);
                    moduleSeq = ma.Success ? int.Parse(ma.Groups[1].Value) : 0;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148256), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.MsAcqHeader;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148228), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.InjInfo;
                    Match ma = RegexModuleSeq.Match(sLine);
                    moduleSeq = ma.Success ? int.Parse(ma.Groups[1].Value) : 0;
                    // Unlike the other headers, a missing ordinal here defaults to module 1, the
                    // same fallback AnalyzeMsModule uses.
                    if (moduleSeq == 0)
                    {
                        moduleSeq = 1;
                    }
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148275), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.RepeatingLinesMsAcqPccParam;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660148272), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.SsAcqParam;
                }
                else if (sLine.StartsWith(StringLookup.GetString(-1660147819), StringComparison.InvariantCultureIgnoreCase))
                {
                    state = SectionKind.Normal;
                }
                else
                {
                    // 各セクション固有の処理
                    switch (state)
                    {
                        // LC モジュールセクションの解析
                        case SectionKind.LcModule:
                            ExtractInstrumentName(sLine);
                            break;

                        // MS モジュールセクションの解析
                        case SectionKind.MsModule:
                            AnalyzeMsModule(sLine);
                            break;

                        // SSCurve の解析
                        case SectionKind.MsAcqSsCurveParam:
                            ExtractStepTime(sLine, moduleSeq);
                            break;

                        // Lines of all other sections are dropped; since nothing follows the
                        // switch in the loop body, continue has the same effect as break.
                        default:
                            continue;
                    }
                }
            } // ここまで while
        }
    }

    /// <summary>
    /// 名前の情報を抽出し、現在の名前として格納します。
    /// </summary>
    /// <param name="line">文字列</param>
    private void ExtractInstrumentName(string line)
    {
        Match ma = RegexDataItem.Match(line);
        // A line that does not match keeps the previous name,
        // so the last matching line of the section decides the value.
        if (ma.Success)
        {
            // Group 4 is the value part; the key in group 2 is not checked, so any matching line
            // in the section overwrites the name.
            this.SetCurrentName(ma.Groups[4].Value);
        }
    }

    /// <summary>
    /// MS モジュールの極性、取得モード、MS 有効状態を抽出し、
    /// モジュールごとの情報に格納します。
    /// </summary>
    /// <param name="line">文字列</param>
    private void AnalyzeMsModule(string line)
    {
        // RegexDataItem yields the key in group 2, the module ordinal in group 3 and the value in
        // group 4; a line that does not match changes nothing.
        Match ma = RegexDataItem.Match(line);
        if (!ma.Success)
        {
            return;
        }

        string value = ma.Groups[4].Value;
        // TryParse leaves 0 when the group is empty or not a number, and 0 then maps to module 1;
        // e.g. ordinal text "2" targets module 2, while "" targets module 1.
        int moduleSeq = int.TryParse(ma.Groups[3].Value, out moduleSeq) ? moduleSeq : 0;
        if (moduleSeq == 0)
        {
            moduleSeq = 1;
        }

        string type = ma.Groups[2].Value;
        // Key names are compared ignoring case, but the value tests in the later branches use ==
        // and are case-sensitive.
        if (string.Compare(type, StringLookup.GetString(-1660148299), true) == 0)
        {
            AlroliaPolarityTypes polarity = AlroliaPolarityTypes.NA;
            // This key carries polarity and mode in one free-text value, found by case-insensitive
            // pattern search; positive is tested first, so a value matching both patterns counts
            // as positive, and scan likewise wins over SIM.
            if (Regex.IsMatch(value, StringLookup.GetString(-1660148352), RegexOptions.IgnoreCase))
            {
                polarity = AlroliaPolarityTypes.Positive;
            }
            else if (Regex.IsMatch(value, StringLookup.GetString(-1660148342), RegexOptions.IgnoreCase))
            {
                polarity = AlroliaPolarityTypes.Negative;
            }

            MsAcqModes modes = MsAcqModes.None;
            if (Regex.IsMatch(value, StringLookup.GetString(-1660148324), RegexOptions.IgnoreCase))
            {
                modes = MsAcqModes.Scan;
            }
            else if (Regex.IsMatch(value, StringLookup.GetString(-1660148639), RegexOptions.IgnoreCase))
            {
                modes = MsAcqModes.SIM;
            }

            // Both calls run even when nothing matched; NA and None are then dropped by
            // SetMassSpectrometerInfo, so a setting already stored for the module is kept, though
            // an empty MsAcqInfo may still be created.
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.Polarity, polarity);
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.SampleData, modes);
        }
        else if (string.Compare(type, StringLookup.GetString(-1660148629), true) == 0)
        {
            // Requires an exact match with one of two looked-up strings; any other value gives
            // None, which stores nothing.
            MsAcqModes modes = value == StringLookup.GetString(-1660148616) ? MsAcqModes.SIM
                : value == StringLookup.GetString(-1660148672) ? MsAcqModes.Scan
                : MsAcqModes.None;
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.SampleData, modes);
        }
        else if (string.Compare(type, StringLookup.GetString(-1660148664), true) == 0)
        {
            // Compares with the same looked-up string that selects SIM above; any other value,
            // including the same text in different case, stores false.
            bool msEnabled = value == StringLookup.GetString(-1660148616);
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.MsEnabled, msEnabled);
        }
        else if (string.Compare(type, StringLookup.GetString(-1660145342), true) == 0)
        {
            // The same two strings used for the mode key map here to Negative and Positive; a
            // later polarity line for a module overwrites an earlier one.
            AlroliaPolarityTypes polarity = value == StringLookup.GetString(-1660148616) ? AlroliaPolarityTypes.Negative
                : value == StringLookup.GetString(-1660148672) ? AlroliaPolarityTypes.Positive
                : AlroliaPolarityTypes.NA;
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.Polarity, polarity);
        }
    }

    /// <summary>
    /// ステップ時間の情報を抽出し、
    /// モジュールごとの情報に格納します。
    /// </summary>
    /// <param name="line">文字列</param>
    /// <param name="moduleSeq">モジュール序数</param>
    private void ExtractStepTime(string line, int moduleSeq)
    {
        Match ma = RegexDataItem.Match(line);
        if (!ma.Success)
        {
            return;
        }

        string type = ma.Groups[2].Value;
        string text = ma.Groups[4].Value;
        // As in AnalyzeMsModule, the key name is taken from group 2, but the module ordinal
        // comes from the section header rather than the line.
        if (string.Compare(type, StringLookup.GetString(-1660148700), true) == 0)
        {
            // A parse failure gives -1, which SetMassSpectrometerInfo discards because only values
            // of 0 or more are stored; e.g. "0.25" stores 0.25, while non-numeric text stores
            // nothing. TryParse follows the current culture's number format.
            double value = double.TryParse(text, out double val) ? val : -1;
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.RepeatingTime, value);
        }
        else if (string.Compare(type, StringLookup.GetString(-1660148683), true) == 0)
        {
            double value = double.TryParse(text, out double val) ? val : -1;
            SetMassSpectrometerInfo(moduleSeq, PropertyKind.MinCycleTime, value);
        }
    }

    /// <summary>
    /// メンバー変数に対して解析結果を格納します。
    /// </summary>
    /// <param name="module">モジュール序数。１以上を指定してください。</param>
    /// <param name="keyType">格納タイプ。</param>
    /// <param name="value">格納値。</param>
    private void SetMassSpectrometerInfo(int module, PropertyKind keyType, object value)
    {
        // Ordinal 0 is rejected with RawDataAccessException before any entry is created;
        // AnalyzeMsModule maps a missing ordinal to 1, while ExtractStepTime forwards the section
        // header's value as it is.
        if (module == 0)
        {
            var exception = new RawDataAccessException(MessageStore.ALROLIA532005, null, null,
                new ArgumentException(), StringLookup.GetString(-1660148731), StringLookup.GetString(-1660148708), 170);
            throw exception;
        }
        else if (!this.GetAcqInfos().ContainsKey(module))
        {
            // The entry is created before the value is checked, so a key whose value is empty or
            // invalid still leaves a default MsAcqInfo for that module.
            this.GetAcqInfos().Add(module, new MsAcqInfo());
        }

        switch (keyType)
        {
            case PropertyKind.SampleData:
                // The value arrives boxed; a value of the wrong type is ignored without an error,
                // and None never overwrites a mode already set.
                if (value is MsAcqModes)
                {
                    MsAcqModes sampleData = (MsAcqModes)value;
                    if (sampleData != MsAcqModes.None)
                    {
                        this.GetAcqInfos()[module].SetModes(sampleData);
                    }
                }
                break;
            case PropertyKind.Polarity:
                if (value is AlroliaPolarityTypes)
                {
                    AlroliaPolarityTypes polarity = (AlroliaPolarityTypes)value;
                    if (polarity != AlroliaPolarityTypes.NA)
                    {
                        this.GetAcqInfos()[module].SetPolarity(polarity);
                    }
                }
                break;
            case PropertyKind.RepeatingTime:
                if (value is double)
                {
                    double repeatingTime = (double)value;
                    // A negative time, such as the -1 parse-failure marker, is skipped and leaves
                    // any earlier time in place.
                    if (repeatingTime >= 0)
                    {
                        this.GetAcqInfos()[module].SetRepetitionTime(repeatingTime);
                    }
                }
                break;
            case PropertyKind.MinCycleTime:
                if (value is double)
                {
                    double minCycleTime = (double)value;
                    if (minCycleTime >= 0)
                    {
                        this.GetAcqInfos()[module].SetMinSteptime(minCycleTime);
                    }
                }
                break;
            case PropertyKind.MsEnabled:
                if (value is bool)
                {
                    bool msEnabled = (bool)value;
                    // Both true and false are stored, so the last matching line for a module
                    // decides its enabled state.
                    this.GetAcqInfos()[module].SetMsEnabled(msEnabled);
                }
                break;
            // PropertyKind.None, or any unnamed value, stores nothing, but the module entry
            // created above remains.
            default:
                break;
        }
    }

    #endregion メソッド
}
