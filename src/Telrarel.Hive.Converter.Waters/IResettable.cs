/// <summary>
/// A single Reset operation, which ITypedCursor combines with ICursor.
/// </summary>
internal interface IResettable
{
    void Reset();
}
