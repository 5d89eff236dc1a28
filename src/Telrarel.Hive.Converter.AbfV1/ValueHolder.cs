/// <summary>
/// Holds three long values behind plain getters and setters. WriteValues writes a kind tag followed
/// by the secondary and tertiary values, but not the primary value, which is only read directly or
/// with an offset.
/// </summary>
internal sealed class ValueHolder
{
    private long primaryValue;

    private long secondaryValue;

    private long tertiaryValue;

    public ValueHolder()
    {
    }

    internal long GetPrimaryValue()
    {
        return primaryValue;
    }

    internal void SetPrimaryValue(long value)
    {
        primaryValue = value;
    }

    internal long GetShiftedPrimaryValue()
    {
        // Adds a fixed offset of 20 to the stored value, so a primary value of 100 gives 120.
        return GetPrimaryValue() + 20L;
    }

    internal long GetSecondaryValue()
    {
        return secondaryValue;
    }

    internal void SetSecondaryValue(long value)
    {
        secondaryValue = value;
    }

    internal long GetTertiaryValue()
    {
        return tertiaryValue;
    }

    internal void SetTertiaryValue(long value)
    {
        tertiaryValue = value;
    }

    internal void WriteValues(ValueWriter writer)
    {
        // The kind tag of 10 is written before the two values, and the secondary value always
        // comes before the tertiary one.
        writer.Write((ValueKind)10u);

        writer.Write(GetSecondaryValue());
        writer.Write(GetTertiaryValue());
    }
}
