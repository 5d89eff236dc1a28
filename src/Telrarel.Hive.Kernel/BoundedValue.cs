using System.Xml.Serialization;

/// <summary>
/// Count limited to 0 through 55 inclusive; default(BoundedValue) holds 0, which is in range.
/// </summary>
internal struct BoundedValue : System.IConvertible
{
    private uint value;

    ///<summary>
    ///Initializes a new instance of the BoundedValue struct.
    ///</summary>
    public BoundedValue(uint value)
    {
        // A uint is never below zero, so only the upper bound can throw.
        if(value < 0)
            throw new System.ArgumentOutOfRangeException();
        if(value > 55)
            throw new System.ArgumentOutOfRangeException();
        this.value = value;
    }
    

    ///<summary>
    ///Return the maximum value.
    ///</summary>
    /// <returns>
    ///The maximum value.
    ///</returns>
    public static uint GetMaximum()
    {
        return 55;
    }

    ///<summary>
    ///Return the minimum value.
    ///</summary>
    /// <returns>
    ///The minimum value.
    ///</returns>
    public static uint GetMinimum()
    {
        return 0;
    }

    ///<summary>
    ///Gets the whole field's value.
    ///</summary>
    /// <returns>
    ///The whole field's value.
    ///</returns>
    public uint GetValue()
    {
        return this.value;
    }
    ///<summary>
    ///Sets the whole field's value.
    ///</summary>
    public void SetValue(uint value)
    {
        // Same bounds as the constructor; an out-of-range value leaves the current value
        // unchanged.
        if(value < 0)
            throw new System.ArgumentOutOfRangeException();
        if(value > 55)
            throw new System.ArgumentOutOfRangeException();
        this.value = value;
    }   

    ///<summary>
    ///Check if the value is permitted.
    ///</summary>
    /// <returns>
    ///Whether the value is permitted.
    ///</returns>
    public static bool IsInRange(uint value)
    {
        if(value < 0)
            return false;
        if(value > 55)
            return false;
        return true;
    }
    
    ///<summary>
    ///Validates whether or not the provided number is valid.
    ///</summary>
    /// <returns>
    ///Whether or not the provided number is valid.
    ///</returns>
    public static bool IsInRange(decimal value)
    {
        // Fractional values within range pass, e.g. 12.5 returns true though no instance can hold
        // it.
        if(value < 0)
            return false;
        if(value > 55)
            return false;
        return true;
    }    

    ///<summary>
    ///Explicit cast to uint.
    ///</summary>
    public static explicit operator uint(BoundedValue value)
    {
        return value.GetValue();
    }
    
    ///<summary>
    ///Explicit cast to BoundedValue.
    ///</summary>
    public static explicit operator BoundedValue(uint value)
    {
        return new BoundedValue(value);
    }

    /// <inheritdoc/>
    ushort System.IConvertible.ToUInt16(System.IFormatProvider provider)
    {
        return System.Convert.ToUInt16(GetValue());
    }

    /// <inheritdoc/>
    uint System.IConvertible.ToUInt32(System.IFormatProvider provider)
    {
        return System.Convert.ToUInt32(GetValue());
    }

    /// <inheritdoc/>
    ulong System.IConvertible.ToUInt64(System.IFormatProvider provider)
    {
        return System.Convert.ToUInt64(GetValue());
    }

    /// <inheritdoc/>
    short System.IConvertible.ToInt16(System.IFormatProvider provider)
    {
        return System.Convert.ToInt16(GetValue());
    }
    
    /// <inheritdoc/>
    int System.IConvertible.ToInt32(System.IFormatProvider provider)
    {
        return System.Convert.ToInt32(GetValue());
    }

    /// <inheritdoc/>
    long System.IConvertible.ToInt64(System.IFormatProvider provider)
    {
        return System.Convert.ToInt64(GetValue());
    }
    
    /// <inheritdoc/>
    byte System.IConvertible.ToByte(System.IFormatProvider provider)
    {
        // Always fits, since the value never exceeds 55; the same holds for the sbyte and char
        // conversions.
        return System.Convert.ToByte(GetValue());
    }

    /// <inheritdoc/>
    sbyte System.IConvertible.ToSByte(System.IFormatProvider provider)
    {
        return System.Convert.ToSByte(GetValue());
    }
    
    /// <inheritdoc/>
    char System.IConvertible.ToChar(System.IFormatProvider provider)
    {
        return System.Convert.ToChar(GetValue());
    }
    
    /// <inheritdoc/>
    float System.IConvertible.ToSingle(System.IFormatProvider provider)
    {
        return System.Convert.ToSingle(GetValue());
    }

    /// <inheritdoc/>
    double System.IConvertible.ToDouble(System.IFormatProvider provider)
    {
        return System.Convert.ToDouble(GetValue());
    }

    /// <inheritdoc/>
    decimal System.IConvertible.ToDecimal(System.IFormatProvider provider)
    {
        return System.Convert.ToDecimal(GetValue());
    }

    /// <inheritdoc/>
    bool System.IConvertible.ToBoolean(System.IFormatProvider provider)
    {
        // No boolean or date meaning exists for the count, so these conversions always throw.
        throw new System.InvalidCastException();
    }

    /// <inheritdoc/>
    System.DateTime System.IConvertible.ToDateTime(System.IFormatProvider provider)
    {
        throw new System.InvalidCastException();
    }
    
    /// <inheritdoc/>
    string System.IConvertible.ToString(System.IFormatProvider provider)
    {
        // The format string comes from the resource lookup and receives the value as argument 0.
        return string.Format(provider, StringDecoder.Lookup(-1765056628), GetValue());
    }

    /// <inheritdoc/>
    object System.IConvertible.ToType(System.Type type, System.IFormatProvider provider)
    {
        if(type==typeof(BoundedValue))
            return this;
        // Other targets go through the plain uint conversion and carry its overflow and cast
        // rules.
        return System.Convert.ChangeType(GetValue(), type);
    }

    /// <inheritdoc/>
    System.TypeCode System.IConvertible.GetTypeCode()
    {
        return System.TypeCode.Object;
    }
}
