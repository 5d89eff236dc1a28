/*
 * Immutable two-value pair compared by value through the default equality comparers; its fields
 * and members are hidden from the debugger.
 */
using System;
using System.Collections.Generic;

internal sealed class Pair2< T0, T1 >
{
  [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
  private readonly T0 first;
  [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
  private readonly T1 second;
  [System.Diagnostics.DebuggerHidden]
  public Pair2( T0 firstValue, T1 secondValue )
  {
    first = firstValue;
    second = secondValue;
  }

  public T0 GetFirst() => first;
  public T1 GetSecond() => second;

  [System.Diagnostics.DebuggerHidden]
  public override bool Equals( object obj )
  {
    // Equal for the same reference, or for another Pair2 with identical type arguments whose
    // components compare equal; null or any other type gives false.
    var other = obj as Pair2<T0, T1>;
    return object.ReferenceEquals( this, other ) || ( other != null && EqualityComparer<T0>.Default.Equals( first, other.first ) && EqualityComparer<T1>.Default.Equals( second, other.second ) );
  }

  [System.Diagnostics.DebuggerHidden]
  public override int GetHashCode() => ( 3218551 + EqualityComparer<T0>.Default.GetHashCode( first ) ) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode( second );

  [System.Diagnostics.DebuggerHidden]
  public override string ToString() => string.Format( null, EncodedStrings.Resolve( -29552544 ), new object[2] { first?.ToString(), second?.ToString() } );
}
