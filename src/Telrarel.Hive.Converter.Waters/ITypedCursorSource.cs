/// <summary>
/// Hands out a typed cursor through GetEnumerator, alongside the untyped CreateCursor it inherits.
/// </summary>
internal interface ITypedCursorSource<T0> : ICursorSource
{
    ITypedCursor<T0> GetEnumerator();
}
