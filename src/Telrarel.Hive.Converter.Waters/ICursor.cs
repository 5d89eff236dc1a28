/// <summary>
/// An untyped cursor: MoveNext advances, Current returns the item as object, and Close ends it.
/// </summary>
internal interface ICursor
{
    bool MoveNext();

    object Current();

    void Close();
}
