/*
 * Wraps a list of Session items behind a read-only indexer and enumeration, together with a
 * separate long total-size value. The total size is stored on its own and is not derived from the
 * list. ToString returns only the item count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed class RecordCollection : IEnumerable<Session>
{
    private long _mIntensityOfZeroes;

    private List<Session> _mTypedArray = new List<Session>();

    internal int GetCount() => GetTypedArray().Count;

    private List<Session> GetTypedArray() => _mTypedArray;

    private void SetTypedArray(List<Session> typedArray) => _mTypedArray = typedArray;

    /// <summary>
    /// IndexerName sets the indexer's compiled property name to "Session" for other .NET languages.
    /// An index outside the list range throws ArgumentOutOfRangeException.
    /// </summary>
    [IndexerName("Session")]
    internal Session this[int i] => GetTypedArray()[i];

    internal long GetTotalSize() => _mIntensityOfZeroes;

    internal void SetTotalSize(long intensityOfZeroes) => _mIntensityOfZeroes = intensityOfZeroes;

    public override string ToString() => $"{GetCount()}";

    public IEnumerator<Session> GetEnumerator() => GetTypedArray().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetTypedArray().GetEnumerator();
}
