/*
 * Provides three small helpers. The first is a pair of doubles whose parts are range-checked when
 * built or set and compared with a relative tolerance. The second is a chunk header that stores
 * start, length and checksum and writes a tag, the length and the checksum to a ChunkWriter. The
 * third is an accumulator that sums intensities and records the position of the largest one, with
 * overloads for many array type combinations. The accumulator keeps its state between Update
 * calls, so repeated calls add to one running sum and one running maximum.
 */
using System;

// ==========================================================================
//  BoundedPair
// ==========================================================================

/// <summary>
/// 2 つの double 型の項目を持つ構造体
/// </summary>
internal struct BoundedPair
{
	/// <summary>
	/// Kept within 0 to 2147483647 by both the constructor and the First setter.
	/// </summary>
	private double first;

	/// <summary>
	/// Kept within 0 to 9.2211e+18 by both the constructor and the Second setter.
	/// </summary>
	private double second;

	/// <summary>
	/// Both arguments are checked before either field is assigned, so an out-of-range value throws
	/// before any part of the pair is stored.
	/// </summary>
	public BoundedPair(double first, double second)
	{
		if (first < 0 || 2147483647 < first)
		{
			throw new ArgumentOutOfRangeException();
		}

		if (second < 0 || 9.2211e+18 < second)
		{
			throw new ArgumentOutOfRangeException();
		}

		this.first = first;
		this.second = second;
	}

	public double First
	{
		get { return this.first; }
		set
		{
			if (value < 0 || 2147483647 < value)
			{
				throw new ArgumentOutOfRangeException();
			}

			this.first = value;
		}
	}

	public double Second
	{
		get { return this.second; }
		set
		{
			if (value < 0 || 9.2211e+18 < value)
			{
				throw new ArgumentOutOfRangeException();
			}

			this.second = value;
		}
	}

	/// <summary>
	/// A value passes only if it lies in 0 to 2147483647, the narrower of the two ranges, because
	/// it must satisfy both checks.
	/// </summary>
	public static bool
	IsValid(double value)
	{
		if (value < 0 || 2147483647 < value)
		{
			return false;
		}

		if (value < 0 || 9.2211e+18 < value)
		{
			return false;
		}

		return true;
	}

	public override bool
	Equals(Object obj)
	{
		//Check for null and compare run-time types.
		if (obj == null)
		{
			return false;
		}

		if (!(obj is BoundedPair))
		{
			return false;
		}

		// The tolerances scale with this instance's values: first may differ by one millionth of
		// first and second by one thousandth of second. For example, first 1000 matches 999.999
		// through 1000.001, and a first of 0 matches only an exact 0.
		var p = (BoundedPair)obj;
		return (System.Math.Abs(first - p.first) <= first * 0.000001)
			&& (System.Math.Abs(second - p.second) <= second * 0.001)
			;

	}

	public override int
	GetHashCode()
	{
		return first.GetHashCode() ^ second.GetHashCode();
	}

	public override string
	ToString()
	{
		// The format string is resolved at run time, with first and second passed as arguments 0
		// and 1.
		return string.Format(EncodedStrings.Resolve(-29549614), first, second);
	}
}

// ==========================================================================
//  ChunkHeader
// ==========================================================================

internal sealed class ChunkHeader
{
	private long start;

	private long length;

	private long checksum;

	public ChunkHeader()
	{
	}

	internal long Start
	{
		get { return start; }
		set { start = value; }
	}

	/// <summary>
	/// The result is Start plus a fixed 20 and does not depend on Length; for example, Start 100
	/// gives 120.
	/// </summary>
	internal long GetEndOffset()
	{
		return Start + 20;
	}

	internal long Length
	{
		get { return length; }
		set { length = value; }
	}

	internal long Checksum
	{
		get { return checksum; }
		set { checksum = value; }
	}

	/// <summary>
	/// Start is not written; only the tag, Length and Checksum go to the writer, in that order.
	/// </summary>
	internal void
	WriteTo(ChunkWriter writer)
	{
		writer.Write((RecordTag)10u);
		writer.Write(Length);
		writer.Write(Checksum);
	}
}

// ==========================================================================
//  MaxTracker
// ==========================================================================

