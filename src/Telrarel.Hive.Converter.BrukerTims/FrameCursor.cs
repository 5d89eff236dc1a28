/// <summary>
/// Holds the state of a position in a frame sequence: a current offset that starts at 0, a last
/// offset that starts at -1, and an AnalysisRequest created up front, so GetFrameInfo is not null
/// until SetFrameInfo replaces it.
/// </summary>
internal sealed class FrameCursor
{
    #region Private Fields(Methods)
    private long _CurrentOffset;
    private long _LastOffset = -1;
    private AnalysisRequest _FrameInfo = new AnalysisRequest();
    #endregion

    public FrameCursor()
    {
    }

    #region Property definitions
    internal long GetCurrentOffset()
    {
        return _CurrentOffset;
    }

    internal void SetCurrentOffset(long value)
    {
        _CurrentOffset = value;
    }

    internal long GetLastOffset()
    {
        return _LastOffset;
    }

    internal void SetLastOffset(long value)
    {
        _LastOffset = value;
    }

    internal AnalysisRequest GetFrameInfo()
    {
        return _FrameInfo;
    }

    internal void SetFrameInfo(AnalysisRequest value)
    {
        _FrameInfo = value;
    }
    #endregion
} // FrameCursor
