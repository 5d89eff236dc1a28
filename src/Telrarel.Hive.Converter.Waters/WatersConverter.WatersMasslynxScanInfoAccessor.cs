/// <summary>
/// Keeps a running total intensity and the strongest point, with its x position, for one spectrum.
/// Each Accumulate overload walks paired x and intensity arrays and adds every intensity to the
/// total. When an intensity is strictly larger than the current peak, it records that intensity and
/// its x. The overloads differ in how x is found: taken directly, from a quadratic in the index, or
/// from a running sum of index steps divided by a factor. Starting values come from the setters and
/// are never reset here, so the caller sets them before each spectrum.
/// </summary>
internal sealed class PeakSummary
{
	private double totalIntensity;

	private double basePeakValue;

	private double basePeakIntensity;

	public double GetTotalIntensity()
	{
		return totalIntensity;
	}

	public void SetTotalIntensity(double totalIntensity)
	{
		this.totalIntensity = totalIntensity;
	}

	public double GetPeakMz()
	{
		return basePeakValue;
	}

	public void SetPeakMz(double basePeakValue)
	{
		this.basePeakValue = basePeakValue;
	}

	public double GetPeakIntensity()
	{
		return basePeakIntensity;
	}

	public void SetPeakIntensity(double basePeakIntensity)
	{
		this.basePeakIntensity = basePeakIntensity;
	}

	/// <summary>
	/// The loop length comes from the x array, so the intensity array must be at least as long, and
	/// ties keep the earlier point. With the default peak of 0, zero or negative intensities never
	/// become the peak.
	/// </summary>
	public void Accumulate(float[] mz, float[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			float num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	public void Accumulate(float[] mz, long[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			long num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	public void Accumulate(long[] mz, long[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			long num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	public void Accumulate(long[] mz, int[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			int num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	public void Accumulate(double[] mz, double[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			double num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + num);
			if (GetPeakIntensity() < num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	public void Accumulate(double[] mz, long[] intensity)
	{
		for (int i = 0; i < mz.Length; i++)
		{
			long num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(mz[i]);
			}
		}
	}

	/// <summary>
	/// x is param[0]·i² + param[1]·i + param[2] for index i, computed only for a new peak, so param
	/// needs at least three entries. For example, param {0.001, 0.5, 100} with index 10 gives 0.1 +
	/// 5 + 100 = 105.1.
	/// </summary>
	public void Accumulate(int[] indexes, float[] intensity, double[] param)
	{
		for (int i = 0; i < indexes.Length; i++)
		{
			float num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(param[0] * (double)indexes[i] * (double)indexes[i] + param[1] * (double)indexes[i] + param[2]);
			}
		}
	}

	/// <summary>
	/// Indexes are steps summed into a running position, and x is that position divided by factorY;
	/// intensities are not scaled. Steps {100, 3, 2} with factorY 10 give positions 100, 103 and
	/// 105, so x is 10.0, 10.3 and 10.5. The position here is an int, while the long-index
	/// overloads keep a long.
	/// </summary>
	public void Accumulate(int[] indexes, int[] intensity, double factorY)
	{
		int num = 0;
		for (int i = 0; i < indexes.Length; i++)
		{
			int num2 = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num2);
			num += indexes[i];
			if (GetPeakIntensity() < (double)num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz(num / factorY);
			}
		}
	}

	public void Accumulate(int[] indexes, long[] intensity, double factorY)
	{
		int num = 0;
		for (int i = 0; i < indexes.Length; i++)
		{
			long num2 = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num2);
			num += indexes[i];
			if (GetPeakIntensity() < (double)num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz(num / factorY);
			}
		}
	}

	public void Accumulate(float[] indexes, int[] intensity)
	{
		for (int i = 0; i < indexes.Length; i++)
		{
			int num = intensity[i];
			SetTotalIntensity(GetTotalIntensity() + (double)num);
			if (GetPeakIntensity() < (double)num)
			{
				SetPeakIntensity(num);
				SetPeakMz(indexes[i]);
			}
		}
	}

	/// <summary>
	/// Uses the same running position, but each intensity is divided by factorY before it is
	/// totalled and compared, and x uses factorX. Intensity 500 with factorY 2 adds 250, and
	/// position 105 with factorX 10 gives x 10.5.
	/// </summary>
	public void Accumulate(int[] indexes, int[] intensity, double factorX, double factorY)
	{
		int num = 0;
		for (int i = 0; i < indexes.Length; i++)
		{
			double num2 = (double)intensity[i] / factorY;
			SetTotalIntensity(GetTotalIntensity() + num2);
			num += indexes[i];
			if (GetPeakIntensity() < num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz(num / factorX);
			}
		}
	}

	public void Accumulate(int[] indexes, long[] intensity, double factorX, double factorY)
	{
		int num = 0;
		for (int i = 0; i < indexes.Length; i++)
		{
			double num2 = (double)intensity[i] / factorY;
			SetTotalIntensity(GetTotalIntensity() + num2);
			num += indexes[i];
			if (GetPeakIntensity() < num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz(num / factorX);
			}
		}
	}

	public void Accumulate(long[] indexes, long[] intensity, double factorX, double factorY)
	{
		long num = 0L;
		for (int i = 0; i < indexes.Length; i++)
		{
			double num2 = (double)intensity[i] / factorY;
			SetTotalIntensity(GetTotalIntensity() + num2);
			num += indexes[i];
			if (GetPeakIntensity() < num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz((double)num / factorX);
			}
		}
	}

	public void Accumulate(long[] indexes, int[] intensity, double factorX, double factorY)
	{
		long num = 0L;
		for (int i = 0; i < indexes.Length; i++)
		{
			double num2 = (double)intensity[i] / factorY;
			SetTotalIntensity(GetTotalIntensity() + num2);
			num += indexes[i];
			if (GetPeakIntensity() < num2)
			{
				SetPeakIntensity(num2);
				SetPeakMz((double)num / factorX);
			}
		}
	}
}
