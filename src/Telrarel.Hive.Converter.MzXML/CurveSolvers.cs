using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Turns a profile spectrum into peaks; PeakFinder and FilterSettings are the two solvers.
/// </summary>
internal interface ICurveSolver
{
    void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs);

    void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs, ref IList<PeakRecord> peaks);
}

/// <summary>One peak found by a solver.</summary>
internal struct PeakRecord
{
    private double position;
    private double intensity;
    private double width;
    private double area;
    private double noise;

    public double GetPosition() => position;
    public void SetPosition(double value) => position = value;
    public double GetIntensity() => intensity;
    public void SetIntensity(double value) => intensity = value;
    public double GetWidth() => width;
    public void SetWidth(double value) => width = value;
    public double GetArea() => area;
    public void SetArea(double value) => area = value;
    public double GetNoise() => noise;
    public void SetNoise(double value) => noise = value;
}

internal static class SeriesOps
{
    /// <summary>
    /// Orders the points by x and smooths y with a centred moving average over width points on
    /// each side of a point (width 1 leaves y unchanged).
    /// </summary>
    internal static void AlignPeaks(IList<double> xs, IList<double> ys, out IList<double> alignedXs, out IList<double> alignedYs, int width)
    {
        int[] order = Enumerable.Range(0, xs.Count).OrderBy(i => xs[i]).ToArray();
        alignedXs = order.Select(i => xs[i]).ToList();
        double[] sorted = order.Select(i => ys[i]).ToArray();
        int reach = Math.Max(0, width - 1);
        alignedYs = Enumerable.Range(0, sorted.Length).Select(i =>
        {
            int from = Math.Max(0, i - reach), to = Math.Min(sorted.Length - 1, i + reach);
            double sum = 0;
            for (int j = from; j <= to; j++)
                sum += sorted[j];
            return sum / (to - from + 1);
        }).ToList();
    }
}

/// <summary>
/// Centroiding of a profile spectrum. Points above the intensity threshold that lie within the
/// point gap of each other form one region; each local maximum of a region gives one peak, from
/// valley to valley, at the intensity-weighted mean m/z. Peaks closer than the merge distance are
/// joined. The intensity is the peak's height, or its summed intensity (area) when useArea is set.
/// </summary>
internal sealed class FilterSettings : ICurveSolver
{
    private readonly double pointGap;
    private readonly double threshold;
    private readonly double mergeDistance;
    private readonly bool useArea;

    internal FilterSettings(double pointGap, double threshold, double mergeDistance, bool useArea)
    {
        this.pointGap = pointGap;
        this.threshold = threshold;
        this.mergeDistance = mergeDistance;
        this.useArea = useArea;
    }

    public void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs)
    {
        IList<PeakRecord> peaks = null;
        SolveCurve(xs, ys, out peakXs, out peakYs, ref peaks);
    }

    public void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs, ref IList<PeakRecord> peaks)
    {
        var found = new List<PeakRecord>();
        int n = Math.Min(xs?.Count ?? 0, ys?.Count ?? 0);
        int start = 0;
        while (start < n)
        {
            if (ys[start] <= threshold) { start++; continue; }
            int end = start;
            while (end + 1 < n && ys[end + 1] > threshold && xs[end + 1] - xs[end] <= pointGap)
                end++;
            AddRegion(xs, ys, start, end, found);
            start = end + 1;
        }
        var merged = new List<PeakRecord>();
        foreach (var peak in found)
        {
            if (merged.Count > 0 && peak.GetPosition() - merged[merged.Count - 1].GetPosition() < mergeDistance)
            {
                PeakRecord last = merged[merged.Count - 1];
                double sum = last.GetArea() + peak.GetArea();
                last.SetPosition(sum > 0 ? (last.GetPosition() * last.GetArea() + peak.GetPosition() * peak.GetArea()) / sum : last.GetPosition());
                last.SetIntensity(useArea ? last.GetIntensity() + peak.GetIntensity() : Math.Max(last.GetIntensity(), peak.GetIntensity()));
                last.SetArea(sum);
                last.SetWidth(last.GetWidth() + peak.GetWidth());
                merged[merged.Count - 1] = last;
            }
            else
            {
                merged.Add(peak);
            }
        }
        peakXs = merged.Select(p => p.GetPosition()).ToList();
        peakYs = merged.Select(p => p.GetIntensity()).ToList();
        if (peaks != null)
        {
            peaks.Clear();
            merged.ForEach(peaks.Add);
        }
    }

    /// <summary>Splits one region at its valleys and adds a peak for each local maximum.</summary>
    private void AddRegion(IList<double> xs, IList<double> ys, int start, int end, List<PeakRecord> found)
    {
        int left = start;
        for (int i = start; i <= end; i++)
        {
            bool valley = i > start && i < end && ys[i] < ys[i - 1] && ys[i] <= ys[i + 1];
            if (!valley && i != end)
                continue;
            double weight = 0, moment = 0, height = 0;
            for (int j = left; j <= i; j++)
            {
                weight += ys[j];
                moment += xs[j] * ys[j];
                height = Math.Max(height, ys[j]);
            }
            var peak = new PeakRecord();
            peak.SetPosition(moment / weight);
            peak.SetIntensity(useArea ? weight : height);
            peak.SetArea(weight);
            peak.SetWidth(xs[i] - xs[left]);
            found.Add(peak);
            left = i + 1;
        }
    }
}
