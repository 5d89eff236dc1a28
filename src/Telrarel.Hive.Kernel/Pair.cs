/*
 * Immutable holder for two values with value equality. Equals compares both parts with
 * EqualityComparer.Default, and GetHashCode combines the hashes from the same comparers, so equal
 * pairs give equal hashes. ToString passes each part's ToString result, or null for a null part,
 * to a fixed format string.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 2つの値を保持する入れ物
/// </summary>
internal sealed class Pair<T0, T1>
{
    /// <summary>
    /// Keeps these fields out of debugger variable views.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public Pair(T0 import0, T1 import1)
    {
        this.first = import0;
        this.second = import1;
    }

    /// <summary>
    /// 1つ目の値
    /// </summary>
    public T0 GetFirst()
    {
        return first;
    }

    /// <summary>
    /// 2つ目の値
    /// </summary>
    public T1 GetSecond()
    {
        return second;
    }

    /// <summary>
    /// Object.Equals
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object x)
    {
        var obj = x as Pair<T0, T1>;
        // Reference identity short-circuits. The 'as' cast yields null for any other type,
        // including a Pair with different type arguments, so such objects compare unequal.
        return (object)this == (object)obj || (obj != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, obj.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, obj.second));
    }

    /// <summary>
    /// Object.GetHashCode
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Multiply-and-add combination. Overflow wraps silently in C#'s default unchecked context.
        return (-2100654935 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
    }

    /// <summary>
    /// Object.ToString
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        // A null provider means the current culture formats the string.
        return string.Format(null, $"{"RsA6IHs=="}", new object[]
        {
            first == null ? (string)null : first.ToString(),
            second == null ? (string)null : second.ToString()
        });
    }
}
