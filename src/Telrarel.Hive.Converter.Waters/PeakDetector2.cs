/*
 * Picks local maxima from an x/y series for the IResultAnalyzer contract. The short Analyze
 * overload passes a null info list to the full one. The full overload checks the inputs, pads peak
 * edges with zero points through PeakBoundaryHelper, and keeps each positive point that no
 * neighbour within half the pick width exceeds. It can also record each kept point as a Peak.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class PeakDetector2 : IResultAnalyzer
{
    int _pickWidth;

    internal PeakDetector2(int pickWidth)
    {
        _pickWidth = pickWidth;
    }

    public void Analyze(IList<double> inX, IList<double> inY, out IList<double> outX, out IList<double> outY)
    {
        IList<Peak> outInfo = null;
        Analyze(inX, inY, out outX, out outY, ref outInfo);
    }

    /// <summary>
    /// Returns every positive point that is no lower than each neighbour within picks points on both
    /// sides.
    /// Empty or null input gives empty lists, and lists of unequal length throw.
    /// </summary>
    public void Analyze(IList<double> inX, IList<double> inY, out IList<double> outX, out IList<double> outY, ref IList<Peak> outInfo)
    {
        //ピーク検出
        outX = new List<double>();
        outY = new List<double>();

        // These checks come first, so a null or empty list returns empty results even when the
        // other list is non-empty.
        if (inX == null || inX.Count == 0) { return; }
        if (inY == null || inY.Count == 0) { return; }

        if (inX.Count != inY.Count)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA501013, null, null, new ArgumentException(ResourceLoader.GetString(1856650777)), ResourceLoader.GetString(1856651101), ResourceLoader.GetString(1856651048), 605);
        }

        int ii, ij;
        int center_point;
        int end;

        //ピーク頂点数
        int picks = (_pickWidth - 1) / 2;

        IList<double> expandedX;
        IList<double> expandedY;
        // Padding by picks + 1 means a positive point at either end of the series still has picks
        // neighbours on each side and so falls inside the scanned range.
        PeakBoundaryHelper.ExpandPeakBoundaries(inX, inY, out expandedX, out expandedY, picks + 1);

        for (center_point = picks, end = expandedY.Count - picks; center_point < end; center_point++)
        {
            bool ok = true;
            for (ij = 1; ij <= picks; ij++)
            {
                // Only a strictly higher neighbour rejects a point, so each point of a flat top
                // with equal values is reported.
                if ((expandedY[center_point] < expandedY[center_point - ij]) ||
                    (expandedY[center_point] < expandedY[center_point + ij]))
                {
                    ok = false;
                    break;
                }
            }

            //上記操作で正常データばクリアしていたら、それを採用。
            if (ok && expandedY[center_point] > 0)
            {
                outX.Add(expandedX[center_point]);
                outY.Add(expandedY[center_point]);
            }
        }

        // The list is filled only when the caller passes one; left base, right base and prominence
        // are left at zero.
        if (outInfo != null)
        {
            outInfo.Clear();
            for (ii = 0; ii < outX.Count; ii++)
            {
                Peak pinfo = new Peak();
                pinfo.SetPosition(outX[ii]);
                pinfo.SetHeight(outY[ii]);
                pinfo.SetLeftBase(0);
                pinfo.SetRightBase(0);
                pinfo.SetProminence(0);
                outInfo.Add(pinfo);
            }
        }
    }
}
