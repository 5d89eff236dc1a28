/*
 * Holds key constants prefixed ThermoFisher/; the value of SrmTableInfo reads MrmTableInfo, so
 * search for it by value.
 */
namespace Telrarel.ALROLIA.Common {
    public class ThermoConversionResultKey {
        public const string SrmTableInfo = "ThermoFisher/MrmTableInfo";

        public const string AnalogAnalysis = "ThermoFisher/AnalogAnalysisError";
    }
}
