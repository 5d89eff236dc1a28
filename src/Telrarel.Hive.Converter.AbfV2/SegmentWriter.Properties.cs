/// <summary>The property half of SegmentWriter: committing the items of its page to the workspace.</summary>
internal sealed partial class SegmentWriter
{
    /// <summary>The page's items are complete: the workspace opens the sample they describe.</summary>
    public void CommitProperties()
    {
        this.m_workspace.CommitPage(this);
    }
}
