/*
 * Parses a line-oriented text report into two result sets: MS acquisition entries keyed by their
 * number, and a list of DAD signal parameters. The constructor runs ReadFile at once, so both
 * collections are complete when construction returns, and the getters hand out those same live
 * instances. ReadFile makes a single pass driven by ParseState. Separator lines open and close
 * sections, and the line after a separator is classed as an MS title, a DAD title or another
 * section. Each kind of body is then walked through its own chain of states by matching the static
 * regular expressions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Agilent ChemStation のメタ情報ファイルを読み取るクラス
/// </summary>
internal sealed class ChemStationMetadataReader
{
    /// <summary>
    /// 読み取り状態
    /// </summary>
    private enum ParseState
    {
        /// <summary>
        /// Between sections: body lines are ignored until the next separator line moves to
        /// SectionTitle.
        /// </summary>
        None,
        /// <summary>
        /// Entered on a separator in any state not handled specially, so the next non-separator
        /// line is taken as the section title; a blank title line returns to None.
        /// </summary>
        SectionTitle,
        /// <summary>
        /// Body of an unrecognised section: lines are skipped, and the next separator goes to None
        /// rather than SectionTitle.
        /// </summary>
        OtherSection,
        /// <summary>
        /// MsSectionTitle and DadSectionTitle wait for the separator under the title, which moves
        /// them to the matching section start state; lines in between are ignored.
        /// </summary>
        MsSectionTitle,
        MsSectionStart,
        /// <summary>
        /// MsTable and MsEntry share one handler, which accepts entry-number, polarity, range-block
        /// and entry-end lines.
        /// </summary>
        MsTable,
        MsEntry,
        /// <summary>
        /// MsRangeBlock through MsRangeBlockLine2 require three header lines in order; a line that
        /// does not match the expected one is skipped without leaving the state.
        /// </summary>
        MsRangeBlock,
        MsRangeBlockLine1,
        MsRangeBlockLine2,
        /// <summary>
        /// Waits for a single values line, then returns to MsTable.
        /// </summary>
        MsRangeValues,
        DadSectionTitle,
        DadSectionStart,
        /// <summary>
        /// Dispatches to the signal, wavelength-range or bandwidth table according to which header
        /// line appears.
        /// </summary>
        DadTables,
        /// <summary>
        /// Each DAD table has a header state and a rows state that share one handler, so the rows
        /// state only records that a row has been read.
        /// </summary>
        SignalTable,
        SignalRows,
        WavelengthRangeTable,
        WavelengthRangeRows,
        /// <summary>
        /// Bandwidth rows add no parameters; they update ones already collected, matched by
        /// position.
        /// </summary>
        BandwidthTable,
        BandwidthRows
    }

    /// <summary>ファイルパス</summary>
    private readonly string _filePath;
    /// <summary>Ms 取込情報</summary>
    private readonly Dictionary<int, MsAcqInfo> msAcqInfoDictionary1 = new Dictionary<int, MsAcqInfo>();
    /// <summary>Dad シグナル情報</summary>
    private readonly List<DadSignalParam> dadSignalParamList = new List<DadSignalParam>();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="fileName">ファイル名（フルパス）</param>
    internal ChemStationMetadataReader(string fileName)
    {
        // The file is read inside the constructor, so errors from opening or reading it, and parse
        // exceptions such as those from int.Parse, surface from the constructor call.
        this._filePath = fileName;
        this.ReadFile();
    }

    /// <summary>区切り行にマッチする正規表現</summary>
    private static readonly Regex separatorLineRegex = new Regex(StringLookup.GetString(-1660148604));

    /// <summary>Ms セクションのタイトル行にマッチする正規表現</summary>
    private static readonly Regex msSectionTitleRegex = new Regex(StringLookup.GetString(-1660148592));

    /// <summary>表の見出し行にマッチする正規表現</summary>
    private static readonly Regex tableHeaderLineRegex = new Regex(StringLookup.GetString(-1660148869));

    /// <summary>Ms 取込情報の番号の行にマッチする正規表現</summary>
    private static readonly Regex msEntryLineRegex = new Regex(StringLookup.GetString(-1660148908));

    /// <summary>ポラリティの行にマッチする正規表現</summary>
    private static readonly Regex polarityLineRegex = new Regex(StringLookup.GetString(-1660148950));

    /// <summary>範囲ブロックの開始行にマッチする正規表現</summary>
    private static readonly Regex msRangeBlockRegex = new Regex(StringLookup.GetString(-1660148982));

    /// <summary>範囲ブロックの1行目にマッチする正規表現</summary>
    private static readonly Regex msRangeBlockLine1Regex = new Regex(StringLookup.GetString(-1660148753));

    /// <summary>範囲ブロックの2行目にマッチする正規表現</summary>
    private static readonly Regex msRangeBlockLine2Regex = new Regex(StringLookup.GetString(-1660148779));

    /// <summary>範囲ブロックの3行目にマッチする正規表現</summary>
    private static readonly Regex msRangeBlockLine3Regex = new Regex(StringLookup.GetString(-1660148805));

    /// <summary>範囲の値の行にマッチする正規表現</summary>
    private static readonly Regex msRangeValuesRegex = new Regex(StringLookup.GetString(-1660148835));

    /// <summary>Ms 取込情報の終端行にマッチする正規表現</summary>
    private static readonly Regex msEntryEndRegex = new Regex(StringLookup.GetString(-1660149123));

    /// <summary>Dad セクションのタイトル行にマッチする正規表現</summary>
    private static readonly Regex dadSectionTitleRegex = new Regex(StringLookup.GetString(-1660149164));

    /// <summary>Signal 表の見出し行にマッチする正規表現</summary>
    private static readonly Regex signalTableHeaderRegex = new Regex(StringLookup.GetString(-1660149207));

    /// <summary>Signal 情報の行にマッチする正規表現</summary>
    private static readonly Regex signalInfoLineRegex = new Regex(StringLookup.GetString(-1660149232));

    /// <summary>Dad セクションのタイトル行にマッチする正規表現（別形式）</summary>
    private static readonly Regex dadSectionTitle2Regex = new Regex(StringLookup.GetString(-1660149049));

    /// <summary>Wavelength Range 表の見出し行にマッチする正規表現</summary>
    private static readonly Regex wavelengthRangeLineRegex = new Regex(StringLookup.GetString(-1660149035), RegexOptions.IgnoreCase);

    /// <summary>無視する行にマッチする正規表現（1）</summary>
    private static readonly Regex ignoreLineWavelengthRegex = new Regex(StringLookup.GetString(-1660149099));

    /// <summary>無視する行にマッチする正規表現（2）</summary>
    private static readonly Regex ignoreLineBandwidthRegex = new Regex(StringLookup.GetString(-1660149408));

    /// <summary>Signal 情報の行にマッチする正規表現 Wavelength Range 用</summary>
    private static readonly Regex signalInfoLineForWavelengthRangeRegex = new Regex(StringLookup.GetString(-1660149391), RegexOptions.IgnoreCase);

    /// <summary>BandWidth 表の見出し行にマッチする正規表現</summary>
    private static readonly Regex bandWidthHeaderLineRegex = new Regex(StringLookup.GetString(-1660149450), RegexOptions.IgnoreCase);

    /// <summary>BandWidth 情報の行にマッチする正規表現</summary>
    private static readonly Regex bandWidthLineRegex = new Regex(StringLookup.GetString(-1660149486));

    /// <summary>
    /// ファイルパス取得処理
    /// </summary>
    /// <returns>ファイルパス</returns>
    internal string GetFilePath()
    {
        return this._filePath;
    }

    /// <summary>
    /// Ms 取込情報取得処理
    /// </summary>
    /// <returns>Ms 取込情報</returns>
    internal Dictionary<int, MsAcqInfo> GetAcqInfos()
    {
        // Returns the field itself, so changes a caller makes are seen by this reader and by later
        // callers.
        return msAcqInfoDictionary1;
    }

    /// <summary>
    /// Dad シグナル情報取得処理
    /// </summary>
    /// <returns>Dad シグナル情報</returns>
    internal List<DadSignalParam> GetSignalParams()
    {
        // Also returns the live list, which ReadFile filled in file order.
        return dadSignalParamList;
    }

    /// <summary>
    /// ファイル読み取り処理
    /// </summary>
    private void ReadFile()
    {
        GetAcqInfos().Clear();
        using (var reader = new StreamReader(GetFilePath()))
        {
            ParseState state = ParseState.None;
            // Number of the MS entry currently being filled; it is reset when an MS table header
            // is seen.
            int currentMsAcqInfo = 0;
            // Index into the signal list of the next parameter a bandwidth row will update.
            int standardLineSeqNo = 0;
            // Entry that polarity and range lines apply to; while it is null, those lines change
            // nothing.
            MsAcqInfo msAcqInfo = null;

            // Peek returns -1 at the end of the stream, which ends the loop.
            while (reader.Peek() >= 0)
            {
                var inputLine = reader.ReadLine();
                // Separators are handled before any state-specific logic, so a separator ends
                // whatever table or block is in progress.
                if (separatorLineRegex.IsMatch(inputLine))
                {
                    switch (state)
                    {
                        case ParseState.MsSectionTitle:
                        {
                            state = ParseState.MsSectionStart;
                            continue;
                        }
                        case ParseState.DadSectionTitle:
                        {
                            state = ParseState.DadSectionStart;
                            continue;
                        }
                        case ParseState.OtherSection:
                        {
                            state = ParseState.None;
                            continue;
                        }
                        default:
                        {
                            // Every body state, MS or DAD, lands here, so the separator after a
                            // body makes the next line a section title.
                            state = ParseState.SectionTitle;
                            continue;
                        }
                    }
                }

                if (state == ParseState.SectionTitle)
                {
                    // The MS test comes first, so a line matching both the MS and a DAD title
                    // pattern is treated as MS; a line matching neither makes the section an
                    // OtherSection whose body is skipped.
                    state = string.IsNullOrWhiteSpace(inputLine)
                        ? ParseState.None
                        : msSectionTitleRegex.IsMatch(inputLine)
                            ? ParseState.MsSectionTitle
                            : (dadSectionTitleRegex.IsMatch(inputLine) || dadSectionTitle2Regex.IsMatch(inputLine))
                                ? ParseState.DadSectionTitle
                                : ParseState.OtherSection;
                }
                else if (state == ParseState.MsSectionStart)
                {
                    // Lines before the table header are skipped; the header clears the current
                    // entry, so polarity lines before the first number line have no target.
                    if (tableHeaderLineRegex.IsMatch(inputLine))
                    {
                        currentMsAcqInfo = 0;
                        msAcqInfo = null;
                        state = ParseState.MsTable;
                    }
                }
                else if ((state == ParseState.MsTable) || (state == ParseState.MsEntry))
                {
                    Match entryMatch = msEntryLineRegex.Match(inputLine);
                    if (entryMatch.Success)
                    {
                        // Group 1 must parse as an int, or int.Parse throws and the whole read
                        // fails. A repeated number replaces the earlier entry, because the indexer
                        // assigns rather than adds.
                        currentMsAcqInfo = int.Parse(entryMatch.Groups[1].Value);
                        var newMsAcqInfo = new MsAcqInfo();
                        newMsAcqInfo.SetActive(true);
                        msAcqInfo = newMsAcqInfo;
                        GetAcqInfos()[currentMsAcqInfo] = newMsAcqInfo;
                        state = ParseState.MsEntry;
                    }
                    else
                    {
                        Match polarityMatch = polarityLineRegex.Match(inputLine);
                        if (polarityMatch.Success)
                        {
                            // ポラリティ判定
                            string polarity = polarityMatch.Groups[1].Value;
                            if (msAcqInfo != null)
                            {
                                // The value is tested against the positive pattern first, then the
                                // negative one; text that matches neither is stored as
                                // ALROLIA_POLARITY_NULL.
                                msAcqInfo.SetPolarity(Regex.IsMatch(polarity, StringLookup.GetString(-1660149257), RegexOptions.IgnoreCase)
                                    ? AlroliaPolarityTypes.Positive
                                    : Regex.IsMatch(polarity, StringLookup.GetString(-1660149256), RegexOptions.IgnoreCase)
                                        ? AlroliaPolarityTypes.Negative
                                        : AlroliaPolarityTypes.NA);
                            }
                        }
                        else if (msRangeBlockRegex.IsMatch(inputLine))
                        {
                            // Once the block starts, its three header lines must follow in order
                            // before any values are read.
                            state = ParseState.MsRangeBlock;
                        }
                        else if (msEntryEndRegex.IsMatch(inputLine))
                        {
                            if (msAcqInfo != null)
                            {
                                // Entries are created active and become inactive only when their
                                // end line is matched; an entry cut off by a separator keeps
                                // active set to true.
                                msAcqInfo.SetActive(false);
                            }

                            state = ParseState.MsTable;
                        }
                    }
                }
                else if (state == ParseState.MsRangeBlock)
                {
                    if (msRangeBlockLine1Regex.IsMatch(inputLine))
                    {
                        state = ParseState.MsRangeBlockLine1;
                    }
                }
                else if (state == ParseState.MsRangeBlockLine1)
                {
                    if (msRangeBlockLine2Regex.IsMatch(inputLine))
                    {
                        state = ParseState.MsRangeBlockLine2;
                    }
                }
                else if (state == ParseState.MsRangeBlockLine2)
                {
                    if (msRangeBlockLine3Regex.IsMatch(inputLine))
                    {
                        state = ParseState.MsRangeValues;
                    }
                }
                else if (state == ParseState.MsRangeValues)
                {
                    Match rangeMatch = msRangeValuesRegex.Match(inputLine);
                    if (rangeMatch.Success)
                    {
                        // Group 2 holds the low mass and group 3 the high mass. Both are parsed
                        // with the invariant culture and thousands separators allowed, so
                        // "1,050.5" becomes 1050.5; text that fails to parse leaves that bound
                        // unchanged.
                        string startText = rangeMatch.Groups[2].Value;
                        string endText = rangeMatch.Groups[3].Value;
                        double value;
                        if (double.TryParse(startText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) && msAcqInfo != null)
                        {
                            msAcqInfo.SetScanMassLow(value);
                        }

                        if (double.TryParse(endText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) && msAcqInfo != null)
                        {
                            msAcqInfo.SetScanMassHigh(value);
                        }

                        // After one values line the parser goes back to MsTable, so further entry,
                        // polarity or end lines of the table are still recognised.
                        state = ParseState.MsTable;
                    }
                }
                else if (state == ParseState.DadSectionStart)
                {
                    if (tableHeaderLineRegex.IsMatch(inputLine))
                    {
                        // The list is emptied each time a table header is seen in DadSectionStart.
                        // Signal and bandwidth tables fall back to DadSectionStart when a non-row
                        // line ends them, so a later table header line clears the signals
                        // collected so far.
                        GetSignalParams().Clear();
                        state = ParseState.DadTables;
                    }
                }
                else if (state == ParseState.DadTables)
                {
                    if (signalTableHeaderRegex.IsMatch(inputLine))
                    {
                        state = ParseState.SignalTable;
                    }
                    else if (wavelengthRangeLineRegex.IsMatch(inputLine))
                    {
                        state = ParseState.WavelengthRangeTable;
                    }
                    else if (bandWidthHeaderLineRegex.IsMatch(inputLine))
                    {
                        // Bandwidth rows are matched to signals by position, so the counter
                        // restarts at the first signal for each bandwidth table.
                        standardLineSeqNo = 0;
                        state = ParseState.BandwidthTable;
                    }
                }
                else if ((state == ParseState.SignalTable) || (state == ParseState.SignalRows))
                {
                    Match signalMatch = signalInfoLineRegex.Match(inputLine);
                    if (signalMatch.Success)
                    {
                        DadSignalParam dadSignalParam = new DadSignalParam(signalMatch);
                        GetSignalParams().Add(dadSignalParam);
                        state = ParseState.SignalRows;
                    }
                    else
                    {
                        // The first line that is not a signal row ends the table and returns to
                        // DadSectionStart, not DadTables, so a table header line is needed before
                        // more tables are recognised.
                        state = ParseState.DadSectionStart;
                    }
                }
                else if ((state == ParseState.WavelengthRangeTable) || (state == ParseState.WavelengthRangeRows))
                {
                    Match bandwidthWavelengthRange = signalInfoLineForWavelengthRangeRegex.Match(inputLine);
                    if (bandwidthWavelengthRange.Success)
                    {
                        DadSignalParam dadSignalParam = new DadSignalParam(bandwidthWavelengthRange);
                        GetSignalParams().Add(dadSignalParam);
                        state = ParseState.WavelengthRangeRows;
                    }
                    else if (!(ignoreLineWavelengthRegex.IsMatch(inputLine) || ignoreLineBandwidthRegex.IsMatch(inputLine)))
                    {
                        state = ParseState.DadTables;
                    }
                }
                else if ((state == ParseState.BandwidthTable) || (state == ParseState.BandwidthRows))
                {
                    var match2 = bandWidthLineRegex.Match(inputLine);
                    // Ignored lines are skipped before the row test, so they neither update a
                    // signal nor end the table.
                    if (!(ignoreLineWavelengthRegex.IsMatch(inputLine) || ignoreLineBandwidthRegex.IsMatch(inputLine)))
                    {
                        if (match2.Success)
                        {
                            // Example: with two signals and three bandwidth rows, rows one and two
                            // update signals 0 and 1. For row three the index 2 is not below the
                            // count 2, so no parameter is taken and the counter stays at 2.
                            DadSignalParam dadSignalParam = standardLineSeqNo >= GetSignalParams().Count ? null : GetSignalParams()[standardLineSeqNo++];
                            if (dadSignalParam != null)
                            {
                                dadSignalParam.ParseRange(match2);
                            }

                            state = ParseState.BandwidthRows;
                        }
                        else
                        {
                            // A line that is neither ignored nor a bandwidth row ends the table.
                            state = ParseState.DadSectionStart;
                        }
                    }
                }
            }
        }
    }
}
