/*
 * Holds one key constant, prefixed Waters/, whose value ends in Error.
 */
namespace Telrarel.ALROLIA.Common {
    public class WatersConversionResultKeys {
        public const string AnalogAnalysis = "Waters/AnalogAnalysisError";
    }
}
