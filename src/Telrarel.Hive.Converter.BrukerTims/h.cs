/*
 * Declares base contracts shared by the settings types: holding named sources, reset and flush,
 * naming, closing, and untyped iteration.
 */
using System.Collections.Generic;

internal interface ISourceContainer
{
	List<INamed> GetSources();

	void AddSource(INamed source);

	void Clear();
}
internal interface IResettable
{
	void Reset();

	void Flush();
}
internal interface INamed
{
	string GetName();

	string GetDisplayName();
}
internal interface IIterable
{
	IIterator GetIterator();
}
internal interface ICloseable
{
	void Close();
}
internal interface IIterator
{
	bool MoveNext();

	object Current();

	void Reset();
}
