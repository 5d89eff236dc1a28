/*
 * Immutable key/value pair that also stores a text form of the value; equality and hashing use the
 * key and that text, not the typed value.
 */
using Telrarel.Hive.Converter;

internal sealed class LabeledValue<T0> : INamedValue<T0>, INamed
{
    private string key;
    private T0 value;
    private string stringValue;
    protected internal LabeledValue(string key, T0 value, string stringValue = null)
    {
        this.key = key;
        this.value = value;
        // Without explicit text, the value's ToString() is used; a null value leaves the text
        // null.
        this.stringValue = stringValue ?? value?.ToString();
    }

    public string DisplayName() => key;
    public T0 Value() => value;
    public string StringValue => stringValue;
    public string ValueText() => stringValue;

    public override bool Equals(object other)
    {
        var pair = other as INamed;
        if (pair == null)
        {
            return false;
        }

        // Any INamed with the same name and text is equal, even one of another type. Example:
        // value 1 (int) and "1" (string) under the same key compare equal.
        return DisplayName() == pair.DisplayName() && StringValue == pair.ValueText();
    }

    public override int GetHashCode()
    {
        // Requires both the key and the text to be non-null, since GetHashCode is called on each.
        return DisplayName().GetHashCode() ^ StringValue.GetHashCode();
    }

    public override string ToString()
    {
        return DisplayName() + " (" + StringValue + ")";
    }
}
