/*
 * Stores an unsigned value limited to 0–4095 and converts it to other types. The constructor,
 * SetValue and the explicit conversion from uint all reject values above 4095 with
 * ArgumentOutOfRangeException, and IsInRange lets callers test a value first. The IConvertible
 * members convert the stored value, except that Boolean and DateTime throw InvalidCastException.
 */
using System;

/// <summary>
/// 0～4095 の値を保持する構造体です。
/// </summary>
internal struct TwelveBitValue : IConvertible
{
    /// <summary>
    /// A default instance holds 0, which is within range even though no constructor runs.
    /// </summary>
    private uint value;

    public TwelveBitValue(uint newValue)
    {
        if (newValue < 0 || newValue > 4095)
        {
            throw new ArgumentOutOfRangeException();
        }

        value = newValue;
    }

    public static uint MaxValue()
    {
        return 4095;
    }

    public static uint MinValue()
    {
        return 0;
    }

    /// <summary>
    /// 値を取得します。
    /// </summary>
    /// <returns></returns>
    public uint GetValue()
    {
        return value;
    }

    /// <summary>
    /// 指定した数値をセットします。
    /// </summary>
    /// <param name="newValue"></param>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public void SetValue(uint newValue)
    {
        // Because this is a struct, SetValue changes only the copy it is called on, such as a
        // value already copied into a local variable.
        if (newValue < 0 || newValue > 4095)
        {
            throw new ArgumentOutOfRangeException();
        }

        value = newValue;
    }

    public static bool IsInRange(uint candidate)
    {
        if (candidate < 0 || candidate > 4095)
            return false;

        return true;
    }

    /// <summary>
    /// Fractions inside the range pass, so 12.5 returns true even though the type stores only whole
    /// numbers.
    /// </summary>
    public static bool IsInRange(decimal candidate)
    {
        if (candidate < 0 || candidate > 4095)
            return false;

        return true;
    }

    public static explicit operator uint(TwelveBitValue source)
    {
        return source.GetValue();
    }

    public static explicit operator TwelveBitValue(uint source)
    {
        // Throws for inputs above 4095, for example (TwelveBitValue)5000u.
        return new TwelveBitValue(source);
    }

    /// <summary>
    /// 4095 fits in ushort, so this unchecked cast keeps the value unchanged.
    /// </summary>
    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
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

    byte IConvertible.ToByte(IFormatProvider provider)
    {
        // Values 0 to 4095 fit Int16 and larger types unchanged; byte and sbyte throw
        // OverflowException when the value does not fit.
        return checked((byte)GetValue());
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        // Only 0 to 127 convert; a stored value of 200 throws OverflowException.
        return checked((sbyte)GetValue());
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        // The value becomes the UTF-16 code unit with the same number, so 65 gives 'A'.
        return (char)GetValue();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        return (float)GetValue();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        return GetValue();
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        return (decimal)GetValue();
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
        return String.Format(provider, StringResolver.GetString(-1992069257), GetValue());
    }

    /// <summary>
    /// Asking for TwelveBitValue returns a boxed copy of this instance. Any other target converts
    /// the uint through Convert.ChangeType, which is given no provider, so the provider argument is
    /// ignored.
    /// </summary>
    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        if (conversionType == typeof(TwelveBitValue))
        {
            return this;
        }

        return Convert.ChangeType(GetValue(), conversionType);
    }

    TypeCode IConvertible.GetTypeCode()
    {
        // Object is reported because the type has no TypeCode of its own.
        return TypeCode.Object;
    }
};
