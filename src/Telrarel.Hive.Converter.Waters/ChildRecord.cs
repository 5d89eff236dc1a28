/*
 * Holds one range record: a kind, an optional threshold and a primary and a secondary value range,
 * all set through plain getters and setters with no checks. WriteTo puts the record into a hive
 * writer as numbered fields between begin and end chunk markers. Two records are equal when all
 * four values match, and the hash code combines the same four values.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class ChildRecord : IEquatable<ChildRecord>
{
	public ChildRecord()
	{
	}

	public RangeKind GetKind()
	{
		return this.kind;
	}

	public void SetKind(RangeKind value)
	{
		this.kind = value;
	}

	public double? GetThreshold()
	{
		return this.threshold;
	}

	public void SetThreshold(double? value)
	{
		this.threshold = value;
	}

	public AlroliaValueRange<double> GetPrimaryRange()
	{
		return this.primaryRange;
	}

	public void SetPrimaryRange(AlroliaValueRange<double> value)
	{
		this.primaryRange = value;
	}

	public AlroliaValueRange<double> GetSecondaryRange()
	{
		return this.secondaryRange;
	}

	public void SetSecondaryRange(AlroliaValueRange<double> value)
	{
		this.secondaryRange = value;
	}

	/// <summary>
	/// Writes a begin marker, then fields 1 to 4 in a fixed order (kind as a byte tag, threshold,
	/// primary range, secondary range), then the end marker.
	/// </summary>
	public void WriteTo(CompressedHiveWriter writer)
	{
		writer.Write(ChunkId.ALROLIA_TAG_BEGIN_SPECTRUM_DIADDA);
		MetadataCodec.WriteOptionalField(writer, 1U, new SectionTag((byte)this.GetKind()));
		// An unset threshold is passed on as it is and written as an absent optional field.
		MetadataCodec.WriteOptionalField(writer, 2U, this.GetThreshold());
		MetadataCodec.WriteOptionalField(writer, 3U, this.GetPrimaryRange());
		MetadataCodec.WriteOptionalField(writer, 4U, this.GetSecondaryRange());
		writer.Write(ChunkId.ALROLIA_TAG_END_SPECTRUM_DIADDA);
	}

	public override bool Equals(object other)
	{
		return this.Equals(other as ChildRecord);
	}

	public bool Equals(ChildRecord other)
	{
		// A null argument, including any non-ChildRecord object passed through Equals(object),
		// compares unequal.
		if (other == null || this.GetKind() != other.GetKind())
		{
			return false;
		}
		double valueOrDefault = this.GetThreshold().GetValueOrDefault();
		double valueOrDefault2 = other.GetThreshold().GetValueOrDefault();
		// Thresholds must match in both value and presence. For null against 0.0, both defaults
		// are 0, but only one has a value, so the result is false.
		return (valueOrDefault == valueOrDefault2 & this.GetThreshold() != null == (other.GetThreshold() != null)) && EqualityComparer<AlroliaValueRange<double>>.Default.Equals(this.GetPrimaryRange(), other.GetPrimaryRange()) && EqualityComparer<AlroliaValueRange<double>>.Default.Equals(this.GetSecondaryRange(), other.GetSecondaryRange());
	}

	public override int GetHashCode()
	{
		// A null threshold adds its hash of 0, so it hashes like one that is set to 0.0.
		return (((1177448977 + this.GetKind().GetHashCode()) * -1521134295 + this.GetThreshold().GetHashCode()) * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(this.GetPrimaryRange())) * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(this.GetSecondaryRange());
	}

	public static bool operator ==(ChildRecord left, ChildRecord right)
	{
		// The default comparer treats two null references as equal before calling Equals.
		return EqualityComparer<ChildRecord>.Default.Equals(left, right);
	}

	public static bool operator !=(ChildRecord left, ChildRecord right)
	{
		return !(left == right);
	}

	private RangeKind kind;

	private double? threshold;

	private AlroliaValueRange<double> primaryRange;

	private AlroliaValueRange<double> secondaryRange;
}
