using System;

/// <summary>
/// Both values are kept within non-negative ranges, and every constructor and setter throws when a
/// value falls outside them.
/// </summary>
internal struct BoundedPair {
	private const double MaxFirstValue = 2.1475e+09;
	private const double MaxSecondValue = 9.2211e+18;

	private double firstValue;
	private double secondValue;

	public BoundedPair(double first, double second) {
		if (first < 0d || MaxFirstValue < first) {
			throw new ArgumentOutOfRangeException();
		}
		if (second < 0d || MaxSecondValue < second) {
			throw new ArgumentOutOfRangeException();
		}
		firstValue = first;
		secondValue = second;
	}

	public double GetFirstValue() {
		return firstValue;
	}

	public void SetFirstValue(double value) {
		if (value < 0d || MaxFirstValue < value) {
			throw new ArgumentOutOfRangeException();
		}
		firstValue = value;
	}

	public double GetSecondValue() {
		return secondValue;
	}

	public void SetSecondValue(double value) {
		if (value < 0d || MaxSecondValue < value) {
			throw new ArgumentOutOfRangeException();
		}
		secondValue = value;
	}

	/// <summary>
	/// Checks one value against both ranges, so it passes only values within the smaller first
	/// range.
	/// </summary>
	public static bool IsValid(double value) {
		if (value < 0d || MaxFirstValue < value) {
			return false;
		}
		if (value < 0d || MaxSecondValue < value) {
			return false;
		}
		return true;
	}

	public override bool Equals(object obj) {
		if (obj == null) {
			return false;
		}
		if (!(obj is BoundedPair)) {
			return false;
		}
		BoundedPair other = (BoundedPair)obj;
		// Relative tolerances of the larger value: first within one millionth, second within one
		// thousandth. With 0 values the bound is inclusive, so identical zero pairs compare equal.
		return Math.Abs(firstValue - other.firstValue) <= Math.Max(firstValue, other.firstValue) * 1e-06 && Math.Abs(secondValue - other.secondValue) <= Math.Max(secondValue, other.secondValue) * 0.001;
	}

	public override int GetHashCode() {
		// Tolerant Equals is not transitive, so only a constant hash stays consistent with it.
		return 0;
	}

	public override string ToString() {
		return string.Format(StringDecoder.Lookup(-1765053096), firstValue, secondValue);
	}
}
