/*
 * Sorts VdpFunctionTypes by raw byte value: group one is 10 or 15 to 17, and group two is 30 to
 * 34.
 */
using Zenronex.Abf.V2;

internal static class EnumExtensions
{
    public static bool IsGroupOne(this VdpFunctionTypes a_this)
    {
        byte value = (byte)a_this;
        return (value == 10) || (value >= 15 && value <= 17);
    }

    public static bool IsGroupTwo(this VdpFunctionTypes a_this)
    {
        byte value = (byte)a_this;
        return (value >= 30 && value <= 34);
    }
}
