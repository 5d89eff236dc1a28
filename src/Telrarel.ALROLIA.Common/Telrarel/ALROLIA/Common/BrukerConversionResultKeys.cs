/*
 * Holds a single key constant whose value starts with the Bruker/ prefix.
 */
namespace Telrarel.ALROLIA.Common {
    public class BrukerConversionResultKeys {
        public const string PrecursorNotFound = "Bruker/PrecursorNotFound";
    }
}
