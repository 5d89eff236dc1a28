/*
 * Immutable holder of three typed values with value equality, a matching hash code, and text built
 * from a resource format string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// The items are readonly and hidden from the debugger's variable view; the Get methods are the
/// only way to read them.
/// </summary>
internal sealed class Triple<T0,T1,T2>{[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly T0 Item1;[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly T1 Item2;[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly T2 Item3;[DebuggerHidden]
public Triple(T0 item1,T1 item2,T2 item3){Item1=item1;Item2=item2;Item3=item3;}
public T0 GetFirst(){return Item1;}
public T1 GetSecond(){return Item2;}
public T2 GetThird(){return Item3;}
[DebuggerHidden]
public override bool Equals(object obj){Triple<T0,T1,T2> triple=obj as Triple<T0,T1,T2>;return (object)this==(object)triple||(triple!=null&&EqualityComparer<T0>.Default.Equals(Item1,triple.Item1)&&EqualityComparer<T1>.Default.Equals(Item2,triple.Item2)&&EqualityComparer<T2>.Default.Equals(Item3,triple.Item3));}
[DebuggerHidden]
public override int GetHashCode(){return ((785879889+EqualityComparer<T0>.Default.GetHashCode(Item1))*-1521134295+EqualityComparer<T1>.Default.GetHashCode(Item2))*-1521134295+EqualityComparer<T2>.Default.GetHashCode(Item3);}
[DebuggerHidden]
public override string ToString(){return string.Format((IFormatProvider)null,ResourceLoader.GetString(1856647049),(object)((Item1!=null)?Item1.ToString():null),(object)((Item2!=null)?Item2.ToString():null),(object)((Item3!=null)?Item3.ToString():null));}}
