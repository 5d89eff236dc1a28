/*
 * Filters and smooths sequences of peak data. Each shaped overload casts its elements up to
 * IPeakData, runs the shared IPeakData version, and casts the results back to the caller's element
 * type. Both the filtering and the casts are deferred, so no element is read until the result is
 * enumerated. The smoothing step groups peaks through SlidingWindow and collapses each group into
 * one new peak by averaging its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    public static partial class ExtensionForPeakData
    {
        public static IEnumerable<IPeakData> SuppressZeroIntensity(this IEnumerable<IPeakData> peaksCollection)
        {
            // Deferred iterator: the source is read, and any exception from it is raised, only
            // when the result is enumerated.
            foreach (var peak in peaksCollection)
            {
                // Keeps only strictly positive intensities, so zero, negative and NaN intensities
                // are all dropped; the peaks that pass are returned unchanged, not copied.
                if (0.0f < peak.Intensity)
                {
                    yield return peak;
                }
            }
        }

        public static IEnumerable<ChromatogramPeakFromScan> SuppressZeroIntensity(this IEnumerable<ChromatogramPeakFromScan> peaksCollection)
        {
            // Elements stay the same objects through the filter, so casting them back to their
            // original type succeeds.
            return SuppressZeroIntensity(peaksCollection.Cast<IPeakData>()).Cast<ChromatogramPeakFromScan>();
        }

        public static IEnumerable<ChromatogramPeak> SuppressZeroIntensity(this IEnumerable<ChromatogramPeak> peaksCollection)
        {
            return SuppressZeroIntensity(peaksCollection.Cast<IPeakData>()).Cast<ChromatogramPeak>();
        }

        public static IEnumerable<SpectrumPeak> SuppressZeroIntensity(this IEnumerable<SpectrumPeak> peaksCollection)
        {
            return SuppressZeroIntensity(peaksCollection.Cast<IPeakData>()).Cast<SpectrumPeak>();
        }

        #region "Sliding window average"
        /// <summary>
        /// This function sums up specified component of each datum of peaksCollection along a
        /// sliding window with the ratio of the number of the value to the width of the
        /// window. The result is accessed via the corresponding property of the returned datum in the corresponding order.
        /// This function implicitly adds blank values to the beginning and the end of the collection.
        /// </summary>
        public static IEnumerable<IPeakData> SlidingWindowAverage(this IEnumerable<IPeakData> peaksCollection, int windowWidth, SlidingWindowAverageOptions option = SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            // The window-centre flag is tested on its own and passed as a bool to SlidingWindow.
            // The position bits picked out by PeakPositionMask then choose which kind of averaged
            // peak each window yields.
            return peaksCollection.SlidingWindow(windowWidth, ((option & SlidingWindowAverageOptions.PeakPositionAtWindowCenter) == SlidingWindowAverageOptions.PeakPositionAtWindowCenter)).Select<IList<IPeakData>, IPeakData>(winColl =>
            {
                switch (option & SlidingWindowAverageOptions.PeakPositionMask)
                {
                    // Each averaged field is the plain mean over the window. Example: RealTime
                    // values 1.0, 2.0 and 3.0 give 2.0. RealTime must be set on every item in the
                    // window, or .Value throws, and an empty window makes Average throw.
                    case SlidingWindowAverageOptions.PeakPositionAtWindowCenter: //PeakPositionAtWindowCenter is same to (PeakPositionAtWindowCenter | PeakPositionAtWindowCenterWithMissingSegmentsFilled)
                        return new RealtimeChromatogramPeakByTimeIntervalAvg(
                            winColl.Average(item => item.RealTime.Value),
                            winColl.Average(item => item.OriginalCenter),
                            winColl.Average(item => item.OriginalWidth),
                            winColl.Average(item => item.OriginalMaxHeight));
                    // Produces the same averaged chromatogram peak as the centre case; only the
                    // flag passed to SlidingWindow can differ.
                    case SlidingWindowAverageOptions.PeakPositionAtWindowMinRealTime:
                        return new RealtimeChromatogramPeakByTimeIntervalAvg(
                            winColl.Average(item => item.RealTime.Value),
                            winColl.Average(item => item.OriginalCenter),
                            winColl.Average(item => item.OriginalWidth),
                            winColl.Average(item => item.OriginalMaxHeight));
                    case SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges:
                        return new RealtimeChromatogramPeakByTimeIntervalAvg(
                            winColl.Average(item => item.RealTime.Value),
                            winColl.Average(item => item.OriginalCenter),
                            winColl.Average(item => item.OriginalWidth),
                            winColl.Average(item => item.OriginalMaxHeight));
                    // Only m/z and intensity are averaged here, and the result is a SpectrumPeak.
                    // MZ must be set on every item in the window.
                    case SlidingWindowAverageOptions.PeakPositionAtWindowMinMZ:
                        return new SpectrumPeak(
                            winColl.Average(item => item.MZ.Value),
                            winColl.Average(item => item.Intensity));
                    // Any other position bits under the mask throw when that window is reached
                    // during enumeration, not when this method is called.
                    default:
                        throw new NotSupportedException();
                }
            });
        }

        /// <summary>
        /// Overload for specific types in ABF bassed on IPeakData type.
        /// </summary>
        public static IEnumerable<ChromatogramPeakFromScan> SlidingWindowAverage(this IEnumerable<ChromatogramPeakFromScan> peaksCollection, int windowWidth, SlidingWindowAverageOptions option = SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            // Each averaged peak is cast to ChromatogramPeakFromScan as it is enumerated, so the
            // cast only succeeds when the selected option builds that type.
            return SlidingWindowAverage(peaksCollection.Cast<IPeakData>(), windowWidth, option).Cast<ChromatogramPeakFromScan>();
        }

        /// <summary>
        /// Overload for specific types in ABF bassed on IPeakData type.
        /// </summary>
        public static IEnumerable<ChromatogramPeak> SlidingWindowAverage(this IEnumerable<ChromatogramPeak> peaksCollection, int windowWidth, SlidingWindowAverageOptions option = SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            return SlidingWindowAverage(peaksCollection.Cast<IPeakData>(), windowWidth, option).Cast<ChromatogramPeak>();
        }

        /// <summary>
        /// Overload for specific types in ABF bassed on IPeakData type.
        /// </summary>
        public static IEnumerable<SpectrumPeak> SlidingWindowAverage(this IEnumerable<SpectrumPeak> peaksCollection, int windowWidth, SlidingWindowAverageOptions option = SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            return SlidingWindowAverage(peaksCollection.Cast<IPeakData>(), windowWidth, option).Cast<SpectrumPeak>();
        }
        #endregion
    }
}
