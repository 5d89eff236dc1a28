/*
 * Value holder of a measurement kind, an optional limit and low and high ranges. It has value
 * equality over all four fields and a tagged serialized form between ValueRecordBegin and
 * ValueRecordEnd.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class ValueRecord : IEquatable<ValueRecord>
{
    private MeasurementKind m_kind;

    private double? m_limit;

    private AlroliaValueRange<double> m_lowRange;

    private AlroliaValueRange<double> m_highRange;

    public ValueRecord()
    {
    }

    public MeasurementKind Kind
    {
        get => this.m_kind;
        set => this.m_kind = value;
    }

    public double? Limit
    {
        get => this.m_limit;
        set => this.m_limit = value;
    }

    public AlroliaValueRange<double> LowRange
    {
        get => this.m_lowRange;
        set => this.m_lowRange = value;
    }

    public AlroliaValueRange<double> HighRange
    {
        get => this.m_highRange;
        set => this.m_highRange = value;
    }

    public void WriteTo(IRecordWriter writer)
    {
        writer.Write(RecordTag.ValueRecordBegin);
        // Kind is cast to byte. Limit.Value throws InvalidOperationException when Limit is null,
        // so Limit must be set before WriteTo.
        BinaryHelpers.WriteTagged(writer, 1u, new WireValue((byte)this.Kind));
        BinaryHelpers.WriteTagged(writer, 2u, new double?(this.Limit.Value));
        BinaryHelpers.WriteTagged(writer, 3u, this.LowRange);
        BinaryHelpers.WriteTagged(writer, 4u, this.HighRange);
        writer.Write(RecordTag.ValueRecordEnd);
    }

    public override bool Equals(object obj) => this.Equals(obj as ValueRecord);

    public bool Equals(ValueRecord other)
    {
        // The cast to object avoids operator ==, which goes through EqualityComparer back into
        // Equals and would recurse.
        if ((object)other != null && this.Kind == other.Kind)
        {
            double? limit = this.Limit;
            double? otherLimit = other.Limit;
            // Limits match when both are null or both hold the same number. Null against 0.0 fails
            // because HasValue differs, even though GetValueOrDefault gives 0 for both.
            if (limit.GetValueOrDefault() == otherLimit.GetValueOrDefault() &
                limit.HasValue == otherLimit.HasValue &&
                EqualityComparer<AlroliaValueRange<double>>.Default.Equals(this.LowRange, other.LowRange))
            {
                return EqualityComparer<AlroliaValueRange<double>>.Default.Equals(this.HighRange, other.HighRange);
            }
        }
        return false;
    }

    /// <summary>
    /// Combines the same four fields that Equals compares, so equal records hash alike.
    /// </summary>
    public override int GetHashCode() => (((
            1177448977 + this.Kind.GetHashCode()) *
            -1521134295 +
            this.Limit.GetHashCode()) *
            -1521134295 +
            EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(this.LowRange)) *
            -1521134295 +
            EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(this.HighRange);

    /// <summary>
    /// EqualityComparer handles nulls: two null references are equal, and null against an instance
    /// is not.
    /// </summary>
    public static bool operator ==(ValueRecord a_entry0, ValueRecord a_entry1) =>
        EqualityComparer<ValueRecord>.Default.Equals(a_entry0, a_entry1);

    public static bool operator !=(ValueRecord a_entry0, ValueRecord a_entry1) => !(a_entry0 == a_entry1);
}
