using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.BRANOTOR;

internal static class AlroliaExtensions
{
    internal static AlroliaAnalysisTypes GetAnalysisType(this BRANOTOR_FunctionElem branotorFunction)
    {
            // IsMRM is checked before FuncType, so an MRM function is classed as MRM whatever its
            // function type.
            if(branotorFunction.IsMRM)
            {
                return AlroliaAnalysisTypes.MRM;
            }

            switch (((BRANOTOR_Function)branotorFunction).FuncType)
            {
                case BRANOTOR_FUNC_TYPE.MS1_SCAN:
                case BRANOTOR_FUNC_TYPE.MS2_SCAN:
                    return AlroliaAnalysisTypes.Scan;

                case BRANOTOR_FUNC_TYPE.MS1_TIC:
                    return AlroliaAnalysisTypes.RecalculatedScan;

                // All photodiode-array function types map to MS3D, matching the MS3D detector in
                // GetDetectorAndQuanTypes.
                case BRANOTOR_FUNC_TYPE.PDA_3D:
                case BRANOTOR_FUNC_TYPE.PDA_ABS:
                case BRANOTOR_FUNC_TYPE.PDA_PHOT:
                case BRANOTOR_FUNC_TYPE.PDA_FLUORE:
                case BRANOTOR_FUNC_TYPE.PDA_OTHER:
                    return AlroliaAnalysisTypes.MS3D;
                    
                default:
                    return AlroliaAnalysisTypes.None;
            }
    }

    internal static (AlroliaDetectorTypes, AlroliaQuanAnalysisTypes) GetDetectorAndQuanTypes(this BRANOTOR_FunctionElem branotorFunction)
    {
        switch (((BRANOTOR_Function)branotorFunction).FuncType)
        {
            case BRANOTOR_FUNC_TYPE.MS1_SCAN:
            case BRANOTOR_FUNC_TYPE.MS2_SCAN:
                return (AlroliaDetectorTypes.MS, branotorFunction.GetQuanType());

            // A TIC function is treated as a UV detector with no quan type. This pairs with
            // RecalculatedScan in GetAnalysisType.
            case BRANOTOR_FUNC_TYPE.MS1_TIC:
                return (AlroliaDetectorTypes.UV, AlroliaQuanAnalysisTypes.None);

            case BRANOTOR_FUNC_TYPE.PDA_3D:
            case BRANOTOR_FUNC_TYPE.PDA_ABS:
            case BRANOTOR_FUNC_TYPE.PDA_PHOT:
            case BRANOTOR_FUNC_TYPE.PDA_FLUORE:
            case BRANOTOR_FUNC_TYPE.PDA_OTHER:
                return (AlroliaDetectorTypes.MS3D, AlroliaQuanAnalysisTypes.None);

            default:
                return (AlroliaDetectorTypes.None, AlroliaQuanAnalysisTypes.None);
        }
    }

    /// <summary>
    /// Non-MRM functions get None. For MRM, a Q3 of zero or an unparsable Q3 gives Qual, and any
    /// other number gives Quan. For example, "0" gives Qual and "120.5" gives Quan. Parsing uses
    /// the current culture.
    /// </summary>
    internal static AlroliaQuanAnalysisTypes GetQuanType(this BRANOTOR_FunctionElem rfunc)
    {
        if (!rfunc.IsMRM)
        {
            return AlroliaQuanAnalysisTypes.None;
        }

        if (double.TryParse(rfunc.MRMTransitionQ3, out double q3Val))
        {
            //Q3が入ってない場合はQual
            if (q3Val == 0)
            {
                return AlroliaQuanAnalysisTypes.Qual;
            }
            else
            {
                return AlroliaQuanAnalysisTypes.Quan;
            }
        }
        else
        {
            return AlroliaQuanAnalysisTypes.Qual;
        }
    }

    internal static AlroliaPolarityTypes ToPolarity(this MsPolarity msPolarity)
    {
        switch (msPolarity)
        {
            case MsPolarity.Pos:
                return AlroliaPolarityTypes.Pos;
            case MsPolarity.Neg:
                return AlroliaPolarityTypes.Neg;
            case MsPolarity.AnyType:
                return AlroliaPolarityTypes.AnyType;
            default:
                return AlroliaPolarityTypes.None;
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
            return AlroliaPolarityTypes.None;
        }

        // "acquired" is matched case-insensitively, but "alf" and "a3msm" below are
        // case-sensitive.
        if (funcName.ToLower().Contains("acquired"))
        {
            return AlroliaPolarityTypes.AnyType;
        }

        if (funcName.Contains("alf") && funcName.Contains("a3msm"))
        {
            return AlroliaPolarityTypes.AnyType;
        }

        // Only the first character decides, so "+Scan" and "Positive" give Pos, and "neg" gives
        // Neg.
        char c = char.ToLower(funcName[0]);

        switch (c)
        {
            // [+]  or the like
            case '+':
            // the like to be "P"
            case 'p':
                return AlroliaPolarityTypes.Pos;

            // [-]  or the like
            case '-':
            // the like to be "N"
            case 'n':
                return AlroliaPolarityTypes.Neg;

            default:
                return AlroliaPolarityTypes.None;
        }
    }

    /// <summary>
    /// Unlike ParsePolarity, this accepts only '+' and '-'. Letters give None.
    /// </summary>
    internal static AlroliaPolarityTypes ParsePolarityChar(this char c)
    {
        switch (c)
        {
            // [+]  or the like
            case '+':
                return AlroliaPolarityTypes.Pos;

            // [-]  or the like
            case '-':
                return AlroliaPolarityTypes.Neg;

            default:
                return AlroliaPolarityTypes.None;
        }
    }

    internal static IEnumerable<ChromaPoint> ToChromaPoints(this BRANOTOR_MassChro massChro)
    {
        // Each row must have at least four entries. Index 1 becomes the time and index 3 becomes
        // the value.
        return massChro.MassChro.Select(t => new ChromaPoint(t[1], t[3]));
    }

    internal static AlroliaValueRange<double> ToValueRange(this RT_RANGE range)
    {
        return new AlroliaValueRange<double>(range.MinMin, range.MaxMin);
    }

    internal static AlroliaValueRange<double> ToValueRange(this MZ_RANGE range)
    {
        return new AlroliaValueRange<double>(((MinMaxRange<double>)range).Min, ((MinMaxRange<double>)range).Max);
    }
}
