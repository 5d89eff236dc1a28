/*
 * Fits a quadratic to points through RegressionSolver and reports the largest residual, with
 * double.MaxValue marking a rejected or failed fit; the array and pair overloads build Point
 * values and pass them to the enumerable FitPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CurveFit
{
  public static void FitPoints(double[] values, out double maxDeviation, out double[] coefficients)
  {
    FitPoints(values.Select((value, index) => new Point(index, value)), out maxDeviation, out coefficients, true);
  }

  public static void FitFromPairs(double[] xs, double[] ys, out double maxDeviation, out double[] coefficients, bool requireMinimum)
  {
    FitPoints(xs.Zip(ys, (x, y) => new Point(x, y)), out maxDeviation, out coefficients, requireMinimum);
  }

  public static void FitPoints(IEnumerable<Point> points, out double maxDeviation, out double[] coefficients, bool requireMinimum)
  {
    coefficients = null;
    maxDeviation = double.MinValue;
    var num = points.Count();
    // Over 1000 points, every (count/100)-th point is fitted: 2500 points gives step 25 and 100
    // fitted points, and requireMinimum is ignored here.
    if (num > 1000)
    {
      var num2 = num/100;
      coefficients = RegressionSolver.SolveWeightedRegression(points.Where((point, index) => index % num2 == 0));
    }
    else
    {
      if (requireMinimum && num < 100)
      {
        maxDeviation = double.MaxValue;
        return;
      }

      coefficients = RegressionSolver.SolveWeightedRegression(points);
    }

    if (coefficients == null)
    {
      maxDeviation = double.MaxValue;
      return;
    }

    double num3;
    // Residuals cover all points, but the loop stops once one exceeds 1.0, so such a value is the
    // first residual over 1.0, not the true maximum.
    foreach (var point in points)
    {
      num3 = Math.Abs(coefficients[0]*point.jw()*point.jw() + coefficients[1]*point.jw() + coefficients[2] - point.jy());
      if (num3 > maxDeviation)
      {
        maxDeviation = num3;
      }

      if (!(maxDeviation > 1.0))
      {
        continue;
      }

      break;
    }
  }

  public static double[] FitFloatPairs(float[] xs, float[] ys)
  {
    return RegressionSolver.SolveWeightedRegression(xs.Zip(ys, (x, y) => new Point(x, y)));
  }
}
