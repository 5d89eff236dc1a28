/*
 * Holds one mutable record of three short codes (kind, step and group), a title and four optional
 * numbers (start, end, threshold and tolerance) with value semantics. Equals, GetHashCode and the
 * == and != operators compare all eight fields, so two separately built records with the same
 * values act as the same key. ToString gets its field text from AppendFields. Clone copies every
 * field through the protected copy constructor, and Deconstruct returns the fields in constructor
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class IdentTableRecord : IEquatable<IdentTableRecord>
{
	private short kind;

	private short step;

	private short group;

	private string title;

	/// <summary>
	/// Null means no value. Equals keeps null distinct from 0, and ToString prints it as empty
	/// text.
	/// </summary>
	private double? start;

	private double? end;

	private double? threshold;

	private double? tolerance;

	/// <summary>
	/// Always typeof(IdentTableRecord) because the class is sealed. Equals still compares it, so a
	/// record never matches an object of another type.
	/// </summary>
	protected Type EqualityType => typeof(IdentTableRecord);

	public IdentTableRecord(short kindValue, short stepValue, short groupValue, string titleValue, double? startValue, double? endValue, double? thresholdValue, double? toleranceValue)
	{
		kind = kindValue;
		step = stepValue;
		group = groupValue;
		title = titleValue;
		start = startValue;
		end = endValue;
		threshold = thresholdValue;
		tolerance = toleranceValue;
	}

	/// <summary>
	/// Within this class only Clone calls this. Every field is a value type or an immutable string,
	/// so later setter calls on the copy leave the original unchanged.
	/// </summary>
	protected IdentTableRecord(IdentTableRecord other)
	{
		kind = other.kind;
		step = other.step;
		group = other.group;
		title = other.title;
		start = other.start;
		end = other.end;
		threshold = other.threshold;
		tolerance = other.tolerance;
	}

	public short GetKind()
	{
		return kind;
	}

	public void SetKind(short value)
	{
		kind = value;
	}

	public short GetStep()
	{
		return step;
	}

	public void SetStep(short value)
	{
		step = value;
	}

	public short GetGroup()
	{
		return group;
	}

	public void SetGroup(short value)
	{
		group = value;
	}

	public string GetTitle()
	{
		return title;
	}

	public void SetTitle(string value)
	{
		title = value;
	}

	public double? GetStart()
	{
		return start;
	}

	public void SetStart(double? value)
	{
		start = value;
	}

	public double? GetEnd()
	{
		return end;
	}

	public void SetEnd(double? value)
	{
		end = value;
	}

	public double? GetThreshold()
	{
		return threshold;
	}

	public void SetThreshold(double? value)
	{
		threshold = value;
	}

	public double? GetTolerance()
	{
		return tolerance;
	}

	public void SetTolerance(double? value)
	{
		tolerance = value;
	}

	public override string ToString()
	{
		// Starts with a resource prefix and opening text, and the fields follow. AppendFields
		// always returns true, so a space precedes the closing brace.
		StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1556082136));
		stringBuilder.Append(ResourceStrings.GetString(-1556081576));
		if (AppendFields(stringBuilder))
		{
			stringBuilder.Append(' ');
		}
		stringBuilder.Append('}');
		return ((object)stringBuilder).ToString();
	}

	protected bool AppendFields(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException when little stack remains. Each field follows
		// its own resource label. A null title appends nothing, and an empty nullable double
		// prints as empty text, so a missing start shows only its label.
		RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(ResourceStrings.GetString(-1556082163));
		builder.Append(GetKind().ToString());
		builder.Append(ResourceStrings.GetString(-1556082150));
		builder.Append(GetStep().ToString());
		builder.Append(ResourceStrings.GetString(-1556081686));
		builder.Append(GetGroup().ToString());
		builder.Append(ResourceStrings.GetString(-1556081670));
		builder.Append(GetTitle());
		builder.Append(ResourceStrings.GetString(-1556081713));
		builder.Append(GetStart().ToString());
		builder.Append(ResourceStrings.GetString(-1556081712));
		builder.Append(GetEnd().ToString());
		builder.Append(ResourceStrings.GetString(-1556081757));
		builder.Append(GetThreshold().ToString());
		builder.Append(ResourceStrings.GetString(-1556081738));
		builder.Append(GetTolerance().ToString());
		return true;
	}

	public static bool operator !=(IdentTableRecord left, IdentTableRecord right)
	{
		return !(left == right);
	}

	public static bool operator ==(IdentTableRecord left, IdentTableRecord right)
	{
		// The same-reference check handles two nulls. A null left with a non-null right returns
		// false.
		return (object)left == right || ((object)left != null && left.Equals(right));
	}

	public override int GetHashCode()
	{
		// Folds the type hash and all eight fields with the multiplier, wrapping on overflow in
		// the default unchecked context. A null title or null number hashes as 0. The setters
		// alter the hash, so don't mutate a record while it is held as a set or dictionary key.
		return (((((((EqualityComparer<Type>.Default.GetHashCode(EqualityType) * -1521134295 + EqualityComparer<short>.Default.GetHashCode(kind)) * -1521134295 + EqualityComparer<short>.Default.GetHashCode(step)) * -1521134295 + EqualityComparer<short>.Default.GetHashCode(group)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(title)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(start)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(end)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(threshold)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(tolerance);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as IdentTableRecord);
	}

	public bool Equals(IdentTableRecord other)
	{
		// The nullable comparisons treat two nulls as equal, and treat null against any number,
		// including 0, as unequal.
		return (object)this == other || ((object)other != null && EqualityType == other.EqualityType && EqualityComparer<short>.Default.Equals(kind, other.kind) && EqualityComparer<short>.Default.Equals(step, other.step) && EqualityComparer<short>.Default.Equals(group, other.group) && EqualityComparer<string>.Default.Equals(title, other.title) && EqualityComparer<double?>.Default.Equals(start, other.start) && EqualityComparer<double?>.Default.Equals(end, other.end) && EqualityComparer<double?>.Default.Equals(threshold, other.threshold) && EqualityComparer<double?>.Default.Equals(tolerance, other.tolerance));
	}

	public IdentTableRecord Clone()
	{
		return new IdentTableRecord(this);
	}

	public void Deconstruct(out short kindValue, out short stepValue, out short groupValue, out string titleValue, out double? startValue, out double? endValue, out double? thresholdValue, out double? toleranceValue)
	{
		kindValue = GetKind();
		stepValue = GetStep();
		groupValue = GetGroup();
		titleValue = GetTitle();
		startValue = GetStart();
		endValue = GetEnd();
		thresholdValue = GetThreshold();
		toleranceValue = GetTolerance();
	}
}
