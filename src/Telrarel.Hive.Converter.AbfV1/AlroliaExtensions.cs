/*
 * Converts the functions of a file-access layer into this program's analysis, detector,
 * quantitation and polarity enums, and turns its chromatogram rows and ranges into the program's
 * point and range types. GetAnalysisType and GetDetectorAndQuanTypes classify a function in the
 * same way: MS, analog and PDA function types pair with Qual/MS, Analog/Analog and DAD/DAD.
 * GetDetectorAndQuanTypes uses GetQuanType to split MRM functions into SIM or SRM. The polarity
 * helpers read either an enum, the leading character of a function name or a single symbol
 * character, and each returns NA when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.BRANOTOR;

internal static class AlroliaExtensions
{
    /// <summary>
    /// The IsMRM test comes before the type switch, so an MRM function is classified as Quan
    /// whatever its function type; a non-MRM MS function becomes Qual, and any type that is not
    /// listed becomes NA.
    /// </summary>
    internal static AlroliaAnalysisTypes GetAnalysisType(this BRANOTOR_FunctionElem branotorFunction)
    {
            if(branotorFunction.IsMRM)
            {
                return AlroliaAnalysisTypes.Quan;
            }

            switch (((BRANOTOR_Function)branotorFunction).FuncType)
            {
                case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS:
                    return AlroliaAnalysisTypes.Qual;

                case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_ANALOG:
                    return AlroliaAnalysisTypes.Analog;

                // The photodiode-array function type maps to DAD, matching the DAD detector in
                // GetDetectorAndQuanTypes.
                case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_PDA:
                    return AlroliaAnalysisTypes.DAD;
                    
                default:
                    return AlroliaAnalysisTypes.NA;
            }
    }

    /// <summary>
    /// Unlike GetAnalysisType, this ignores IsMRM for the detector, so an MS function always gets
    /// the MS detector; its quan part comes from GetQuanType, which is NA for any non-MRM function.
    /// </summary>
    internal static (AlroliaDetectorTypes, AlroliaQuanAnalysisTypes) GetDetectorAndQuanTypes(this BRANOTOR_FunctionElem branotorFunction)
    {
        switch (((BRANOTOR_Function)branotorFunction).FuncType)
        {
            case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS:
                return (AlroliaDetectorTypes.MS, branotorFunction.GetQuanType());

            // A TIC (analog) function is treated as an analog detector with no quan type. This pairs
            // with Analog in GetAnalysisType.
            case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_ANALOG:
                return (AlroliaDetectorTypes.Analog, AlroliaQuanAnalysisTypes.NA);

            case BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_PDA:
                return (AlroliaDetectorTypes.DAD, AlroliaQuanAnalysisTypes.NA);

            default:
                return (AlroliaDetectorTypes.NA, AlroliaQuanAnalysisTypes.NA);
        }
    }

    /// <summary>
    /// Traced: a non-MRM function gives NA; an MRM Q3 text of "0" gives SIM; a text that does not
    /// parse, such as an empty one, also gives SIM; a nonzero number such as "215.1" gives SRM.
    /// </summary>
    internal static AlroliaQuanAnalysisTypes GetQuanType(this BRANOTOR_FunctionElem rfunc)
    {
        if (!rfunc.IsMRM)
        {
            return AlroliaQuanAnalysisTypes.NA;
        }

        // The single-argument double.TryParse parses with the current culture, so a decimal
        // separator that the culture does not use makes the parse fail and gives SIM.
        if (double.TryParse(rfunc.MRMTransitionQ3, out double q3Val))
        {
            //Q3が入ってない場合はQual
            if (q3Val == 0)
            {
                return AlroliaQuanAnalysisTypes.SIM;
            }
            else
            {
                return AlroliaQuanAnalysisTypes.SRM;
            }
        }
        else
        {
            return AlroliaQuanAnalysisTypes.SIM;
        }
    }

    /// <summary>
    /// Only the three listed MsPolarity values map across; any other value gives NA.
    /// </summary>
    internal static AlroliaPolarityTypes ToPolarity(this MsPolarity msPolarity)
    {
        switch (msPolarity)
        {
            case MsPolarity.Positive:
                return AlroliaPolarityTypes.Positive;
            case MsPolarity.Negative:
                return AlroliaPolarityTypes.Negative;
            case MsPolarity.Both:
                return AlroliaPolarityTypes.Both;
            default:
                return AlroliaPolarityTypes.NA;
        }
    }

    /// <summary>
    /// Function名のPolariry文字列をEnumに変更する.
    /// </summary>
    /// <param name="funcName">Polariry文字列.</param>
    /// <returns>AlroliaPolarityTypes.</returns>
    internal static AlroliaPolarityTypes ParsePolarity(this string funcName)
    {
        if (string.IsNullOrWhiteSpace(funcName))
        {
            return AlroliaPolarityTypes.NA;
        }

        // "acquired" is found anywhere in the name, in any case, and wins over the
        // leading-character rule below.
        if (funcName.ToLower().Contains("acquired"))
        {
            return AlroliaPolarityTypes.Both;
        }

        // Unlike the check above, this one is case-sensitive, and the name must contain both
        // substrings.
        if (funcName.Contains("alf") && funcName.Contains("a3msm"))
        {
            return AlroliaPolarityTypes.Both;
        }

        // The blank check above guarantees a first character exists. Only that character counts:
        // "+Q1" and "pos" give Positive, "Neg" gives Negative, and " +Q1", which has a leading
        // space, gives NA.
        char c = char.ToLower(funcName[0]);

        switch (c)
        {
            // [+]  or the like
            case '+':
            // the like to be "P"
            case 'p':
                return AlroliaPolarityTypes.Positive;

            // [-]  or the like
            case '-':
            // the like to be "N"
            case 'n':
                return AlroliaPolarityTypes.Negative;

            default:
                return AlroliaPolarityTypes.NA;
        }
    }

    /// <summary>
    /// Only the two symbols are accepted here, so 'p' and 'n', which ParsePolarity accepts, give
    /// NA.
    /// </summary>
    internal static AlroliaPolarityTypes ParsePolarityChar(this char c)
    {
        switch (c)
        {
            // [+]  or the like
            case '+':
                return AlroliaPolarityTypes.Positive;

            // [-]  or the like
            case '-':
                return AlroliaPolarityTypes.Negative;

            default:
                return AlroliaPolarityTypes.NA;
        }
    }

    /// <summary>
    /// A blank text or "None" (any case) gives null; any other text is returned as it is.
    /// </summary>
    internal static string NoneToNull(this string value)
    {
        // The test trims, but the returned text does not: " abc " comes back with its spaces,
        // while " none " gives null.
        return string.IsNullOrWhiteSpace(value) || value.Trim().Equals("None", StringComparison.OrdinalIgnoreCase) ? null : value;
    }

    internal static IEnumerable<ChromaPoint> ToChromaPoints(this BRANOTOR_MassChro massChro)
    {
        // The projection is lazy, so nothing is read until the caller enumerates it. Each row
        // passes its second and fourth elements to ChromaPoint, and a row shorter than four
        // elements throws IndexOutOfRangeException at that point.
        return massChro.MassChro.Select(t => new ChromaPoint(t[1], t[3]));
    }

    internal static AlroliaValueRange<double> ToValueRange(this RT_RANGE range)
    {
        // MinMin becomes the lower bound and MaxMin the upper bound of the range.
        return new AlroliaValueRange<double>(range.MinMin, range.MaxMin);
    }

    internal static AlroliaValueRange<double> ToValueRange(this MZ_RANGE range)
    {
        // The range is read through its MinMaxRange<double> conversion for both bounds.
        return new AlroliaValueRange<double>(((MinMaxRange<double>)range).Min, ((MinMaxRange<double>)range).Max);
    }
}
