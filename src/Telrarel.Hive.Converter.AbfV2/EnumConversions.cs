/*
 * Extension methods that turn vendor enum codes into ALROLIA polarity and MS level values, and
 * that read the Description text and Q3 of a QuantAnalysis. The methods are independent and share
 * only the two prefix constants. A null Description never matches either prefix.
 */
using Telrarel.ALROLIA.Common;
using Zenronex.Abf.API;

internal static class EnumConversions
{
    private const string QuantDescriptionPrefix = "<quant-description-prefix>";

    private const string QuantValuePrefix = "<quant-value-prefix>";

    /// <summary>
    /// Only codes 1 to 3 carry over by their numeric value; every other code becomes the default
    /// ALROLIA polarity.
    /// </summary>
    internal static AlroliaPolarityTypes ToAlroliaPolarity(this PolarityTypes polarity)
    {
        int value = (int)polarity;
        if (value >= 1 && value <= 3)
        {
            return (AlroliaPolarityTypes)value;
        }
        return default(AlroliaPolarityTypes);
    }

    /// <summary>
    /// Levels 1 to 3 keep their number, codes 10 and 20 both become level 2, and any other code
    /// gives null.
    /// </summary>
    internal static ushort? ToMsLevel(this MsLevelTypes msLevel)
    {
        switch ((int)msLevel)
        {
            case 1:
                return 1;
            case 2:
                return 2;
            case 3:
                return 3;
            case 10:
            case 20:
                return 2;
            default:
                return null;
        }
    }

    internal static bool IsInvalidQuant(this QuantAnalysis quant)
    {
        return (quant.Description?.StartsWith(QuantDescriptionPrefix) ?? false) || quant.Q3 == 0d;
    }

    internal static bool HasDescriptionPrefix(this QuantAnalysis quant)
    {
        return quant.Description?.StartsWith(QuantDescriptionPrefix) ?? false;
    }

    internal static bool TryGetDescriptionValue(this QuantAnalysis quant, out double value)
    {
        double parsed;
        // Parses the text after the first '=' in the first comma-separated field, trimmed and read
        // with invariant culture. For example, a first field of 'x = 2.5e3' yields 2500.
        if ((quant.Description?.StartsWith(QuantValuePrefix) ?? false) &&
            double.TryParse(quant.Description.Split(',')[0].Split('=')[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed))
        {
            value = parsed;
            return true;
        }
        value = 0d;
        return false;
    }
}
