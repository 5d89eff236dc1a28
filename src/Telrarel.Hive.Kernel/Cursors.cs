/// <summary>
/// Declares cursor contracts: sources hand out cursors that are advanced with MoveNext and read
/// with Current, and typed cursors add a typed Current and Release.
/// </summary>
internal interface ICursor
{
    bool MoveNext();
    object Current();
    void Reset();
}

internal interface ICursorSource
{
    ICursor GetCursor();
}

internal interface IReleasable
{
    void Release();
}

internal interface ITypedCursor<T> : ICursor, IReleasable
{
    new T Current();
}

internal interface ITypedCursorSource<T> : ICursorSource
{
    ITypedCursor<T> GetEnumerator();
}
