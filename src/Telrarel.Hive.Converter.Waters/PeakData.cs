/*
 * Holds a time series and an intensity series as two parallel double arrays, which can be built
 * from double arrays, from float arrays or from a list of points.
 */
using System;
using System.Collections.Generic;

internal struct PeakData
{
    //時刻配列
    double[] _xs;
    public double[] GetXs()
    {
        return _xs;
    }
    public void SetXs(double[] x)
    {
        _xs = x;
    }

    //強度配列
    double[] _ys;
    public double[] GetYs()
    {
        return _ys;
    }
    public void SetYs(double[] y)
    {
        _ys = y;
    }

    //
    // コンストラクタ
    //
    public PeakData(double[] x, double[] y) : this()
    {
        SetXs(x);
        SetYs(y);
    }
    public PeakData(float[] x, float[] y) : this()
    {
        // Float input is widened into new double arrays, whereas the double-array constructor
        // stores the given arrays themselves.
        SetXs(Array.ConvertAll(x, f => (double)f));
        SetYs(Array.ConvertAll(y, f => (double)f));
    }
    /// <summary>
    /// Splits each point into its X and Y values; an empty list gives two empty arrays.
    /// </summary>
    public PeakData(IList<PointD> x) : this()
    {
        double[] cx = new double[x.Count];
        double[] cy = new double[x.Count];
        for (int ii = 0; ii < x.Count; ii++)
        {
            cx[ii] = x[ii].GetX();
            cy[ii] = x[ii].GetY();
        }
        SetXs(cx);
        SetYs(cy);
    }
}
