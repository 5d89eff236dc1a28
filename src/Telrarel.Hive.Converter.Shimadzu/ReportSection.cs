/// <summary>
/// Report section settings: a read-only start index, plus an end index, step size, repeat count and
/// delay that can be set, along with named entries.
/// </summary>
internal interface ReportSection : AttributeWriter, IResettable
{
    int GetStartIndex();
    int GetEndIndex();
    void SetEndIndex(int endIndex);
    int GetStepSize();
    void SetStepSize(int stepSize);
    int GetRepeatCount();
    void SetRepeatCount(int repeatCount);
    int GetDelay();
    void SetDelay(int delay);
}
