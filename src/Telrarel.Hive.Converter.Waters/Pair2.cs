/*
 * Immutable generic pair with value equality. Two pairs are equal when they are the same
 * reference, or when both have the same generic type and each component matches under
 * EqualityComparer.Default. The hash mixes the two component hashes with fixed constants, so equal
 * pairs hash alike and swapped components usually differ. For example, ToString of (1, "a") yields
 * "{ T0 = { 1 }, T1 = { a } }", because the doubled braces escape literal braces.
 */
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// 2つの値のペアを保持する読み取り専用クラスです。
/// </summary>
internal sealed class Pair2<T0, T1>
{
  /// <summary>
  /// 1つ目の値。
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly T0 first;
  /// <summary>
  /// 2つ目の値。
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly T1 second;

  /// <summary>
  /// 新規インスタンスを初期化します。
  /// </summary>
  [DebuggerHidden]
  public Pair2(T0 first, T1 second)
  {
    this.first = first;
    this.second = second;
  }

  /// <summary>
  /// <see cref="first"/> を返します。
  /// </summary>
  public T0 First()
  {
    return first;
  }

  /// <summary>
  /// <see cref="second"/> を返します。
  /// </summary>
  public T1 Second()
  {
    return second;
  }

  [DebuggerHidden]
  public override bool Equals(object obj)
  {
    Pair2<T0, T1> other = obj as Pair2<T0, T1>;
    return object.ReferenceEquals(this, other) || (other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second));
  }

  [DebuggerHidden]
  public override int GetHashCode()
  {
    return (-2100654935 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
  }

  [DebuggerHidden]
  public override string ToString()
  {
    const string format = "{{ T0 = {{ {0} }}, T1 = {{ {1} }} }}";
    object[] args = new object[2];
    T0 firstValue = first;
    // A null component becomes a null argument, which string.Format renders as empty text.
    args[0] = firstValue?.ToString();
    T1 secondValue = second;
    args[1] = secondValue?.ToString();
    return string.Format(null, format, args);
  }
}
