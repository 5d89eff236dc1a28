/*
 * Writes one segment's pages into a shared IWorkspace. The page size and margin properties read
 * and write the workspace layout directly, page items collect in a list, and BeginPage and EndPage
 * bracket each page with PageBegin and PageEnd records. EndPage copies the sample's instrument id
 * onto its instrument record, runs the abort check and progress report, writes PageEnd, and last
 * tells the layout that SegmentIndex is closed. SegmentIndex should therefore be set before
 * EndPage. A private helper reshapes metadata entries into a plain string dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed partial class SegmentWriter : IMeasurementWriter, IPageSource, IPageRenderer
{
    private const string MetadataKeyPattern = "^<metadata-key-pattern>(.+)$";

    private const string MetadataKeyToKeep = "<metadata-key-to-keep>";

    private IWorkspace m_workspace;

    private int m_segmentIndex;

    private List<IPageItem> m_items = new List<IPageItem>();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="workspace">IWorkspace</param>
    public SegmentWriter(IWorkspace workspace)
    {
        // Stored without a check; every layout property and page call dereferences it.
        this.m_workspace = workspace;
    }

    public int SegmentIndex
    {
        get => this.m_segmentIndex;
        set => this.m_segmentIndex = value;
    }

    public List<IPageItem> Items
    {
        get => this.m_items;
        set => this.m_items = value;
    }

    public int PageWidth
    {
        get => this.m_workspace.Layout().GetPageWidth();
        set => this.m_workspace.Layout().SetPageWidth(value);
    }

    public int PageHeight
    {
        get => this.m_workspace.Layout().GetPageHeight();
        set => this.m_workspace.Layout().SetPageHeight(value);
    }

    public int MarginLeft
    {
        get => this.m_workspace.Layout().GetMarginLeft();
        set => this.m_workspace.Layout().SetMarginLeft(value);
    }

    public int MarginTop
    {
        get => this.m_workspace.Layout().GetMarginTop();
        set => this.m_workspace.Layout().SetMarginTop(value);
    }

    public void AddItem(IPageItem item)
    {
        this.Items.Add(item);
    }

    private Dictionary<string, string> ChangeMetaDataManufacturerOfSCIEX(IDictionary<string, IPageItem> metadata, string[] keys)
    {
        var pattern = new Regex(MetadataKeyPattern);
        var keysToKeep = new string[] { MetadataKeyToKeep };
        var keysToSkip = keys ?? new string[0];

        // ToDictionary throws ArgumentException if two entries map to the same key, for example a
        // key renamed by the pattern that collides with an unrenamed one.
        return metadata
            .Select(entry => MapEntry(entry, pattern, keysToKeep, keysToSkip))
            .Where(pair => pair != null)
            .ToDictionary(pair => pair.GetFirst(), pair => pair.GetSecond());
    }

    private static Pair<string, string> MapEntry(
        KeyValuePair<string, IPageItem> entry,
        Regex pattern,
        string[] keysToKeep,
        string[] keysToSkip)
    {
        Match match = pattern.Match(entry.Key);
        if (match.Success)
        {
            return new Pair<string, string>(match.Groups[1].Value, entry.Value.ValueText());
        }

        // The rules apply in order. A pattern match is renamed to its captured group, and a
        // keep-list key with non-blank text is kept. A keep-list key with blank text falls through
        // and is still kept unless it is also in keysToSkip. Any other key is kept unless it is
        // skipped.
        if (keysToKeep.Contains(entry.Key) && !string.IsNullOrWhiteSpace(entry.Value.ValueText()))
        {
            return new Pair<string, string>(entry.Key, entry.Value.ValueText());
        }

        if (!keysToSkip.Contains(entry.Key))
        {
            return new Pair<string, string>(entry.Key, entry.Value.ValueText());
        }

        return null;
    }

    public void BeginPage()
    {
        this.m_workspace.Records().Write(RecordTag.PageBegin);
    }

    public void EndPage()
    {
        this.extractMetaDataAndFillInSampleInfo();
        this.m_workspace.Document().Sample().ThrowIfAborted();
        this.m_workspace.Document().Sample().ReportPageProgress();
        this.m_workspace.Records().Write(RecordTag.PageEnd);
        this.m_workspace.Layout().OnSegmentClosed(this.SegmentIndex);
    }

    private void extractMetaDataAndFillInSampleInfo()
    {
        string instrumentId = this.m_workspace.Document().Sample().GetInstrumentId();
        this.m_workspace.Document().Sample().GetInstrument().Instrument.Id = BinaryHelpers.TrimOrNull(instrumentId);
    }
}
