using System;

/// <summary>
/// Pair of values whose bounds are checked when it is built and whenever a value is set. The first
/// value must be in 0..2147483647 and the second in 0..9.2211e+18.
/// </summary>
struct BoundedPair
{
    private double _mz;
    private double _height;
    public BoundedPair(double mz, double height)
    {
        if ((mz < 0) || (2147483647 < mz))
        {
            throw new ArgumentOutOfRangeException();
        }
        if ((height < 0) || (9.2211e+18 < height))
        {
            throw new ArgumentOutOfRangeException();
        }
        this._mz = mz;
        this._height = height;
    }
    public double GetPrimary()
    {
        return this._mz;
    }
    public void SetPrimary(double value)
    {
        if ((value < 0) || (2147483647 < value))
        {
            throw new ArgumentOutOfRangeException();
        }
        this._mz = value;
    }
    public double GetSecondary()
    {
        return this._height;
    }
    public void SetSecondary(double value)
    {
        if ((value < 0) || (9.2211e+18 < value))
        {
            throw new ArgumentOutOfRangeException();
        }
        this._height = value;
    }
    /// <summary>
    /// Checks one value against both bounds. Since the first bound is tighter, a value passes only
    /// if it lies in 0..2147483647.
    /// </summary>
    public static bool IsValid(double mz)
    {
        if ((mz < 0) || (2147483647 < mz))
        {
            return false;
        }
        if ((mz < 0) || (9.2211e+18 < mz))
        {
            return false;
        }
        return true;
    }
    public override bool Equals(Object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (obj is BoundedPair == false)
        {
            return false;
        }
        var that = (BoundedPair)obj;
        // Tolerance is relative to the larger of the two values: 1 ppm for the first value and 0.1%
        // for the second. For 500.0 the allowed difference is about 0.0005. A zero value equals
        // only zero.
        return (Math.Abs(this._mz - that._mz) <= Math.Max(this._mz, that._mz) * 0.000001)
                && (Math.Abs(this._height - that._height) <= Math.Max(this._height, that._height) * 0.001);
    }
    /// <summary>
    /// Tolerant Equals is not transitive, so only a constant hash stays consistent with it.
    /// </summary>
    public override int GetHashCode()
    {
        return 0;
    }
    public override string ToString()
    {
        return string.Format("{0} {1}", this._mz, this._height);
    }
}
