/// <summary>
/// Produces an untyped cursor; ITypedSequence extends it with a typed enumerator.
/// </summary>
internal interface ISequenceSource
{
	ISequenceCursor GetCursor();
}
