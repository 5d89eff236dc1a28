/*
 * A value type holding two doubles, each checked against its own range: the first from 0 to 2^31 -
 * 1, the second from 0 to 9.2211e+18. Equality allows small relative differences, so nearby pairs
 * compare equal.
 */
using System;

internal struct RangePair
{
    private double x_cur;
    private double y_cur;

    public RangePair(double x, double y)
    {
        if (x < 0 || (double)0x80000000u - 1 < x)
            throw new ArgumentOutOfRangeException();
        if (y < 0 || 9.2211e+18 < y)
            throw new ArgumentOutOfRangeException();
        x_cur = x;
        y_cur = y;
    }

    public double GetFirst()
    {
        return x_cur;
    }

    public void SetFirst(double value)
    {
        if (value < 0 || (double)0x80000000u - 1 < value)
            throw new ArgumentOutOfRangeException();
        x_cur = value;
    }

    public double GetSecond()
    {
        return y_cur;
    }

    public void SetSecond(double value)
    {
        if (value < 0 || 9.2211e+18 < value)
            throw new ArgumentOutOfRangeException();
        y_cur = value;
    }

    public static bool IsValid(double value)
    {
        if (value < 0 || (double)0x80000000u - 1 < value)
            return false;
        if (value < 0 || 9.2211e+18 < value)
            return false;
        return true;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;
        if (obj is not RangePair)
            return false;
        RangePair pt = (RangePair)obj;
        // The tolerances scale with this instance's own values: a relative 1e-6 on the first and
        // 1e-3 on the second. For example, a first value of 1000 allows a difference of up to
        // 0.001, and a first value of 0 needs an exact match.
        return Math.Abs(x_cur - pt.x_cur) <= x_cur * 0.000001
            && Math.Abs(y_cur - pt.y_cur) <= y_cur * 0.001;
    }

    public override int GetHashCode()
    {
        return x_cur.GetHashCode() ^ y_cur.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format(ResourceLoader.GetString(1856644051), x_cur, y_cur);
    }
}
