/*
 * Adds small classification helpers for data types, option flags and acquisition modes.
 */
using System.Security.Cryptography.X509Certificates;

internal static class TypeExtensions
{
    public static bool IsNumericType(this DataType dataType)
    {
        // The unsigned cast turns the range check for 15 to 17 into one comparison: 16 gives 1 and
        // is kept, while 14 gives -1, which wraps to a huge value and is rejected unless the type
        // is Integer.
        if (dataType != DataType.Integer && (uint)(dataType - 15) > 2u)
        {
            return false;
        }
        return true;
    }

    public static bool IsDateType(this DataType dataType)
    {
        // Same unsigned-wrap check, here for the range 30 to 34.
        if ((uint)(dataType - 30) > 4u)
        {
            return false;
        }
        return true;
    }

    public static bool HasFirstFlag(this OptionFlags flags)
    {
        return (flags & OptionFlags.First) == OptionFlags.First;
    }

    public static bool HasSecondFlag(this OptionFlags flags)
    {
        return (flags & OptionFlags.Second) == OptionFlags.Second;
    }

    public static bool HasThirdFlag(this OptionFlags flags)
    {
        return (flags & OptionFlags.Third) == OptionFlags.Third;
    }

    /// <summary>
    /// DDA outranks DIA, which outranks everything else; DIA combined with NA gives DIA, and the
    /// result does not depend on argument order.
    /// </summary>
    public static AcquisitionMode Combine(this AcquisitionMode mode, AcquisitionMode other)
    {
        if (mode == AcquisitionMode.DDA || other == AcquisitionMode.DDA)
        {
            return AcquisitionMode.DDA;
        }
        if (mode == AcquisitionMode.DIA || other == AcquisitionMode.DIA)
        {
            return AcquisitionMode.DIA;
        }
        return AcquisitionMode.NA;
    }
}
