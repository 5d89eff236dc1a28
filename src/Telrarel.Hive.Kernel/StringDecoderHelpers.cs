// Helpers of StringDecoder that the first commit lacks (obfuscator runtime): only what compiling needs.
// No working decoder: the encoded resource is not shipped, so StringDecoder.Lookup fails at run time.
using System;

[Flags]
internal enum ResourceFlags
{
}

internal static class AssemblyKeyProvider
{
    internal static long GetKey() => throw new NotSupportedException("The encoded string resource is not shipped.");
}

internal static class SequenceGenerators
{
    internal sealed class MaskedSequence : ITypedCursorSource<int>
    {
        public MaskedSequence(int seed) { }
        public int Mask { get; set; }
        public ITypedCursor<int> GetEnumerator() => throw new NotSupportedException("The encoded string resource is not shipped.");
        public ICursor GetCursor() => GetEnumerator();
    }
}
