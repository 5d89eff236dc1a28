/*
 * Keeps a running total intensity, the largest intensity, and the x position where that largest
 * intensity occurred. Nothing resets the state between calls, so successive calls pool their
 * points. Each overload runs over the first array's length, so the second array must be at least
 * that long. In the overloads taking Indecies, mzs supplies the intensities. The overloads differ
 * in how x is found: read directly from a parallel array, taken from a running sum of Indecies
 * divided by v2, or computed as coeff[0]*i*i + coeff[1]*i + coeff[2]. The maximum starts at 0, so
 * points with intensity at or below 0 never set x.
 */
using System;

/// <summary>
/// 強度の合計と最大強度、その位置を求める処理用
/// </summary>
internal sealed class IntensityStatistics
{
    private double totalIntensity;
    private double maxIntensityX;
    private double maxIntensity;

    public IntensityStatistics()
    {
    }

    public double GetTotalIntensity()
    {
        return totalIntensity;
    }

    public void SetTotalIntensity(double value)
    {
        totalIntensity = value;
    }

    public double GetMaxIntensityX()
    {
        return maxIntensityX;
    }

    public void SetMaxIntensityX(double value)
    {
        maxIntensityX = value;
    }

    public double GetMaxIntensity()
    {
        return maxIntensity;
    }

    public void SetMaxIntensity(double value)
    {
        maxIntensity = value;
    }

    public void Accumulate(float[] mzs, float[] intensities)
    {
        for (var loop = 0; loop < mzs.Length; loop++)
        {
            var intensity = intensities[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            // The strict comparison keeps the first of several equal maxima.
            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(mzs[loop]);
            }
        }
    }

    public void Accumulate(float[] mzs, long[] intensities)
    {
        for (var loop = 0; loop < mzs.Length; loop++)
        {
            var intensity = intensities[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(mzs[loop]);
            }
        }
    }

    public void Accumulate(double[] mzs, double[] intensities)
    {
        for (var loop = 0; loop < mzs.Length; loop++)
        {
            var intensity = intensities[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(mzs[loop]);
            }
        }
    }

    public void Accumulate(double[] mzs, long[] intensities)
    {
        for (var loop = 0; loop < mzs.Length; loop++)
        {
            var intensity = intensities[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(mzs[loop]);
            }
        }
    }

    /// <summary>
    /// Here the quadratic uses Indecies[loop] directly, not a running sum. With coeff {0.5, 2, 1}
    /// and index 4, x is 0.5*16 + 8 + 1 = 17.
    /// </summary>
    public void Accumulate(int[] Indecies, float[] mzs, double[] coeff)
    {
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            var intensity = mzs[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(coeff[0] * Indecies[loop] * Indecies[loop] + coeff[1] * Indecies[loop] + coeff[2]);
            }
        }
    }

    public void Accumulate(int[] Indecies, int[] mzs, double v2)
    {
        var index = 0;
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            var intensity = mzs[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);
            // Indecies holds steps that are summed before the check, so x reflects the current
            // point's position. For {3, 2, 5}, index runs 3, 5, 10.
            index += Indecies[loop];

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                // Dividing an int by a double gives a double, so nothing is truncated. With index
                // 10 and v2 2, x is 5.
                SetMaxIntensityX(index / v2);
            }
        }
    }

    public void Accumulate(int[] Indecies, long[] mzs, double v2)
    {
        var index = 0;
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            var intensity = mzs[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);
            index += Indecies[loop];

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(index / v2);
            }
        }
    }

    public void Accumulate(float[] Indecies, int[] mzs)
    {
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            var intensity = mzs[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                // x is read directly from Indecies at the point of the maximum.
                SetMaxIntensityX(Indecies[loop]);
            }
        }
    }

    public void Accumulate(int[] Indecies, int[] mzs, double[] coeff)
    {
        var index = 0;

        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            var intensity = mzs[loop];

            SetTotalIntensity(GetTotalIntensity() + intensity);
            index += Indecies[loop];

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                // The quadratic runs on the summed index. With Indecies {1, 1} and coeff {1, 0,
                // 0}, a maximum at the second point gives x = 2*2 = 4.
                SetMaxIntensityX(coeff[0] * index * index + coeff[1] * index + coeff[2]);
            }
        }
    }

    public void AccumulateRounded(float[] Indecies, float[] mzs)
    {
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            // Math.Round on a double rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4. The
            // rounded value feeds both the total and the maximum.
            var intensity = Math.Round(mzs[loop]);

            SetTotalIntensity(GetTotalIntensity() + intensity);

            if (GetMaxIntensity() < intensity)
            {
                SetMaxIntensity(intensity);
                SetMaxIntensityX(Indecies[loop]);
            }
        }
    }

    public void AccumulateRounded(int[] Indecies, float[] mzs, double v2)
    {
        int ActualTime = 0;
        double IntensityVal;
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            // ActualTime is a running sum of Indecies, the same as index in the non-rounded
            // overloads.
            ActualTime += Indecies[loop];
            IntensityVal = Math.Round(mzs[loop]);
            SetTotalIntensity(GetTotalIntensity() + IntensityVal);

            if (GetMaxIntensity() < IntensityVal)
            {
                SetMaxIntensity(IntensityVal);
                SetMaxIntensityX(ActualTime / v2);
            }
        }
    }

    public void AccumulateRounded(int[] Indecies, float[] mzs, double[] coeff)
    {
        int ActualTime = 0;
        double IntensityVal;
        for (var loop = 0; loop < Indecies.Length; loop++)
        {
            ActualTime += Indecies[loop];
            IntensityVal = Math.Round(mzs[loop]);
            SetTotalIntensity(GetTotalIntensity() + IntensityVal);

            if (GetMaxIntensity() < IntensityVal)
            {
                SetMaxIntensity(IntensityVal);
                // The same quadratic on the summed position as the non-rounded coeff overload with
                // int intensities.
                SetMaxIntensityX(coeff[0] * ActualTime * ActualTime + coeff[1] * ActualTime + coeff[2]);
            }
        }
    }
}
