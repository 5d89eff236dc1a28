/// <summary>
/// Closeable cursor whose Current hides the object-returning base method with a T-typed one.
/// </summary>
internal interface ITypedCursor<T> : ISequenceCursor, ICloseable
{
	new T Current();
}
