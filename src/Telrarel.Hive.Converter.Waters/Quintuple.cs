/// <summary>
/// Holds five fixed values, written once in the constructor and read back through the positional
/// getters.
/// </summary>
internal sealed class Quintuple<T0, T1, T2, T3, T4>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 _t0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 _t1;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 _t2;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T3 _t3;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T4 _t4;

    [System.Diagnostics.DebuggerHidden]
    public Quintuple(T0 t0, T1 t1, T2 t2, T3 t3, T4 t4)
    {
        _t0 = t0;
        _t1 = t1;
        _t2 = t2;
        _t3 = t3;
        _t4 = t4;
    }

    public T0 GetFirst() => _t0;

    public T1 GetSecond() => _t1;

    public T2 GetThird() => _t2;

    public T3 GetFourth() => _t3;

    public T4 GetFifth() => _t4;

    /// <summary>
    /// Equals returns true for the same reference. Otherwise the other object must be a Quintuple
    /// with exactly the same type arguments, and all five elements must be equal under
    /// EqualityComparer&lt;T&gt;.Default, checked in order; the check stops at the first
    /// difference.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj) =>
        ReferenceEquals(this, obj) ||
        obj is Quintuple<T0, T1, T2, T3, T4> pair &&
        System.Collections.Generic.EqualityComparer<T0>.Default.Equals(_t0, pair._t0) &&
        System.Collections.Generic.EqualityComparer<T1>.Default.Equals(_t1, pair._t1) &&
        System.Collections.Generic.EqualityComparer<T2>.Default.Equals(_t2, pair._t2) &&
        System.Collections.Generic.EqualityComparer<T3>.Default.Equals(_t3, pair._t3) &&
        System.Collections.Generic.EqualityComparer<T4>.Default.Equals(_t4, pair._t4);

    /// <summary>
    /// Each step multiplies the running value by -1521134295 and adds the next element's hash,
    /// starting from a constant plus the first hash. A null element adds 0, overflow wraps around,
    /// and swapping two elements usually changes the result.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() =>
        ((((1508605930 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(_t0)) *
           -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(_t1)) *
          -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(_t2)) *
         -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(_t3)) * -1521134295 +
        System.Collections.Generic.EqualityComparer<T4>.Default.GetHashCode(_t4);

    /// <summary>
    /// The five values are joined with slashes, for example "1/2/3/4/5". A null element shows as an
    /// empty segment.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() => $"{_t0}/{_t1}/{_t2}/{_t3}/{_t4}";
}
