/*
 * Fits a quadratic y = a·x² + b·x + c to points by least squares and reports how far the points
 * stray from it. Two overloads turn arrays into DataPoint sequences, using either the array index
 * as x or paired m/z and intensity values. They feed the main Fit, which thins large sets, rejects
 * small ones, solves, and then scans the absolute residuals. The float overload returns the
 * coefficients alone, with no error check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 二次式によるフィッティング
/// </summary>
internal static class CurveFitting
{
    /// <summary>
    /// 最小二乗法（二次式）
    /// </summary>
    public static void Fit(double[] values, out double maxError, out double[] coefficients)
    {
        // Each value's array index becomes x, so a 3-element array yields (0,v0), (1,v1), (2,v2);
        // small sets are skipped on this path.
        Fit(values.Select((x, i) => new DataPoint((double)i, x)), out maxError, out coefficients, true);
    }

    /// <summary>
    /// 最小二乗法（二次式）
    /// </summary>
    public static void Fit(double[] mzValues, double[] intensities, out double maxError, out double[] coefficients, bool skipSmallSets)
    {
        // Zip stops at the shorter array, so extra trailing values in either array are dropped.
        Fit(mzValues.Zip(intensities, (mz, I) => new DataPoint(mz, I)), out maxError, out coefficients, skipSmallSets);
    }

    /// <summary>
    /// 最小二乗法（二次式）
    /// </summary>
    public static void Fit(IEnumerable<DataPoint> points, out double maxError, out double[] coefficients, bool skipSmallSets)
    {
        coefficients = null;
        maxError = double.MinValue;

        // points is enumerated again for solving and for the residual loop, so it must produce the
        // same items on every pass.
        var count = points.Count();

        if (count > 1000)
        {
            // count exceeds 1000 here, so step is at least 10; for example 1500 points give step
            // 15 and keep indices 0, 15, …, 1485, which is 100 points.
            var step = count / 100;

            // 散布図全体の点が多い場合、約100点にまびいてからフィッティング
            coefficients = LeastSquaresSolver.Solve(points.Where((point, index) => index % step == 0));
        }
        else
        {
            // 散布図全体が 100 点未満のときはフィッティングしない
            if (skipSmallSets && count < 100)
            {
                // MaxValue with null coefficients tells the caller the fit was not attempted.
                maxError = double.MaxValue;
                return;
            }

            coefficients = LeastSquaresSolver.Solve(points);
        }

        if (coefficients == null)
        {
            // fitting集合が作れなかった場合、最大誤差は、最大値
            maxError = double.MaxValue;
            return;
        }

        // If no point is visited, maxError keeps its starting value of double.MinValue.
        foreach (var point in points)
        {
            // 最小二乗法による y = ax^2 + bx + c をもとめ、現在のレコードとの誤差（絶対値）を算出します。
            var error = Math.Abs(coefficients[0] * point.GetMz() * point.GetMz() + coefficients[1] * point.GetMz() + coefficients[2] - point.GetIntensity());

            // 今の最大誤差より大きいか？
            if (error > maxError)
            {
                maxError = error;
            }

            // 閾値の1を超えた場合は打ち切る
            if (maxError > 1.0)
            {
                // The loop stops as soon as the largest residual passes 1.0, so maxError is then
                // the first residual above 1.0, not necessarily the largest one.
                return;
            }
        }
    }

    public static double[] Fit(float[] mzValues, float[] intensities)
    {
        return LeastSquaresSolver.Solve(mzValues.Zip(intensities, (mz, I) => new DataPoint(mz, I)));
    }
}
