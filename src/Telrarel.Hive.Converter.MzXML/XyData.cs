/*
 * Holds parallel x and y arrays of doubles, built from double arrays, float arrays or a list of
 * Point2D. A default XyData has null arrays.
 */
using Telrarel.ALROLIA.PWizXML.PWizBinary;
using System;
using System.Collections.Generic;

internal struct XyData
{
    /// <summary>
    /// The arrays are stored by reference, so later changes to them show through GetX and GetY.
    /// </summary>
    public XyData(double[] x, double[] y) : this()
    {
        SetX(x);
        SetY(y);
    }

    /// <summary>
    /// Each float widens to double exactly, so 0.1f stays 0.100000001490116 rather than 0.1.
    /// </summary>
    public XyData(float[] x, float[] y) : this()
    {
        SetX(Array.ConvertAll<float, double>(x, (float value) => value));
        SetY(Array.ConvertAll<float, double>(y, (float value) => value));
    }

    /// <summary>
    /// Splits the points into two arrays of length points.Count, keeping their order.
    /// </summary>
    public XyData(IList<Point2D> points) : this()
    {
        double[] array = new double[points.Count];
        double[] array2 = new double[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            array[i] = points[i].GetX();
            array2[i] = points[i].GetY();
        }
        SetX(array);
        SetY(array2);
    }

    public double[] GetX()
    {
        return x;
    }

    public void SetX(double[] value)
    {
        x = value;
    }

    public double[] GetY()
    {
        return y;
    }

    public void SetY(double[] value)
    {
        y = value;
    }

    private double[] x;

    private double[] y;
}
