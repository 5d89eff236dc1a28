/*
 * Fits a polynomial to points through CurveFitter.FitPolynomial and measures how far the points
 * lie from it. The main FitCurve samples large inputs, refuses small ones when sliceIndex is set,
 * and reports the largest absolute residual against m[0]x²+m[1]x+m[2], stopping once a residual
 * exceeds 1.0. The other overloads only build WeightedPoint sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CurveFitter2
{
    public static void FitCurve(double[] m2, out double maxAbs, out double[] m)
    {
        // Uses each element's index as x and its value as y, always with sliceIndex set.
        FitCurve(m2.Select<double, WeightedPoint>((x, i) => new WeightedPoint(i, x)), out maxAbs, out m, true);
    }

    public static void FitCurve(double[] srcList, double[] m2, out double maxAbs, out double[] m, bool sliceIndex)
    {
        // Zip pairs elements by position and stops at the shorter array.
        FitCurve(srcList.Zip(m2, (xx, yy) => new WeightedPoint(xx, yy)), out maxAbs, out m, sliceIndex);
    }

    public static void FitCurve(IEnumerable<WeightedPoint> points, out double maxAbs, out double[] m, bool sliceIndex)
    {
        maxAbs = double.MinValue;
        m = null;

        int cnt = points.Count();
        // Above 1000 points, only every (cnt/100)-th point is used for the fit. Example: 2500
        // points use indices 0, 25, …, 2475, 100 points in all; residuals are still checked
        // against every point.
        if (1000 < cnt)
        {
            int SLICE_NUM = cnt / 100;
            m = CurveFitter.FitPolynomial(points.Where((p, i) => i % SLICE_NUM == 0));
        }
        else if (sliceIndex && cnt < 100)
        {
            // With sliceIndex set and fewer than 100 points, no fit is done: m stays null and
            // maxAbs is double.MaxValue.
            maxAbs = double.MaxValue;
            return;
        }
        else
        {
            m = CurveFitter.FitPolynomial(points);
        }

        if (m == null) { maxAbs = double.MaxValue; return; }

        double temp;
        foreach (WeightedPoint p in points)
        {
            temp = Math.Abs(m[0] * p.GetX() * p.GetX() + m[1] * p.GetX() + m[2] - p.GetY());

            if (maxAbs < temp)
            {
                maxAbs = temp;
            }

            // Once a residual exceeds 1.0 the loop stops, so maxAbs is then that first large
            // residual, not the overall maximum.
            if (maxAbs > 1.0) { return; }
        }
    }

    public static double[] FitCurve(float[] srcList, float[] m2)
    {
        return CurveFitter.FitPolynomial(srcList.Zip(m2, (x, y) => new WeightedPoint(x, y)));
    }
}
