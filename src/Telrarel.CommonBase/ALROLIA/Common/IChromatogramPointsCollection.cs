/*
 * Declares a read-only, enumerable collection of chromatogram peak elements that also carries a
 * summary object describing those points as a whole.
 */
using System.Collections.Generic;

namespace Telrarel.ALROLIA.Common
{
    public interface IChromatogramPointsCollection : IDATerminalDataCollection<IChromatogramPeakElement>,
                                                     IReadOnlyCollection<IChromatogramPeakElement>,
                                                     IEnumerable<IChromatogramPeakElement>
    {
        IChromatogramPointsSummary Summary { get; }
    }
}
