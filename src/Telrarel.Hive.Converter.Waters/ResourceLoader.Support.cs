// Pieces ResourceLoader names beside its own file (obfuscator runtime): only what compiling needs.
// No working decoder: the encoded string resource is not shipped, so ResourceLoader.GetString stops
// at the missing manifest stream before any of these is reached.
using System;

[Flags]
internal enum ResourceFlags
{
    Utf8 = 1
}

internal static class IntegrityChecker
{
    internal static long ComputeSignature() => throw new NotSupportedException("The encoded string resource is not shipped.");
}

internal static class Sequences
{
    internal sealed class MaskedSequence : ITypedCursorSource<int>
    {
        public MaskedSequence(int seed) { }
        public int Count { get; set; }
        public ITypedCursor<int> GetEnumerator() => throw new NotSupportedException("The encoded string resource is not shipped.");
        public ICursor CreateCursor() => GetEnumerator();
    }
}
