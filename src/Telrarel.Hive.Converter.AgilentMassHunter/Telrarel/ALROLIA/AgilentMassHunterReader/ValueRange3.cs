/*
 * Holds an immutable start value with an optional stop and step, treats two instances as equal
 * when all three parts match, and prints itself as "start..stop; step".
 */
using System;

namespace Telrarel.ALROLIA.AgilentMassHunterReader;

public class ValueRange3<T> where T : struct, IEquatable<T>
{
	private readonly T startValue;

	private readonly T? stopValue;

	private readonly T? stepValue;

	public T Start => startValue;

	public T? Stop => stopValue;

	public T? Step => stepValue;

	/// <summary>
	/// True only when a stop is present and differs from the start; for example, start 5 with stop
	/// 5 counts as a single value.
	/// </summary>
	public bool HasRange
	{
		get
		{
			if (Stop.HasValue)
			{
				return !Start.Equals(Stop);
			}
			return false;
		}
	}

	public T SingleValue => Start;

	public ValueRange3(T val)
	{
		startValue = val;
	}

	public ValueRange3(T start, T? stop)
	{
		startValue = start;
		stopValue = stop;
	}

	public ValueRange3(T start, T? stop, T? step)
	{
		startValue = start;
		stopValue = stop;
		stepValue = step;
	}

	public override bool Equals(object obj)
	{
		if (obj is ValueRange3<T> valueRange3 && Start.Equals(valueRange3.Start) && Stop.Equals(valueRange3.Stop))
		{
			return Step.Equals(valueRange3.Step);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return Start.GetHashCode() ^ (Stop?.GetHashCode() ?? 0) ^ (Step?.GetHashCode() ?? 0);
	}

	public override string ToString()
	{
		// For start 1, stop 9 and step 2 this gives "1..9; step 2"; a missing stop or step is left
		// out.
		return Start.ToString() + (Stop.HasValue ? string.Format("..{0}", Stop) : string.Empty) + (Step.HasValue ? string.Format("; step {0}", Step) : string.Empty);
	}
}
