/// <summary>
/// Holds mutable reading state: a position starting at 0, a limit starting at -1 and a g buffer
/// created up front, each with plain get and set methods.
/// </summary>
internal sealed class RecordCursor
{
    long position;

    long limit = -1;

    g buffer = new g();

    internal long GetPosition()
    {
        return position;
    }

    internal void SetPosition(long value)
    {
        position = value;
    }

    internal long GetLimit()
    {
        return limit;
    }

    internal void SetLimit(long value)
    {
        limit = value;
    }

    internal g GetBuffer()
    {
        return buffer;
    }

    internal void SetBuffer(g value)
    {
        buffer = value;
    }
}
