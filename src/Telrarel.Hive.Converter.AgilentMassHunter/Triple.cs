/*
 * Immutable three-value tuple with value semantics. Components are fixed at construction, equality
 * compares each pair with the default EqualityComparer, and the hash mixes all three in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Triple<T0, T1, T2>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 third;

    [DebuggerHidden]
    public Triple(T0 item1, T1 item2, T2 item3)
    {
        this.first = item1;
        this.second = item2;
        this.third = item3;
    }
    public T0 GetFirst()
    {
        return this.first;
    }
    public T1 GetSecond()
    {
        return this.second;
    }
    public T2 GetThird()
    {
        return this.third;
    }
    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        var other = obj as Triple<T0, T1, T2>;
        // The same reference is equal at once. A null or an object of another type fails the as
        // cast and compares unequal.
        return this == other || other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second) && EqualityComparer<T2>.Default.Equals(third, other.third);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Multiplying between steps makes position matter, so swapping first and second usually
        // changes the hash.
        return (((1391976174 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(third);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = StringLookup.GetString(-72662059);
        // Null components pass null to the format, and string.Format renders null as empty text.
        var args = new object[]
        {
            this.first?.ToString(),
            this.second?.ToString(),
            this.third?.ToString()
        };
        return string.Format(null, format, args);
    }
}
