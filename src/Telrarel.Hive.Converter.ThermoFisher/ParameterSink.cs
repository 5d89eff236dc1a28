/// <summary>
/// A named value that a parameter sink collects.
/// </summary>
internal interface IReadable
{
    string GetName();
}

/// <summary>
/// Receives the named values (scan trailer extras) that WriterExtensions.AddValue hands on.
/// </summary>
internal interface IParameterSink
{
    void AddParameter(IReadable parameter);
}

/// <summary>
/// A name with its typed value.
/// </summary>
internal sealed class NamedValue<T> : IValueSource<T>
{
    private readonly string _name;
    private readonly T _value;

    internal NamedValue(string name, T value)
    {
        _name = name;
        _value = value;
    }

    public string GetName() => _name;
    public T GetValue() => _value;
}
