/*
 * Finds local maxima in a spectrum after smoothing it. A point counts as a peak when no neighbour
 * within half a window on either side is higher. The short overload passes a null peak list, so
 * only the X and Y output lists are filled. The ref overload also rebuilds a caller-supplied
 * PeakSample list from the same peaks.
 */
using System.Collections.Generic;

sealed class PeakFinder : ISpectrumConverter
{
    /// <summary>
    /// Only the derived half width is used: (windowSize - 1) / 2, so 5 gives 2, 4 gives 1, and 1 or
    /// 2 give 0.
    /// </summary>
    private int windowSize;

    internal PeakFinder(int size)
    {
        windowSize = size;
    }

    public void ConvertSpectrum(IList<double> xValues, IList<double> yValues, out IList<double> peakXs, out IList<double> peakYs)
    {
        // A null list makes the ref overload skip building PeakSample objects.
        IList<PeakSample> peaks = null;
        ConvertSpectrum(xValues, yValues, out peakXs, out peakYs, ref peaks);
    }

    public void ConvertSpectrum(IList<double> xValues, IList<double> yValues, out IList<double> peakXs, out IList<double> peakYs, ref IList<PeakSample> peaks)
    {
        IList<double> smoothedX;
        IList<double> smoothedY;
        int index;
        int end;
        int offset;
        int halfWindow = (windowSize - 1) / 2;
        bool isPeak;
        int peakIndex;
        PeakSample peak;

        // The outputs are created before the input checks, so null or empty input returns empty
        // lists rather than null.
        peakXs = new List<double>();
        peakYs = new List<double>();

        if (xValues == null || xValues.Count == 0)
        {
            return;
        }
        if (yValues == null || yValues.Count == 0)
        {
            return;
        }
        if (xValues.Count != yValues.Count)
        {
            throw new global::Telrarel.ALROLIA.Common.RawDataAccessException(global::Telrarel.ALROLIA.Common.MessageStore.ALROLIA501013, null, null, new global::System.ArgumentException(StringLookup.Get(-1660153048)), StringLookup.Get(-1660152716), StringLookup.Get(-1660152709), 605);
        }

        SignalMath.Smooth(xValues, yValues, out smoothedX, out smoothedY, halfWindow + 1);

        // Edge samples without a full half window on both sides are skipped; for 10 smoothed
        // points and halfWindow 2, indices 2 to 7 are tested.
        for (index = halfWindow, end = smoothedY.Count - halfWindow; index < end; index++)
        {
            isPeak = true;
            for (offset = 1; offset <= halfWindow; offset++)
            {
                // Only a strictly higher neighbour rules a point out, so every sample on a flat
                // top is reported; with halfWindow 0 every point is a peak.
                if (smoothedY[index] < smoothedY[index - offset] || smoothedY[index] < smoothedY[index + offset])
                {
                    isPeak = false;
                    break;
                }
            }
            if (isPeak == true)
            {
                peakXs.Add(smoothedX[index]);
                peakYs.Add(smoothedY[index]);
            }
        }
        // The caller's list is cleared first, so its old contents are replaced rather than
        // extended.
        if (peaks != null)
        {
            peaks.Clear();

            for (peakIndex = 0; peakIndex < peakXs.Count; peakIndex++)
            {
                peak = new PeakSample();
                peak.SetPosition(peakXs[peakIndex]);
                peak.SetIntensity(peakYs[peakIndex]);
                // Width, area and baseline are not computed by this finder and are set to zero.
                peak.SetWidth(0.0d);
                peak.SetArea(0.0d);
                peak.SetBaseline(0.0d);
                peaks.Add(peak);
            }
        }
    }

}
