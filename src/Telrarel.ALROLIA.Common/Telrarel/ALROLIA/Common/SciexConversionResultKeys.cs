/*
 * Holds two key constants prefixed SCIEX/ in capitals; the AnalogAnalysis value adds an Error
 * suffix.
 */
namespace Telrarel.ALROLIA.Common {
    public class SciexConversionResultKeys {
        public const string SampleError = "SCIEX/SampleError";

        public const string AnalogAnalysis = "SCIEX/AnalogAnalysisError";
    }
}
