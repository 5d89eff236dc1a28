using System;
using System.Collections.Generic;

/// <summary>
/// Least-squares fits over point sets.
/// </summary>
internal static class ArrayConverter
{
    /// <summary>
    /// Fits y = a x^2 + b x + c to the weighted points and returns { a, b, c }, or null when
    /// there are fewer than three points or the normal equations have no finite solution.
    /// </summary>
    public static double[] SolveQuadraticEquation(IEnumerable<Point2D> points)
    {
        // Sums of w x^k for k = 0..4 and of w x^k y for k = 0..2.
        double[] powers = new double[5];
        double[] moments = new double[3];
        int count = 0;
        foreach (Point2D point in points)
        {
            double x = point.GetMass();
            double term = point.GetWeight();
            for (int k = 0; k < 5; k++)
            {
                powers[k] += term;
                if (k < 3)
                {
                    moments[k] += term * point.GetIntensity();
                }
                term *= x;
            }
            count++;
        }
        if (count < 3)
        {
            return null;
        }
        var solver = new LinearSystemSolver(3);
        solver.SetCoefficients(new[]
        {
            new[] { powers[4], powers[3], powers[2] },
            new[] { powers[3], powers[2], powers[1] },
            new[] { powers[2], powers[1], powers[0] },
        });
        solver.SetConstants(new[] { moments[2], moments[1], moments[0] });
        solver.Solve();
        double[] solution = solver.GetSolution();
        return Array.TrueForAll(solution, double.IsFinite) ? solution : null;
    }
}
