/*
 * Holds a four-part record key (category, count, weight and label), writes it as a tagged block of
 * numbered fields, and gives it value equality so keys with the same parts match in hash-based
 * collections. Equals and GetHashCode read the same four parts, so a part added to one must be
 * added to the other.
 */
using System;
using System.Collections.Generic;

internal sealed class RecordKey : IEquatable<RecordKey>
{
    private Category _category;
    private int? _count;
    private double? _weight;
    private string _label;

    public RecordKey()
    {
    }

    public Category GetCategory() => this._category;

    public void SetCategory(Category value) => this._category = value;

    public int? GetCount() => this._count;

    public void SetCount(int? value) => this._count = value;

    public double? GetWeight() => this._weight;

    public void SetWeight(double? value) => this._weight = value;

    public string GetLabel() => this._label;

    public void SetLabel(string value) => this._label = value;

    public void WriteTo(FieldWriter writer)
    {
        writer.WriteTag(BlockTag.RecordKeyStart);
        // The category is narrowed to a byte inside a ByteField, and the numbers 1 to 4 identify
        // the fields between the start and end tags.
        FieldEncoder.SerializeFieldValue(writer, 1, new ByteField((byte)this.GetCategory()));
        FieldEncoder.SerializeFieldValue(writer, 2, this.GetCount());
        FieldEncoder.SerializeFieldValue(writer, 3, this.GetWeight());
        FieldEncoder.SerializeFieldValue(writer, 4, this.GetLabel());
        writer.WriteTag(BlockTag.RecordKeyEnd);
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as RecordKey);
    }

    public bool Equals(RecordKey other)
    {
        // A null other gives false, count and weight compare as nullables so null matches only
        // null, and label uses ordinal, case-sensitive string equality.
        return (object)other != null &&
               this.GetCategory() == other.GetCategory() &&
               this.GetCount() == other.GetCount() &&
               this.GetWeight() == other.GetWeight() &&
               this.GetLabel() == other.GetLabel();
    }

    public override int GetHashCode()
    {
        var hashCode = 1177448977;
        hashCode = hashCode + this.GetCategory().GetHashCode();
        // Each step multiplies the running hash before adding the next part, so swapping the count
        // and weight values usually changes the hash.
        hashCode = (hashCode * -1521134295) + this.GetCount().GetHashCode();
        hashCode = (hashCode * -1521134295) + this.GetWeight().GetHashCode();
        hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.GetLabel());
        return hashCode;
    }

    public static bool operator ==(RecordKey left, RecordKey right)
    {
        // The default comparer returns true for two nulls and false for one null before it calls
        // Equals.
        return EqualityComparer<RecordKey>.Default.Equals(left, right);
    }

    public static bool operator !=(RecordKey left, RecordKey right)
    {
        return !(left == right);
    }
}
