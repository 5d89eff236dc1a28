/*
 * Holds a uint limited to 0 through 4095 and converts it to other types through IConvertible. The
 * constructor, SetValue and the explicit conversion from uint all throw
 * ArgumentOutOfRangeException above 4095. A default instance holds 0, which is in range. The
 * numeric conversions cast or widen the value, ToByte and ToSByte are checked, and ToBoolean and
 * ToDateTime throw InvalidCastException.
 */
using System;

internal struct BoundedUInt12 : IConvertible
{
    private uint rawValue;

    public BoundedUInt12(uint value)
    {
        // A uint can only fail the upper bound: 4095 is stored, and 4096 throws.
        if (value < 0 || value > GetMaxValue())
        {
            throw new ArgumentOutOfRangeException();
        }
        else
        {
            rawValue = value;
        }
    }

    public static uint GetMaxValue()
    {
        return 4095;
    }

    public static uint GetMinValue()
    {
        return 0;
    }

    public uint GetValue()
    {
        return rawValue;
    }


    public void SetValue(uint value)
    {
        if (value < 0 || value > GetMaxValue())
        {
            throw new ArgumentOutOfRangeException();
        }
        else
        {

            rawValue = value;
        }
    }

    public static bool IsValidValue(uint value)
    {
        if (value < 0 || value > GetMaxValue())
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Lets a caller test a decimal before converting it. -1 and 4095.5 give false, while 12.5
    /// gives true, because only the range is checked and fractions are not.
    /// </summary>
    public static bool IsValidValue(decimal value)
    {
        if (value < 0 || value > GetMaxValue())
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static explicit operator uint(BoundedUInt12 value)
    {
        return value.GetValue();
    }

    /// <summary>
    /// Goes through the constructor, so (BoundedUInt12)5000u throws.
    /// </summary>
    public static explicit operator BoundedUInt12(uint value)
    {
        return new BoundedUInt12(value);
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        // These unchecked casts cannot lose data, because 4095 fits in ushort, short and char.
        return (ushort)GetValue();
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        return GetValue();
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        return GetValue();
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        return (short)GetValue();
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        return (int)GetValue();
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return GetValue();
    }

    /// <summary>
    /// ToByte and ToSByte throw OverflowException when the value does not fit; ToChar cannot overflow.
    /// </summary>
    byte IConvertible.ToByte(IFormatProvider provider)
    {
        // For example, 255 converts and 256 throws. For ToSByte, 127 converts and 128 throws.
        return checked((byte)GetValue());
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        return checked((sbyte)GetValue());
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        return (char)GetValue();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        return GetValue();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        return GetValue();
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        return GetValue();
    }

    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        return string.Format(provider, $"{"MQ"}", GetValue());
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        // A request for this struct's own type returns the boxed instance. Any other type goes
        // through Convert.ChangeType, and the provider argument is not passed on.
        if (conversionType == typeof(BoundedUInt12))
        {
            return this;
        }

        return Convert.ChangeType(GetValue(), conversionType);
    }

    TypeCode IConvertible.GetTypeCode()
    {
        // Reports Object because the struct is not one of the primitive TypeCode kinds.
        return TypeCode.Object;
    }
}
