/*
 * Holds key constants prefixed Shimadzu/; as const strings, their values are copied into every
 * assembly that uses them, so changing one means rebuilding those users.
 */
namespace Telrarel.ALROLIA.Common {
    public class ShimadzuConversionResultKeys {
        public const string CompoundToEvent = "Shimadzu/CompoundToEvent";

        public const string EventToCompound = "Shimadzu/EventToCompound";

        public const string CompoundComment1RtRange = "Shimadzu/CompoundComment1RtRange";
        
        public const string UnusedRefIon = "Shimadzu/UnusedRefIon";

        public const string AnalogAnalysis = "Shimadzu/AnalogAnalysisError";
    }
}
