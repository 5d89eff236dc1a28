/// <summary>
/// Untyped cursor with MoveNext, an object-typed Current and Reset; ITypedCursor narrows Current to
/// a specific type.
/// </summary>
internal interface ISequenceCursor
{
	bool MoveNext();

	object Current();

	void Reset();
}
