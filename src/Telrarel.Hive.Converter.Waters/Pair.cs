/// <summary>
/// Holds two fixed values compared by content: Equals checks each element with
/// EqualityComparer&lt;T&gt;.Default. GetHashCode mixes both element hashes, with a null element
/// hashing as 0, and ToString joins the two values with a slash.
/// </summary>
internal sealed class Pair<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 _t0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 _t1;

    [System.Diagnostics.DebuggerHidden]
    public Pair(T0 t0, T1 t1)
    {
        _t0 = t0;
        _t1 = t1;
    }

    public T0 GetFirst() => _t0;

    public T1 GetSecond() => _t1;

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj) =>
        ReferenceEquals(this, obj) ||
        obj is Pair<T0, T1> pair &&
        System.Collections.Generic.EqualityComparer<T0>.Default.Equals(_t0, pair._t0) &&
        System.Collections.Generic.EqualityComparer<T1>.Default.Equals(_t1, pair._t1);

    /// <summary>
    /// The hash starts from a constant, adds the first element's hash, multiplies by -1521134295
    /// and adds the second element's hash. Overflow wraps around, because C# arithmetic is
    /// unchecked by default.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() =>
        (-1666312318 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(_t0)) * -1521134295 +
        System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(_t1);

    [System.Diagnostics.DebuggerHidden]
    public override string ToString() => $"{_t0}/{_t1}";
}
