/*
 * Adds small classification helpers to the acquisition enums: grouping function types into
 * mass-spec and analog kinds, testing chromatogram-type flags, merging two MS/MS acquisition
 * modes, mapping polarity to a sign string, and grouping MS levels. Each method is a pure lookup
 * with no shared state.
 */
namespace Zenronex.Abf.V2
{
    public static class ExtensionForVariousVdpTypes
    {
        public static bool IsMsFunction(this VdpFunctionTypes functionType)
        {
            // SIM, MRM, SRM and MID count as mass-spec functions along with plain MS; any other
            // value, including the analog channels, returns false.
            return (functionType == VdpFunctionTypes.MS ||
                (VdpFunctionTypes.SIM == functionType || VdpFunctionTypes.MRM == functionType || VdpFunctionTypes.SRM == functionType || VdpFunctionTypes.MID == functionType));
        }

        public static bool IsAnalogFunction(this VdpFunctionTypes functionType)
        {
            // Only the five A_D channels count as analog.
            return ((functionType == VdpFunctionTypes.A_D1) || (functionType == VdpFunctionTypes.A_D2) ||
                (functionType == VdpFunctionTypes.A_D3) || (functionType == VdpFunctionTypes.A_D4) ||
                (functionType == VdpFunctionTypes.A_D5));
        }

        /// <summary>
        /// Whether this represents TIC or its sum.
        /// </summary>
        public static bool IsTIC(this VdpChromatogramTypes chromatoType)
        {
            // Masking and then comparing against the full TIC value means a combined value passes
            // only if it contains all of TIC's bits.
            return (chromatoType & VdpChromatogramTypes.TIC) == VdpChromatogramTypes.TIC;
        }

        /// <summary>
        /// Whether this represents BPC or its sum.
        /// </summary>
        public static bool IsBPC(this VdpChromatogramTypes chromatoType)
        {
            return (chromatoType & VdpChromatogramTypes.BPC) == VdpChromatogramTypes.BPC;
        }

        /// <summary>
        /// Whether this represents XIC or its sum.
        /// </summary>
        public static bool IsXIC(this VdpChromatogramTypes chromatoType)
        {
            return (chromatoType & VdpChromatogramTypes.XIC) == VdpChromatogramTypes.XIC;
        }

        public static VdpMsMsAcquisitionTypes CombineMsMsAcquisitionTypes(this VdpMsMsAcquisitionTypes orig, VdpMsMsAcquisitionTypes counter)
        {
            // Merges by precedence DDA over DIA over NA. For example, DIA with DDA gives DDA, DIA
            // with NA gives DIA, and any pair with neither DDA nor DIA gives NA.
            return (orig == VdpMsMsAcquisitionTypes.DDA || counter == VdpMsMsAcquisitionTypes.DDA) ? (VdpMsMsAcquisitionTypes.DDA) :
                ((orig == VdpMsMsAcquisitionTypes.DIA || counter == VdpMsMsAcquisitionTypes.DIA) ? VdpMsMsAcquisitionTypes.DIA :
                VdpMsMsAcquisitionTypes.NA);
        }

        public static string ToSymbolStr(this VdpPolarity polarity)
        {
            // Any other polarity, such as Ignored, returns null, so callers must handle a null
            // symbol.
            switch (polarity)
            {
                case VdpPolarity.Positive: return "+";
                case VdpPolarity.Negative: return "-";
                case VdpPolarity.Both: return "+-";
                default: return null;
            }
        }

        /// <summary>
        /// Judges whether the scan data may have MS1 information.
        /// </summary>
        public static bool IsMs1(this VdpMsLevel msLevel)
        {
            // A level only marked as preferable for MS1 still counts, since the data may contain
            // MS1 scans.
            return (msLevel == VdpMsLevel.MS1Only || msLevel == VdpMsLevel.MS1Preferable);
        }

        /// <summary>
        /// Judges whether the scan data may have MS2 or higher information.
        /// </summary>
        public static bool IsMs2OrHigher(this VdpMsLevel msLevel)
        {
            // The preferable variant is included for the same reason as in IsMs1.
            return (msLevel == VdpMsLevel.MS2Only || msLevel == VdpMsLevel.MS2Preferable);
        }
    }
}
