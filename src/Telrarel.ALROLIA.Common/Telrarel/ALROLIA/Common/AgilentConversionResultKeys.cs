/*
 * Groups string key constants whose values all begin with Agilent/, which keeps them apart from
 * the same key names used for other vendors.
 */
namespace Telrarel.ALROLIA.Common {
    public class AgilentConversionResultKeys {
        public const string RetrieveDiaInfo = "Agilent/RetrieveDIAInfo";

        public const string MultiplePrecursors = "Agilent/MultiplePrecursors";

        public const string PrecursorNotFound = "Agilent/PrecursorNotFound";

        public const string MrmMissMatch = "Agilent/MrmMissMatch";

        /// <summary>
        /// The field name drops it, but the value ends in Error, just as the AnalogAnalysis value
        /// below does.
        /// </summary>
        public const string AnalogAnalysisList = "Agilent/AnalogAnalysisListError";

        public const string AnalogAnalysis = "Agilent/AnalogAnalysisError";
    }
}
