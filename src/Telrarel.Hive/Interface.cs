/*
 * A source hands out a cursor, which callers step with MoveNext, read through Current and then
 * dispose.
 */
using System.Runtime.CompilerServices;
// ReSharper disable CheckNamespace

interface IResettable
{
    void Reset();
}

/// <summary>
/// Adds a T0-typed Current beside ICursor's object-returning one, plus Reset.
/// </summary>
interface ITypedCursor<T0> : ICursor, IResettable
{
    [SpecialName]
    T0 Current();
}

interface ITypedCursorSource<T0> : ICursorSource
{
    ITypedCursor<T0> GetEnumerator();
}

    interface ICursor
    {
        bool MoveNext();
        object Current();
        void Dispose();
    }

    interface ICursorSource
    {
        ICursor GetCursor();
    }
