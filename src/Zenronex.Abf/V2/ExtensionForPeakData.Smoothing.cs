using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2 {
    /// <summary>
    /// Peak filters are lazy: each one reads the upstream sequence only as far as the consumer
    /// pulls.
    /// </summary>
    public static partial class ExtensionForPeakData {
        /// <summary>
        ///     This sliding window average filter is different from the real "sliding window average/mean" 
        /// </summary>
        /// <param name="numberOfSenseChannels"> the number of peaks to be analyzed. Insures equal sensitivities for every mass along a transition </param>
        public static IEnumerable<IPeakData> SmoothenBySlidingWindowAverager( this IEnumerable<IPeakData> peaks, int numberOfSenseChannels, SlidingWindowAverageOptions options)
        {
            if (numberOfSenseChannels < 0) 
                throw new ArgumentException(string.Format( $"{numberOfSenseChannels} must be positive number!" ));
            // A window of 0 or 1 would average a peak with itself only, so the input is passed
            // through unchanged.
            if (numberOfSenseChannels == 0 || numberOfSenseChannels == 1) {
                foreach (IPeakData peak in peaks) {
                    // just pass it through as no filtering
                    yield return peak;
                }
                // exit
                yield break;
            }

            Queue<IPeakData> peaksForAveraging = new Queue<IPeakData>();
            // The intensities as read: a yielded peak keeps its smoothed intensity, so the
            // windows after it average these instead.
            Queue<float> intensitiesForAveraging = new Queue<float>();
            // Integer division: a window of 5 gives 2, and a window of 4 also gives 2.
            int halfNumberOfSenseChannels = numberOfSenseChannels / 2;
            foreach (IPeakData peak in peaks) {
                // add to the queue
                peaksForAveraging.Enqueue( peak );
                intensitiesForAveraging.Enqueue( peak.Intensity );
                if (peaksForAveraging.Count < halfNumberOfSenseChannels)
                    continue;
                IPeakData peakToCalculate; // the selection of peak to smooth
                // Center mode waits for a full window. With a window of 5, the first peak yielded
                // is queue element 2, averaged over elements 0..4. The first and last two peaks of
                // the input are never yielded.
                if (options == SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges) {
                    // check if queue has enough size
                    if (peaksForAveraging.Count < numberOfSenseChannels)
                        continue;
                    // remove one and recalculate
                    peakToCalculate = peaksForAveraging.ElementAt( halfNumberOfSenseChannels );
                    // calculate
                    // The average covers every peak now queued, which here is always the full
                    // window.
                    peakToCalculate.Intensity = (float)( intensitiesForAveraging.Sum() / intensitiesForAveraging.Count );
                    // reset state
                    if (numberOfSenseChannels <= peaksForAveraging.Count) {
                        peaksForAveraging.Dequeue();
                        intensitiesForAveraging.Dequeue();
                    }
                    yield return peakToCalculate;
                }
                else {
                    // Leading mode smooths the oldest queued peak over whatever is queued. Early
                    // windows can be shorter than numberOfSenseChannels.
                    peakToCalculate = peaksForAveraging.First();
                    peakToCalculate.Intensity = (float)( intensitiesForAveraging.Sum() / intensitiesForAveraging.Count );
                    if (numberOfSenseChannels <= peaksForAveraging.Count) {
                        peaksForAveraging.Dequeue();
                        intensitiesForAveraging.Dequeue();
                    }
                    yield return peakToCalculate;

                }
            }
            // Center mode drops the trailing peaks left in the queue, so its output is shorter
            // than the input.
            if (options == SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges) {
                yield break;
            }
            // Drains the rest of the queue. Each peak is averaged with the peaks still behind it,
            // so the window shrinks to 1 at the end.
            while (0 < peaksForAveraging.Count) {
                double average = intensitiesForAveraging.Sum() / intensitiesForAveraging.Count;
                IPeakData peakToCalculate = peaksForAveraging.First();
                peakToCalculate.Intensity = (float)average;
                peaksForAveraging.Dequeue();
                intensitiesForAveraging.Dequeue();
                yield return peakToCalculate;
            }
        }



        /// <summary>
        /// Collapses each run of zero-intensity peaks to its first and last peak and passes every
        /// nonzero peak through. Intensities 5,0,0,0,7 give 5, first 0, last 0, 7. A single 0 is
        /// yielded once.
        /// </summary>
        public static IEnumerable<IPeakData> CarryForwardIntensityForMissingPeakData( this IEnumerable<IPeakData> peaks)
        {
            IPeakData firstMissingPeak = null;
            IPeakData prevPeak = null;
            IPeakData yieldedPeak = null;
            foreach (IPeakData peak in peaks) {
                // Exact zero marks a missing peak. VdpSpectrumReader.Peaks produces zero-intensity
                // peaks for points below minimumIntensity.
                if (peak.Intensity == 0f)
                {
                    if (firstMissingPeak == null) {
                        // first missing peak of this gap
                        yield return peak;
                        yieldedPeak = peak;
                        firstMissingPeak = peak;
                    }
                    prevPeak = peak;
                }
                else {
                    // found
                    if (prevPeak != null && prevPeak != yieldedPeak) {
                        // last missing peak of the gap not yielded yet
                        yield return prevPeak;
                        yieldedPeak = prevPeak;
                    }
                    yield return peak;
                    prevPeak = null;
                    firstMissingPeak = null;
                }
               
            }
            // The input ended inside a gap. Its first peak was yielded when the gap began, so this
            // condition holds only if that did not happen.
            if (firstMissingPeak != null && firstMissingPeak != yieldedPeak) {
                yieldedPeak = firstMissingPeak;
                yield return firstMissingPeak;
            }
            // Yields the closing peak of a trailing gap, unless it is the peak already yielded.
            if (prevPeak != null && prevPeak != yieldedPeak) {
                yield return prevPeak;
            }

            yield break;
        }
    }
}
