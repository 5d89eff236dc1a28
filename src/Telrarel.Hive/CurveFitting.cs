/*
 * Fits a quadratic y = a·x² + b·x + c to point sets and reports the largest absolute residual as
 * maxY. The public overloads turn spectrum points, plain values or paired arrays into Point2D
 * sequences and pass them to FitFromPoints. FitFromFloats returns only the coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telrarel.Hive.DataAccess.Qual;

internal static class CurveFitting
{
	public static void FitFromSpectrumPoints( IList<SpectrumPoint> points, out Double maxY, out Double[] coefficients )
	{
		// The x coordinate is each point's position in the list, and the y coordinate is its X
		// value.
		FitFromPoints( points.Select( ( pt, idx ) => new Point2D( ( Double )idx, pt.X ) ), out maxY, out coefficients, true );
	}
	public static void FitFromValues( Double[] points, out Double maxY, out Double[] coefficients )
	{
		FitFromPoints( points.Select( ( pt, idx ) => new Point2D( ( Double )idx, pt ) ), out maxY, out coefficients, true );
	}

	public static void FitFromXY( Double[] mzArray, Double[] intensityArray, out Double maxY, out Double[] coefficients, Boolean low )
	{
		FitFromPoints( mzArray.Zip( intensityArray, ( mz, i ) => new Point2D( mz, i ) ), out maxY, out coefficients, low );
	}

	public static void FitFromPoints( IEnumerable<Point2D> points, out Double maxY, out Double[] coefficients, Boolean low )
	{
		coefficients = null;
		maxY = Double.MinValue;
		Int32 pointsCount = points.Count();
		// Large sets are thinned before solving. With 2500 points the step is 25, so indices 0,
		// 25, …, 2475 (100 points) go to the solver, while the residual loop below still checks
		// every point.
		if ( pointsCount > 1000 )
		{
			var step = pointsCount / 100;
			coefficients = ArrayConverter.SolveQuadraticEquation( points.Where( ( c, i ) => i % step == 0 ) );
		}
		else
		{
			// When low is set, fewer than 100 points end early with maxY at Double.MaxValue and
			// null coefficients; a null result from the solver returns the same pair.
			if ( low && pointsCount < 100 )
			{
				maxY = Double.MaxValue;
				return;
			}
			coefficients = ArrayConverter.SolveQuadraticEquation( points );
		}
		if ( coefficients == null )
		{
			maxY = Double.MaxValue;
			return;
		}
		foreach ( Point2D c in points )
		{
			Double currentDiff = Math.Abs( coefficients[0] * c.GetMass() * c.GetMass() + coefficients[1] * c.GetMass() + coefficients[2] - c.GetIntensity() );
			if ( currentDiff > maxY )
			{
				maxY = currentDiff;
			}
			// The loop stops at the first residual above 1.0, so maxY is then only a lower bound
			// on the worst residual. If the loop sees no points, maxY stays at Double.MinValue.
			if ( maxY > 1.0 )
			{
				return;
			}
		}
	}
	public static Double[] FitFromFloats( Single[] ys, Single[] ms )
	{
		return ArrayConverter.SolveQuadraticEquation( ys.Zip( ms, ( y, m ) => new Point2D( y, m ) ) );
	}
}
