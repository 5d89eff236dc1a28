/*
 * Exports properties through an AnalysisSession, bracketing the work with start and end markers on
 * the session's writer. Initialize writes the start marker. Shutdown stamps the MD5 of the stored
 * content into the sample header, commits and closes the index store, writes the end marker, and
 * reports the phase as a batch. The region getters and setters forward to the session's progress
 * totals, and labels collect in a list that SetEntries can replace.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class PropertyExporter : IRegionBounds, ILabelHolder, ILifecycle
{
    private AnalysisSession _session;
    private int _phase;
    /// <summary>
    /// Labels(INamed) appends to whichever list is current, so a list passed to SetEntries is
    /// changed in place.
    /// </summary>
    private List<INamed> _labels = new List<INamed>();

    public PropertyExporter(AnalysisSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Left()はフェーズを返し、Left(int)は進捗の左端を設定する。名前が同じでも対象が違う。
    /// </summary>
    public int Left() => _phase;

    public void SetPhase(int value) => _phase = value;

    public List<INamed> Labels() => _labels;

    public void SetEntries(List<INamed> value) => _labels = value;

    public int Width() => _session.GetProgress().GetTotalOne();

    public void Left(int value) => _session.GetProgress().SetTotalOne(value);

    public int Top() => _session.GetProgress().GetTotalTwo();

    public void Top(int value) => _session.GetProgress().SetTotalTwo(value);

    public int Right() => _session.GetProgress().GetTotalFour();

    public void Right(int value) => _session.GetProgress().SetTotalFour(value);

    public int Bottom() => _session.GetProgress().GetTotalEight();

    public void Bottom(int value) => _session.GetProgress().SetTotalEight(value);

    public void Labels(INamed label)
    {
        Labels().Add(label);
    }

    /// <summary>
    /// 正規表現に一致したキーは先頭グループ名に変換される。次に空でない値を持つ特定キー、最後に除外されていないキーが残る。
    /// </summary>
    private Dictionary<string, string> BuildPropertyMap(IDictionary<string, INamed> properties, string[] excludedKeys)
    {
        var pattern = new Regex(ResourceLoader.GetString(1856645669));
        var exactKeys = new string[] { ResourceLoader.GetString(1856645633) };
        // A null exclusion list means no key is excluded.
        var excluded = excludedKeys ?? new string[0];
        return properties
            .Select(entry =>
            {
                var match = pattern.Match(entry.Key);
                if (match.Success)
                {
                    return new Pair2<string, string>(match.Groups[1].Value, entry.Value.ValueText());
                }

                // An exact key with a blank value is not dropped here; it falls through and is
                // kept unless excluded, while one with a non-blank value is kept even when
                // excluded.
                if (exactKeys.Contains(entry.Key) && !string.IsNullOrWhiteSpace(entry.Value.ValueText()))
                {
                    return new Pair2<string, string>(entry.Key, entry.Value.ValueText());
                }

                if (!excluded.Contains(entry.Key))
                {
                    return new Pair2<string, string>(entry.Key, entry.Value.ValueText());
                }

                return null;
            })
            .Where(pair => pair != null)
            .ToDictionary(pair => pair.First(), pair => pair.Second());
    }

    public void Refresh()
    {
    }

    public void Initialize()
    {
        _session.GetWriter().WriteMarker(ChunkId.PropertiesStart);
    }

    /// <summary>
    /// フォーマットタグは保存内容のMD5なので、Commitより前に設定する必要がある。順番を変えるとタグが保存されない。
    /// </summary>
    public void Shutdown()
    {
        UpdateFormatTag();
        _session.GetIndex().Store().Commit();
        _session.GetIndex().Store().Close();
        // 終了マーカーはストアを閉じた後に書かれる。
        _session.GetWriter().WriteMarker(ChunkId.PropertiesEnd);
        _session.GetProgress().ReportBatch(Left());
    }

    private void UpdateFormatTag()
    {
        // The hash covers the content as read at this moment, so anything stored after this call
        // is not reflected in the tag.
        string content = _session.GetIndex().Store().GetContent();
        _session.GetIndex().Store().GetSample().GetDetails().SetFormatTag(MetadataCodec.ComputeMd5Hex(content));
    }
}
