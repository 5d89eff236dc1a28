/*
 * Holds one nested sensor record with a kind and three optional values, and writes it between
 * start and end chunk markers as fields numbered 1 to 4. Equality compares all four values, and
 * the hash mixes the same four, so equal records hash alike.
 */
using System;
using System.Collections.Generic;

internal sealed class NestedRecord : IEquatable<NestedRecord>
{

    private SensorKind kindField;

    private System.Nullable<int> sequenceField;

    private System.Nullable<double> measureField;

    private string labelField;

    public SensorKind GetKind()
    {
        return this.kindField;
    }

    public void SetKind(SensorKind value)
    {
        this.kindField = value;
    }

    public System.Nullable<int> GetSequence()
    {
        return this.sequenceField;
    }

    public void SetSequence(System.Nullable<int> value)
    {
        this.sequenceField = value;
    }

    public System.Nullable<double> GetMeasure()
    {
        return this.measureField;
    }

    public void SetMeasure(System.Nullable<double> value)
    {
        this.measureField = value;
    }

    public string GetLabel()
    {
        return this.labelField;
    }

    public void SetLabel(string value)
    {
        this.labelField = value;
    }

    public void WriteTo(CompressedHiveWriter stream)
    {
        stream.Write(ChunkId.NestedRecordStart);
        // The kind enum is cast to a byte before being wrapped, so only the low eight bits of its
        // value are written.
        MetadataCodec.WriteOptionalField(stream, 1u, new SectionTag((byte)GetKind()));
        MetadataCodec.WriteOptionalField(stream, 2u, GetSequence());
        MetadataCodec.WriteOptionalField(stream, 3u, GetMeasure());
        MetadataCodec.WriteOptionalField(stream, 4u, GetLabel());
        stream.Write(ChunkId.NestedRecordEnd);
    }

    public override bool Equals(object obj)
    {
        // An object of another type becomes null through the cast, so this returns false.
        return this.Equals(obj as NestedRecord);
    }

    public bool Equals(NestedRecord other)
    {
        // Nullable comparisons are true when both sides are null and false when only one is;
        // labels compare by ordinal string equality.
        return (object)other != null &&
               this.GetKind() == other.GetKind() &&
               this.GetSequence() == other.GetSequence() &&
               this.GetMeasure() == other.GetMeasure() &&
               this.GetLabel() == other.GetLabel();
    }

    public override int GetHashCode()
    {
        var hashCode = 1177448977 + GetKind().GetHashCode();
        hashCode = hashCode * -1521134295 + GetSequence().GetHashCode();
        hashCode = hashCode * -1521134295 + GetMeasure().GetHashCode();
        // A null label or null nullable value contributes zero to the hash.
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GetLabel());
        return hashCode;
    }

    public static bool operator ==(NestedRecord left, NestedRecord right)
    {
        // The default comparer treats two nulls as equal and one null as unequal before calling
        // the typed Equals.
        return EqualityComparer<NestedRecord>.Default.Equals(left, right);
    }

    public static bool operator !=(NestedRecord left, NestedRecord right)
    {
        return !(left == right);
    }
}
