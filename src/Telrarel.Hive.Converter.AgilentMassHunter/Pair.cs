/*
 * Immutable generic two-value pair with value equality, a matching hash and a formatted string
 * form.
 */
using System;
using System.Collections.Generic;

internal sealed class Pair<T0, T1>
{
private readonly T0 first;
private readonly T1 second;
public Pair(T0 first, T1 second)
{
this.first = first;
this.second = second;
}
public T0 GetFirst()
{
return first;
}
public T1 GetSecond()
{
return second;
}
public override bool Equals(object obj)
{
Pair<T0, T1> other = obj as Pair<T0, T1>;
// The same reference is equal at once. A null or differently typed object is unequal. Otherwise
// both parts are compared with their default comparers.
return this == other || other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);


}

public override int GetHashCode()
{
// Combines both parts' default hashes, so pairs that are equal by Equals hash alike.
return (-2100654935 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
}
public override string ToString()
{
string format;
format = StringLookup.GetString(-72662034);

T0 firstValue;
firstValue = first;
object firstText;
// A null part is passed as a null argument, which string.Format renders as empty text.
firstText = firstValue != null ? firstValue.ToString() : null;

T1 secondValue;
secondValue = second;
object secondText;
secondText = secondValue != null ? secondValue.ToString() : null;

object[] args;
args = new object[2];
args[0] = firstText;
args[1] = secondText;
return string.Format(null, format, args);
}
}
