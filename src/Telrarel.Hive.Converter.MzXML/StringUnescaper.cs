/*
 * An extension method that replaces each regex match with the character coded by its first group.
 */
using System.Globalization;
using System.Text.RegularExpressions;

internal static class StringUnescaper
{
    private static readonly Regex escapePattern = new Regex(EncodedStrings.Resolve(-29933289));

    internal static string Unescape(this string str)
    {
        return escapePattern.Replace(str, (Match m) =>
        {
            short code;
            // The group is parsed as hex into a short and then cast to ushort: "0041" gives 'A'
            // and "FFFF" gives U+FFFF, while values above FFFF or non-hex text give '?'.
            var ch = short.TryParse(m.Groups[1].Value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code) ? (char)(ushort)code : '?';
            return ch.ToString();
        });
    }
}
