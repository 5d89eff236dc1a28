/// <summary>
/// Sequence source that also returns a closeable cursor typed to T.
/// </summary>
internal interface ITypedSequence<T> : ISequenceSource
{
	ITypedCursor<T> GetEnumerator();
}
