/// <summary>
/// Untyped cursor contract offering MoveNext, an object-typed Current and Reset.
/// </summary>
internal interface ICursor2
{
    bool MoveNext();
    object Current();
    void Reset();
}
