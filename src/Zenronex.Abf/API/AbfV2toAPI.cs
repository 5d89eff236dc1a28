/*
 * Converts between the V2 enumerations and the API enumerations through stateless extension
 * switches, and also converts polarity to and from a "Polarity:" text form. Several mappings merge
 * values or fall back to NA, NC or NoSelection. Because of this, a round trip does not always give
 * back the starting value.
 */
using System;
using Zenronex.Abf.V2;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// V2の列挙値とAPIの列挙値を相互に変換します
    /// </summary>
    public static class AbfV2toAPI
    {
        /// <summary>
        /// The four MS variants become MS, the five Analog variants become Analog, and PDA stays
        /// PDA. Any other function type gives NA.
        /// </summary>
        public static QualAnalysisTypes GetQualAnalysisTypeFromFunctionType(this VdpFunctionTypes vdpFunctionType)
        {
            switch (vdpFunctionType)
            {
                case VdpFunctionTypes.MS:
                case VdpFunctionTypes.MS_Reference:
                case VdpFunctionTypes.MS_Spectra:
                case VdpFunctionTypes.MS_Fixed:
                    return QualAnalysisTypes.MS;
                case VdpFunctionTypes.PDA:
                    return QualAnalysisTypes.PDA;
                case VdpFunctionTypes.Analog:
                case VdpFunctionTypes.Analog_IR:
                case VdpFunctionTypes.Analog_VL:
                case VdpFunctionTypes.Analog_UV:
                case VdpFunctionTypes.Analog_CCAD:
                    return QualAnalysisTypes.Analog;
                default:
                    return QualAnalysisTypes.NA;
            }
        }

        /// <summary>
        /// API Both becomes V2 NC unless keepBoth is true. With the default argument, Both passed
        /// through GetApiPolarityFromV2Polarity therefore comes back as NA, while Positive and
        /// Negative map one to one in both directions.
        /// </summary>
        public static VdpPolarity GetV2PolarityFromApiPolarity(this PolarityTypes apiPolarity, bool keepBoth = false)
        {
            switch (apiPolarity)
            {
                case PolarityTypes.Positive:
                    return VdpPolarity.Positive;
                case PolarityTypes.Negative:
                    return VdpPolarity.Negative;
                case PolarityTypes.Both:
                    return keepBoth ? VdpPolarity.Both : VdpPolarity.NC;
                default:
                    return VdpPolarity.NC;
            }
        }

        public static PolarityTypes GetApiPolarityFromV2Polarity(this VdpPolarity v2Polarity)
        {
            switch (v2Polarity)
            {
                case VdpPolarity.Positive:
                    return PolarityTypes.Positive;
                case VdpPolarity.Negative:
                    return PolarityTypes.Negative;
                case VdpPolarity.Both:
                    return PolarityTypes.Both;
                default:
                    return PolarityTypes.NA;
            }
        }

        /// <summary>
        /// Matching ignores case because of ToLower, so "POLARITY:POSITIVE" gives Positive. A null
        /// string stays null through the null-conditional call and, like any unmatched text, gives
        /// NA. Every string that GetPolarityStringFromApiPolarity writes is read back to the same
        /// value.
        /// </summary>
        public static PolarityTypes GetApiPolarityFromPolarityString(this string polarityString)
        {
            var lower = polarityString?.ToLower();
            if (lower == "polarity:positive")
            {
                return PolarityTypes.Positive;
            }
            if (lower == "polarity:negative")
            {
                return PolarityTypes.Negative;
            }
            if (lower == "polarity:both")
            {
                return PolarityTypes.Both;
            }
            return PolarityTypes.NA;
        }

        /// <summary>
        /// Any unlisted value, including NA, becomes "Polarity:NA".
        /// GetApiPolarityFromPolarityString reads that back as NA.
        /// </summary>
        public static string GetPolarityStringFromApiPolarity(this PolarityTypes apiPolarity)
        {
            switch (apiPolarity)
            {
                case PolarityTypes.Positive:
                    return "Polarity:Positive";
                case PolarityTypes.Negative:
                    return "Polarity:Negative";
                case PolarityTypes.Both:
                    return "Polarity:Both";
                default:
                    return "Polarity:NA";
            }
        }

        /// <summary>
        /// The Only and Preferable variants of a level merge, so the strictness chosen in
        /// GetV2MsLevelFromApiMsLevel is lost here. V2 levels without a case, such as OtherMixed,
        /// SWATH and NoSelection, give NA.
        /// </summary>
        public static MsLevelTypes GetApiMsLevelFromV2MsLevel(this VdpMsLevel v2MsLevel)
        {
            switch (v2MsLevel)
            {
                case VdpMsLevel.MS1Only:
                case VdpMsLevel.MS1Preferable:
                    return MsLevelTypes.MS1;
                case VdpMsLevel.MS2Only:
                case VdpMsLevel.MS2Preferable:
                    return MsLevelTypes.MS2;
                case VdpMsLevel.MSE:
                    return MsLevelTypes.MSE;
                default:
                    return MsLevelTypes.NA;
            }
        }

        /// <summary>
        /// Gives the Preferable variant by default and the Only variant when useStrict is true. MS3
        /// becomes OtherMixed, so MS3 traced back through GetApiMsLevelFromV2MsLevel ends as NA,
        /// and SWATH likewise returns as NA.
        /// </summary>
        public static VdpMsLevel GetV2MsLevelFromApiMsLevel(this MsLevelTypes apiMsLevel, bool useStrict = false)
        {
            switch (apiMsLevel)
            {
                case MsLevelTypes.MS1:
                    return useStrict ? VdpMsLevel.MS1Only : VdpMsLevel.MS1Preferable;
                case MsLevelTypes.MS2:
                    return useStrict ? VdpMsLevel.MS2Only : VdpMsLevel.MS2Preferable;
                case MsLevelTypes.MS3:
                    return VdpMsLevel.OtherMixed;
                case MsLevelTypes.MSE:
                    return VdpMsLevel.MSE;
                case MsLevelTypes.SWATH:
                    return VdpMsLevel.SWATH;
                default:
                    return VdpMsLevel.NoSelection;
            }
        }

        public static MsMsAcquisitionTypes GetApiMsMsAcquisitionTypeFromV2(this VdpMsMsAcquisitionTypes v2msmsAcqType)
        {
            switch (v2msmsAcqType)
            {
                case VdpMsMsAcquisitionTypes.DDA:
                    return MsMsAcquisitionTypes.DDA;
                case VdpMsMsAcquisitionTypes.DIA:
                    return MsMsAcquisitionTypes.DIA;
                default:
                    return MsMsAcquisitionTypes.NA;
            }
        }

        /// <summary>
        /// This is a plain numeric cast with no range check. It converts correctly only while both
        /// enums give matching members the same numbers, and an undefined number passes through
        /// unchanged.
        /// </summary>
        public static Telrarel.CommonBase.CompoundIdentificationTypes FromV2CpdIdentTypes(this VdpCompoundIdentificationTypes v2type)
        {
            return (Telrarel.CommonBase.CompoundIdentificationTypes)v2type;
        }

        /// <summary>
        /// The reverse numeric cast, under the same rule of matching numbers. The two casts undo
        /// each other for every value.
        /// </summary>
        public static VdpCompoundIdentificationTypes ToV2CpdIdentTypes(this Telrarel.CommonBase.CompoundIdentificationTypes commType)
        {
            return (VdpCompoundIdentificationTypes)commType;
        }
    }
}
