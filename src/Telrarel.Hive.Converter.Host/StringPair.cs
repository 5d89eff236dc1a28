/// <summary>
/// One key and its value, as SplitDictionary reads them.
/// </summary>
internal sealed class StringPair<TKey, TValue>
{
    private readonly TKey key;
    private readonly TValue value;

    public StringPair(TKey key, TValue value)
    {
        this.key = key;
        this.value = value;
    }

    public TKey GetKey() => key;

    public TValue GetValue() => value;
}
