/*
 * Extension helpers that sort function types into an MS group and an analog group, test
 * chromatogram type flags, and map a free-text instrument maker string onto the maker enum. The
 * group tests are plain switches, so any value not listed returns false. The maker lookup matches
 * enum names as substrings of the input.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public static class IDADataTypeHelpers
    {
        public static bool IsMsFunction(this IDAFunctionTypes funcType)
        {
            switch (funcType)
            {
                // Only these four values count as MS functions; the analog values and any value
                // added later fall to default and return false.
                case IDAFunctionTypes.MS:
                case IDAFunctionTypes.SIM:
                case IDAFunctionTypes.MSChrom:
                case IDAFunctionTypes.IC:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsAnalogFunction(this IDAFunctionTypes funcType)
        {
            switch (funcType)
            {
                // These five values make up the analog group, and none of them is also in the MS
                // group.
                case IDAFunctionTypes.AnalogChromatogram:
                case IDAFunctionTypes.AnalogMassSpec:
                case IDAFunctionTypes.AnalogSpectrum:
                case IDAFunctionTypes.AnalogTrace:
                case IDAFunctionTypes.LCChromatogram:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsTIC(this IDAChromatogramTypes chromType)
        {
            // This is a flag test, so a combined value such as TIC | XIC returns true here and
            // from IsXIC as well.
            return (chromType & IDAChromatogramTypes.TIC) == IDAChromatogramTypes.TIC;
        }

        public static bool IsBPC(this IDAChromatogramTypes chromType)
        {
            return (chromType & IDAChromatogramTypes.BPC) == IDAChromatogramTypes.BPC;
        }

        public static bool IsXIC(this IDAChromatogramTypes chromType)
        {
            return (chromType & IDAChromatogramTypes.XIC) == IDAChromatogramTypes.XIC;
        }

        public static IDAInstrumentMakers ToInstrumentMakerRegulated(this string instrumentMakerString)
        {
            if (!string.IsNullOrWhiteSpace(instrumentMakerString))
            {
                // Enum.GetValues lists values in order of their underlying numbers, and Skip(2)
                // drops the first two. The first remaining name found anywhere in the input,
                // ignoring case, wins. If none matches, FirstOrDefault returns the enum's zero
                // value.
                return Enum.GetValues(typeof(IDAInstrumentMakers)).Cast<IDAInstrumentMakers>().Skip(2).
                    FirstOrDefault<IDAInstrumentMakers>((e) => instrumentMakerString.IndexOf(e.ToString(), StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // Null, empty or whitespace-only input returns NA without searching the names.
            return IDAInstrumentMakers.NA;
        }
    }
}
