/*
 * Pair is an immutable two-value holder with value equality, and CurveFitter fits a weighted
 * quadratic. Fit sums weighted powers of each point's aai value and builds the least-squares
 * normal equations for y = a·x² + b·x + c. It hands them to an fr solver, and whatever bqq returns
 * after bqs is the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;
    [DebuggerHidden]
    public Pair(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 GetFirst()
    {
        return first;
    }

    public T1 GetSecond()
    {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        var other = obj as Pair<T0, T1>;
        // True for the same reference, or for a Pair of the same type arguments whose members both
        // match under their default comparers; null or another type gives false.
        return ((object)this) == ((object)other) || ((other != null) && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second));
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (3218551 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = StringLookup.GetString(-1660143804);
        object[] arguments = new object[2];
        arguments[0] = first != null ? first.ToString() : null;
        arguments[1] = second != null ? second.ToString() : null;
        return string.Format((IFormatProvider)null, format, arguments);
    }

}

internal sealed class CurveFitter
{
    public CurveFitter()
    {
    }

    public static double[] Fit(IEnumerable<bu> points)
    {
        if (points == null) return null;
        double sumX4 = 0;
        double sumX3 = 0;
        double sumX2 = 0;
        double sumX1 = 0;
        double sumX0 = 0;
        double sumX2Y = 0;
        double sumX1Y = 0;
        double sumX0Y = 0;
        // aam weights each point, aai is x and aak is y: each sumXk gathers w·x^k and each sumXkY
        // gathers w·x^k·y.
        foreach (var point in points)
        {
            var weightedX = point.aam() * point.aai();
            var weightedX2 = weightedX * point.aai();
            sumX0 += point.aam();
            sumX1 += weightedX;
            sumX2 += weightedX2;
            sumX3 += weightedX2 * point.aai();
            sumX4 += weightedX2 * point.aai() * point.aai();
            sumX2Y += weightedX2 * point.aak();
            sumX1Y += weightedX * point.aak();
            sumX0Y += point.aam() * point.aak();
        }

        var solver = new fr(3);
        // Rows and right side run x², x, 1, so the unknowns come in order a, b, c. Example with
        // unit weights and points (1,1), (2,4), (3,9): the matrix is built from sums 98, 36, 14,
        // 6, 3 and the right side is 98, 36, 14, which a=1, b=0, c=0 satisfies.
        solver.bqn(new double[][] { new double[] { sumX4, sumX3, sumX2 }, new double[] { sumX3, sumX2, sumX1 }, new double[] { sumX2, sumX1, sumX0 } });
        solver.bqp(new double[] { sumX2Y, sumX1Y, sumX0Y });
        solver.bqs();
        return solver.bqq();
    }
}
