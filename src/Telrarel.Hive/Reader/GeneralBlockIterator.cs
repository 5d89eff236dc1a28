/*
 * Interfaces for iterating without IEnumerable: an untyped enumerator returns object, and a typed
 * one narrows Current to T and adds Release.
 */
namespace Telrarel.Hive.Reader;

internal interface IReleasable
{
	void Release();
}

internal interface ITypedEnumerator<T> : IUntypedEnumerator, IReleasable
{
	/// <summary>
	/// Hides the untyped object Current with one returning T.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	new T Current();
}

internal interface ITypedEnumerable<T> : IUntypedEnumerable
{
	ITypedEnumerator<T> GetEnumerator();
}

internal interface IUntypedEnumerable
{
	IUntypedEnumerator GetEnumerator2();
}

internal interface IUntypedEnumerator
{
	bool MoveNext();
	object Current();
	void Reset();
}
