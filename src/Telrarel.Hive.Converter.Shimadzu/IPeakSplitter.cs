/*
 * Splits paired x and y lists into two output lists; one overload also passes processing notes in
 * and out by reference.
 */
using System.Collections.Generic;

internal interface IPeakSplitter
{
    void SplitPeaks(IList<double> xValues, IList<double> yValues, out IList<double> firstValues, out IList<double> secondValues, ref IList<IProcessingNote> notes);
    void SplitPeaks(IList<double> xValues, IList<double> yValues, out IList<double> firstValues, out IList<double> secondValues);
}
