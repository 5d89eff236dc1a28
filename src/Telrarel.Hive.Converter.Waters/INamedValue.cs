/// <summary>
/// An INamed that also returns its value typed as T0.
/// </summary>
internal interface INamedValue<T0> : INamed
{
    T0 Value();
}
