/*
 * Holds a uint kept within 0 through 4095. The constructor and SetValue both check it and throw
 * ArgumentOutOfRangeException for anything larger, such as 4096. The explicit casts go through
 * those same checks and the getter. The IConvertible members let Convert methods read it as the
 * stored uint, while Boolean and DateTime are refused with InvalidCastException.
 */
using System;

/// <summary>
/// An unsigned value limited to 0 through 4095, which is the range of 12 bits.
/// </summary>
internal struct UInt12 : IConvertible
{
    /// <summary>
    /// A default UInt12 leaves this at 0, which is inside the range even though the constructor
    /// never runs.
    /// </summary>
    private uint rawValue;

    public UInt12(uint value)
    {
        // Values above 4095 throw, so rawValue always stays within the 12-bit range.
        if (value < 0 || 4095u < value)
        {
            throw new ArgumentOutOfRangeException();
        }
        rawValue = value;
    }

    public static uint GetMaxValue()
    {
        return 4095u;
    }

    public static uint GetMinValue()
    {
        return 0u;
    }

    public uint GetValue()
    {
        return rawValue;
    }

    /// <summary>
    /// Because UInt12 is a struct, calling this on a copy changes only that copy.
    /// </summary>
    public void SetValue(uint value)
    {
        if (value < 0 || 4095u < value)
        {
            throw new ArgumentOutOfRangeException();
        }
        rawValue = value;
    }

    /// <summary>
    /// Uses the same bounds as the constructor but returns false instead of throwing, so a value
    /// can be checked before construction.
    /// </summary>
    public static bool IsValidValue(uint value)
    {
        if (value < 0 || 4095u < value)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fractional values inside the range also pass, for example 12.5.
    /// </summary>
    public static bool IsValidValue(decimal value)
    {
        if (value < default(decimal) || 4095 < value)
        {
            return false;
        }
        return true;
    }

    public static explicit operator uint(UInt12 value)
    {
        return value.GetValue();
    }

    public static explicit operator UInt12(uint value)
    {
        // Throws like the constructor, so (UInt12)4096u fails at run time.
        return new UInt12(value);
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        // Values up to 4095 fit in both ushort and short, so these casts never lose data.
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
    /// ToByte and ToSByte throw OverflowException when the value does not fit.
    /// </summary>
    byte IConvertible.ToByte(IFormatProvider provider)
    {
        return checked((byte)GetValue());
    }

    /// <summary>
    /// A value of 200 fits in a byte but throws here, because sbyte stops at 127.
    /// </summary>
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
        return string.Format(provider, StringTable.Lookup(-591051094), GetValue());
    }

    /// <summary>
    /// Conversion to UInt12 itself returns a copy. Every other target converts the underlying uint.
    /// </summary>
    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        if (conversionType == typeof(UInt12))
        {
            // Returns a boxed copy of this struct.
            return this;
        }
        // The stored uint is passed to Convert.ChangeType, so typeof(int), for example, yields an
        // int holding the same number.
        return global::System.Convert.ChangeType(GetValue(), conversionType);
    }

    TypeCode IConvertible.GetTypeCode()
    {
        return TypeCode.Object;
    }
}
