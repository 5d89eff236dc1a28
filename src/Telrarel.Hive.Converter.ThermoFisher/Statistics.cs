using System;
using System.Collections.Generic;

/// <summary>
/// Helpers that expect lists already sorted ascending, where that matters.
/// </summary>
internal static class Statistics
{
    /// <summary>
    /// Perform the discrete Gauss convolution of an array at point pos.
    /// </summary>
    /// <param name="oldy">source</param>
    /// <param name="pos">position in the source</param>
    /// <param name="num_left">number of points to use before pos</param>
    /// <param name="num_right">number of points to use after pos</param>
    /// <param name="area">area to normalize to</param>
    /// <param name="sd">standard deviation</param>
    /// <param name="center">offset from the specified pos</param>
    /// <param name="gaussData"></param>
    internal static void ComputeKernelWeights(IList<double> oldy, int pos, int num_left, int num_right, double area, double sd, double center, out IList<double> gaussData)
    {
        // first calculate the function values for each desired y value
        gaussData = new double[num_right + num_left + 1];

        // The window runs from pos - num_left to pos + num_right inclusive, and every index must
        // lie inside oldy.
        int i = pos - num_left;
        int end = pos + num_right;
        int k = 0;

        while (i <= end)
        {
            double x = oldy[i] - center;
            double xsq = x * x;
            // sd is used as a variance here. The weight is area·(1 - x²/sd)·exp(-x²/(2·sd)). For
            // example, x=0 gives area, and x²=sd gives 0.
            double a = 1.0d - xsq / sd;
            double expon = Math.Exp(-1.0d * xsq / (2.0d * sd));
            gaussData[k] = area * a * expon;

            i++;
            k++;
        }
    }

    /// <summary>
    /// Ascending order
    /// </summary>
    /// <param name="list"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    internal static int CeilingIndex(List<double> list, double value)
    {
        var idx = list.BinarySearch(value);
        // A missing value gives the index of the first larger element, which is list.Count when
        // all are smaller.
        return idx < 0 ? ~idx : idx;
    }


    /// <summary>
    /// Ascending order
    /// </summary>
    /// <param name="list"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    internal static int FloorIndex(List<double> list, double value)
    {
        var idx = list.BinarySearch(value);
        // A missing value gives the last smaller element, or -1. An exact match also gives idx -
        // 1, the element before the match.
        return idx < 0 ? ~idx - 1 : idx - 1;
    }

    internal static double Percentile(double percent, IList<double> list, int count)
    {
        // Linear interpolation between ranks. For example, count=5 and percent=30 gives index 1.2,
        // so the result is list[1] + 0.2·(list[2] - list[1]).
        var index = (count - 1) * percent / 100.0;

        if (Math.Ceiling(index) == index)
        {
            return list[(int)index];
        }

        var min = Math.Floor(index);
        double minValue;
        var max = Math.Ceiling(index);
        double maxValue;
        var d = index - min;

        minValue = list[(int)min];
        maxValue = list[(int)max];
        return minValue + (maxValue - minValue) * d;
    }

    internal static double Median(IList<double> list, int count)
    {
        var index = count / 2;

        if (count % 2 == 1)
        {
            return list[index];
        }
        else
        {
            // Even counts average the two middle values. Math.Max keeps count=0 reading list[0]
            // instead of list[-1].
            return (list[Math.Max(index - 1, 0)] + list[index]) / 2;
        }
    }
}
