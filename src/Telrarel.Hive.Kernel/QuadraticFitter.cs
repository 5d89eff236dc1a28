/*
 * Fits y = a·x² + b·x + c to weighted points by least squares: it sums weighted powers of x and
 * their products with y into the 3×3 normal equations and lets LinearSystemSolver solve them.
 */
using System.Collections.Generic;

internal sealed class QuadraticFitter
{
	public QuadraticFitter()
	{
	}

	public static double[] SolveQuadraticFit(IEnumerable<WeightedPoint> points)
	{
		// A null sequence yields null rather than an exception.
		if (points == null) return null;

		LinearSystemSolver solver = null;

		double sumWX2, sumWX3, sumWXY, weightedX2;
		double sumWX4 = 0;
		double sumW = 0;
		double sumWX2Y = 0;
		double sumWX = 0;
		double sumWY = 0;

		sumWX3 = 0; sumWX2 = 0; sumWXY = 0;

		foreach (WeightedPoint point in points)
		{
			double weightedX = point.GetWeight() * point.GetX();
			weightedX2 = weightedX * point.GetX();
			sumW += point.GetWeight();
			sumWX += weightedX;
			sumWX2 += weightedX2;
			sumWX3 += weightedX2 * point.GetX();
			sumWX4 += weightedX2 * point.GetX() * point.GetX();
			sumWX2Y += weightedX2 * point.GetY();
			sumWXY += weightedX * point.GetY();
			sumWY += point.GetWeight() * point.GetY();
		}

		solver = new LinearSystemSolver(3);
		// Columns follow x², x, 1, so the solution is {a, b, c}; for (0,1), (1,2), (2,5) with
		// weight 1 it is {1, 0, 1}.
		solver.SetMatrix(new double[][]
		{
			new double[] { sumWX4, sumWX3, sumWX2 },
			new double[] { sumWX3, sumWX2, sumWX },
			new double[] { sumWX2, sumWX, sumW },
		});

		solver.SetConstants(new double[] { sumWX2Y, sumWXY, sumWY });

		if (solver == null) return null;
		solver.Solve();
		return solver.GetSolution();
	}
}
