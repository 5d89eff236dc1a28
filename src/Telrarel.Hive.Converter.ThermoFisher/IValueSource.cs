/// <summary>
/// Extends IReadable with a single method that returns a value of type T0.
/// </summary>
internal interface IValueSource<T0> : IReadable {
    T0 GetValue();
}
