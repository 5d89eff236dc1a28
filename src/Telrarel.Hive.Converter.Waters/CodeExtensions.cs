/// <summary>
/// Pure classification helpers over three enums: they say which TokenKind values count as
/// separators or as special codes, test DisplayOptions for single flags, and merge two Severity
/// values into the stronger one. None of them holds state, so they can be called in any order. A
/// TokenKind outside the listed cases falls to default and returns false.
/// </summary>
internal static class CodeExtensions
{
    public static bool IsSeparatorCode(this TokenKind kind)
    {
        switch (kind)
        {
            case TokenKind.NewLine:
            case TokenKind.FieldSeparator:
            case TokenKind.RecordSeparator:
            case TokenKind.GroupSeparator:
                return true;
            default:
                return false;
        }
    }

    public static bool IsSpecialCode(this TokenKind kind)
    {
        switch (kind)
        {
            case TokenKind.Start:
            case TokenKind.End:
            case TokenKind.Escape:
            case TokenKind.Quote:
            case TokenKind.Comment:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// True only when every bit of the flag is set in options; extra bits set alongside it do not
    /// matter.
    /// </summary>
    public static bool HasOptionA(this DisplayOptions options) => (options & DisplayOptions.OptionA) == DisplayOptions.OptionA;

    public static bool HasOptionB(this DisplayOptions options) => (options & DisplayOptions.OptionB) == DisplayOptions.OptionB;

    public static bool HasOptionC(this DisplayOptions options) => (options & DisplayOptions.OptionC) == DisplayOptions.OptionC;

    /// <summary>
    /// Error outranks Warning, and Warning outranks the rest, whichever argument holds it: Warning
    /// with None gives Warning, and Error with Warning gives Error. Any pair that has neither Error
    /// nor Warning gives None.
    /// </summary>
    public static Severity CombinePriority(this Severity first, Severity second)
    {
        if (first == Severity.Error || second == Severity.Error)
            return Severity.Error;
        if (first == Severity.Warning || second == Severity.Warning)
            return Severity.Warning;
        return Severity.None;
    }
}
