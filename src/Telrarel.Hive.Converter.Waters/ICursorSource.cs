/// <summary>
/// Produces an untyped ICursor through CreateCursor; ITypedCursorSource extends it with typed
/// access.
/// </summary>
internal interface ICursorSource
{
    ICursor CreateCursor();
}