internal sealed class MaxTracker
{
	/// <summary>
	/// This is a running total over every Update call since construction, unless it is reset
	/// through the setter.
	/// </summary>
	private double sum;

	/// <summary>
	/// Holds the position of the first element that raised Max to its current value.
	/// </summary>
	private double argMax;

	/// <summary>
	/// Max starts at 0, so if every intensity is zero or negative, Max stays 0 and ArgMax stays
	/// unchanged.
	/// </summary>
	private double max;

	public MaxTracker()
	{
	}

	public double Sum
	{
		get { return sum; }
		set { sum = value; }
	}

	public double ArgMax
	{
		get { return argMax; }
		set { argMax = value; }
	}

	public double Max
	{
		get { return max; }
		set { max = value; }
	}

	/// <summary>
	/// The loop is bounded by positions.Length, so intensities must be at least that long or
	/// indexing throws. Because the comparison is a strict &lt;, a tie keeps the earlier position.
	/// </summary>
	public void Update(float[] positions, float[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			float intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	public void Update(float[] positions, long[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			long intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	public void Update(long[] positions, long[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			long intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	public void Update(long[] positions, int[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			int intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	public void Update(double[] positions, double[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			double intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	public void Update(double[] positions, long[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			long intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	/// <summary>
	/// ArgMax is derived from the index through c0·i² + c1·i + c2, so coefficients needs at least
	/// three elements. For example, coefficients {0.5, 2, 10} with index 4 give 8 + 8 + 10 = 26.
	/// </summary>
	public void Update(int[] indexes, float[] intensities, double[] coefficients)
	{
		for (int i = 0; i < indexes.Length; i++)
		{
			float intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = coefficients[0] * indexes[i] * indexes[i] + coefficients[1] * indexes[i] + coefficients[2];
			}
		}
	}

	/// <summary>
	/// Positions are delta-encoded: each one is the running sum of deltas, divided by divisor. For
	/// example, deltas {10, 5, 5}, intensities {1, 9, 3} and divisor 10 give positions 10, 15 and
	/// 20; the maximum of 9 sits at 15, so ArgMax is 1.5. A zero divisor gives infinity or NaN
	/// instead of an exception.
	/// </summary>
	public void Update(int[] deltas, int[] intensities, double divisor)
	{
		int position = 0;
		for (int i = 0; i < deltas.Length; i++)
		{
			int intensity = intensities[i];
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}

	public void Update(int[] deltas, long[] intensities, double divisor)
	{
		int position = 0;
		for (int i = 0; i < deltas.Length; i++)
		{
			long intensity = intensities[i];
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}

	public void Update(float[] positions, int[] intensities)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			int intensity = intensities[i];
			Sum += intensity;
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = positions[i];
			}
		}
	}

	/// <summary>
	/// Each intensity is divided by intensityDivisor before it is summed and compared, so Sum and
	/// Max are in scaled units; for example, 250 with intensityDivisor 100 counts as 2.5.
	/// </summary>
	public void Update(int[] deltas, int[] intensities, double divisor, double intensityDivisor)
	{
		int position = 0;
		for (int i = 0; i < deltas.Length; i++)
		{
			double intensity = intensities[i] / intensityDivisor;
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}

	public void Update(int[] deltas, long[] intensities, double divisor, double intensityDivisor)
	{
		int position = 0;
		for (int i = 0; i < deltas.Length; i++)
		{
			double intensity = intensities[i] / intensityDivisor;
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}

	/// <summary>
	/// The position is accumulated in a long because the deltas here are longs.
	/// </summary>
	public void Update(long[] deltas, long[] intensities, double divisor, double intensityDivisor)
	{
		long position = 0L;
		for (int i = 0; i < deltas.Length; i++)
		{
			double intensity = intensities[i] / intensityDivisor;
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}

	public void Update(long[] deltas, int[] intensities, double divisor, double intensityDivisor)
	{
		long position = 0L;
		for (int i = 0; i < deltas.Length; i++)
		{
			double intensity = intensities[i] / intensityDivisor;
			Sum += intensity;
			position += deltas[i];
			if (Max < intensity)
			{
				Max = intensity;
				ArgMax = position / divisor;
			}
		}
	}
}
