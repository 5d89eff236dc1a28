/// <summary>
/// Named entry that also yields a value of its type parameter.
/// </summary>
internal interface IValueSource<T> : INamedEntry
{
    T GetValue();
}
