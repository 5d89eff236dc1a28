/// <summary>
/// Typed sequence whose GetEnumerator returns an ICursor&lt;T0&gt;, alongside the inherited untyped
/// GetCursor.
/// </summary>
internal interface ISequence<T0> : ISequenceSource
{
    ICursor<T0> GetEnumerator();
}
