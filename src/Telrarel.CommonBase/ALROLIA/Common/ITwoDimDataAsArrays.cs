/*
 * X/Y data as two read-only lists of doubles.
 */
using System.Collections.Generic;

namespace Telrarel.ALROLIA.Common
{
    public interface ITwoDimDataAsArrays
    {
        IReadOnlyList<double> XArray { get; }
        IReadOnlyList<double> YArray { get; }
    }
}
