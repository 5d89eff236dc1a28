/// <summary>
/// Typed cursor whose Current returns T0; it also inherits the untyped cursor operations and
/// Release.
/// </summary>
internal interface ICursor<T0> : ICursor2, IReleasable
{
    [System.Runtime.CompilerServices.SpecialName]
    T0 Current();
}
