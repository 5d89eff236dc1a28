/// <summary>
/// A cursor whose Current returns T0, hiding the object-typed Current of ICursor, and which can be
/// reset.
/// </summary>
internal interface ITypedCursor<T0> : ICursor, IResettable
{
    [System.Runtime.CompilerServices.SpecialName]
    new T0 Current();
}
