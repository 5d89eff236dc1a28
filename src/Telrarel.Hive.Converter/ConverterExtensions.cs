/// <summary>
/// Classifies channel types and parse flags, and merges polarity modes, through stateless extension
/// methods. Each answer comes from a fixed enum comparison or bit mask, so reordering or adding
/// enum members can change the results.
/// </summary>
internal static class ConverterExtensions
{
    /// <summary>
    /// 指定された入力ファイルがABFであるかどうかを返す。
    /// </summary>
    /// <param name="inputType">入力ファイルの種別。</param>
    /// <returns>指定された入力ファイルがABFであれば true 、そうでなければ false を返す。</returns>
    public static bool IsReservedCode(this ChannelType inputType)
    {
        // Only the four listed ABF members return true; every other channel type falls through to
        // false.
        switch (inputType)
        {
            case ChannelType.Abf:
            case ChannelType.AbfV1:
            case ChannelType.AbfV2:
            case ChannelType.AbfV3: {
                return true;
            }
            default: {
                break;
            }
        }
        return false;
    }
    /// <summary>
    /// 指定された入力ファイルがBrukerフォーマットであるかどうかを返す。
    /// </summary>
    /// <param name="inputType">入力ファイルの種別。</param>
    /// <returns>指定された入力ファイルがBrukerであれば true 、そうでなければ false を返す。</returns>
    public static bool IsOtherRange(this ChannelType inputType)
    {
        // Relies on declared numeric order: every member valued from BrukerQtof to BrukerUltra
        // inclusive counts, including any member declared between them.
        if (ChannelType.BrukerQtof <= inputType && inputType <= ChannelType.BrukerUltra)
        {
            return true;
        }
        return false;
    }
    public static bool HasFlagOne(this ParseFlags flags)
    {
        return (flags & ParseFlags.Hmd) == ParseFlags.Hmd;
    }
    public static bool HasFlagTwo(this ParseFlags flags)
    {
        return (flags & ParseFlags.Pst) == ParseFlags.Pst;
    }
    public static bool HasFlagFour(this ParseFlags flags)
    {
        return (flags & ParseFlags.Bpc) == ParseFlags.Bpc;
    }
    public static PolarityMode Combine(this PolarityMode left, PolarityMode right)
    {
        // Positive outranks Negative, which outranks None: Positive with Negative gives Positive,
        // Negative with None gives Negative, and any other pair gives None.
        if (left == PolarityMode.Positive || right == PolarityMode.Positive)
        {
            return PolarityMode.Positive;
        }
        if (left == PolarityMode.Negative || right == PolarityMode.Negative)
        {
            return PolarityMode.Negative;
        }
        return PolarityMode.None;
    }
}
