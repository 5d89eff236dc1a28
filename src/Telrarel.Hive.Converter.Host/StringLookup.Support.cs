using System;

/// <summary>
/// The pieces StringLookup names beside its own file. The string resource is not shipped, so the
/// reader stops at the missing manifest stream before any of these is reached: they are here for
/// the build only and decode nothing.
/// </summary>
internal static partial class StringLookup
{
    [Flags]
    private enum LoadFlags
    {
        TrustedCaller = 1,
        ReflectionCaller = 2,
        UnknownCaller = 4,
    }

    private interface ITypedEnumerable<T>
    {
        ITypedEnumerator<T> GetEnumerator();
    }

    private interface ITypedEnumerator<T> : IDisposable
    {
        bool MoveNext();
        T GetCurrent();
    }

    private static class AssemblyFingerprint
    {
        internal static long ComputeFingerprint() => throw new NotSupportedException();
    }

    private static class IteratorSources
    {
        internal sealed class TransformedSequenceIterator : ITypedEnumerable<int>
        {
            internal TransformedSequenceIterator(int seed) { }
            internal int Seed { get; set; }
            public ITypedEnumerator<int> GetEnumerator() => throw new NotSupportedException();
        }
    }
}
