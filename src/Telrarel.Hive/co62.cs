/*
 * Declares a refreshable, disposable record-reader contract that exposes one typed ReadValue call.
 */
using System;
using System.Runtime.CompilerServices;

internal interface IRefreshable
{
    void Refresh();
}

internal interface IValueSource<T0> : IRecordReader, IRefreshable, IDisposable
{
    [SpecialName]
    T0 ReadValue();
}
