/*
 * Measures how far a set of points strays from a quadratic fitted by QuadraticFitter. The
 * overloads wrap their inputs into WeightedPoint values. The first two use the index as x, and the
 * first takes each point's X as y. The core overload fits on at most about 100 points for large
 * inputs. It then scans the points for the largest absolute residual of c[0]·x² + c[1]·x + c[2]
 * and stops once that exceeds 1.0. double.MaxValue signals that no fit was made.
 */
using System.Collections.Generic;
using System.Linq;
using Qual = Telrarel.Hive.DataAccess.Qual;

internal static class PolynomialFitter
{
    #region Methods

    public static void GetMaxOffsetPoint(IList<Qual.SpectrumPoint> points, out double maxOffsetPoint, out double[] coefficients)
    {
        GetMaxOffsetPoint(points.Select((Qual.SpectrumPoint pnt, int idx) => { return new WeightedPoint(idx, pnt.X); }), out maxOffsetPoint, out coefficients, true);
    }

    public static void GetMaxOffsetPoint(double[] point, out double maxOffsetPoint, out double[] coefficients)
    {
        GetMaxOffsetPoint(point.Select((double pnt, int idx) => { return new WeightedPoint(idx, pnt); }), out maxOffsetPoint, out coefficients, true);
    }

    public static void GetMaxOffsetPoint(double[] Xx, double[] Yy, out double o_maxOffset, out double[] o_spline3KO, bool ovalid_flagEnabled)
    {
        GetMaxOffsetPoint(Xx.Zip(Yy, (x, y) => { return new WeightedPoint(x, y); } ), out o_maxOffset, out o_spline3KO, ovalid_flagEnabled);
    }

    public static void GetMaxOffsetPoint(IEnumerable<WeightedPoint> points, out double o_maxOffset, out double[] o_spline3KO, bool ovalid_flagEnabled)
    {
        o_spline3KO = null;
        // Starting at MinValue makes the first residual always replace it.
        o_maxOffset = double.MinValue;

        // points is enumerated up to three times: here, for the fit and in the scan. A lazy Select
        // or Zip from the overloads is re-run each time.
        int count = points.Count();
        if (count > 1000)
        {
            // For 2500 points the factor is 25, so indices 0, 25, …, 2475 give 100 points. Exactly
            // 1000 points takes the else branch and fits on all of them.
            int skipFactor = count / 100;
            o_spline3KO = QuadraticFitter.SolveQuadraticFit(points.Where((WeightedPoint pnt, int idx) => { return idx % skipFactor == 0; }));
        }
        else
        {
            // The first two overloads pass true, so inputs with fewer than 100 points return
            // MaxValue and null coefficients without a fit.
            if (ovalid_flagEnabled && count < 100)
            {
                o_maxOffset = double.MaxValue;
                return;
            }
            o_spline3KO = QuadraticFitter.SolveQuadraticFit(points);
        }

        if (o_spline3KO == null)
        {
            o_maxOffset = double.MaxValue;
            return;
        }

        double offset;
        foreach (WeightedPoint point in points)
        {
            offset = System.Math.Abs(o_spline3KO[0] * point.GetX() * point.GetX() + o_spline3KO[1] * point.GetX() + o_spline3KO[2] - point.GetY());
            if (offset > o_maxOffset)
            {
                o_maxOffset = offset;
            }

            // Stop as soon as the offset exceeds the limit
            if (o_maxOffset > 1.0)
            {
                // After an early return the value is only the largest residual seen so far, and
                // points after it are not examined.
                return;
            }
        }
    }

    /// <summary>
    /// Fits a quadratic curve to the given points and returns its coefficients.
    /// </summary>
    /// <param name="Xx">x values</param>
    /// <param name="Yy">y values</param>
    public static double[] GetCoefficients(float[] Xx, float[] Yy)
    {
        // The float inputs are widened to double. Unlike GetMaxOffsetPoint, no minimum point count
        // is checked, and Zip stops at the shorter array.
        return QuadraticFitter.SolveQuadraticFit(Xx.Zip(Yy, (x, y) => { return new WeightedPoint(x, y); }));
    }

    #endregion
}
