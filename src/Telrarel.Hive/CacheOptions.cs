/*
 * Holds four optional settings (a kind, a count, a ratio and a label) and moves them to and from a
 * tagged stream wrapped in additional-condition begin and end markers. WriteTo emits each field
 * under tags 1 to 4, and ReadFrom accepts tag/value pairs in any order. Equality and hashing cover
 * the same four fields, so equal instances hash alike.
 */
using System;
using System.Collections.Generic;

sealed class CacheOptions : System.IEquatable<CacheOptions> {
    SourceKind F;
    int? G;
    double? H;
    string I;

    public CacheOptions() { }

    public SourceKind GetKind() { return this.F; }
    public void SetKind(SourceKind value) { this.F = value; }

    public int? GetCount() { return this.G; }
    public void SetCount(int? value) { this.G = value; }

    public double? GetRatio() { return this.H; }
    public void SetRatio(double? value) { this.H = value; }

    public string GetLabel() { return this.I; }
    public void SetLabel(string value) { this.I = value; }



    public void WriteTo(AnnotationWriter writer) {
        writer.WriteBlockKind(HiveBlockKind.BeginOfAdditionalCondition);

        // The kind is narrowed to a byte before writing, and ReadFrom restores it by casting the
        // read value through byte.
        MeasurementHelpers.WriteField(writer, 1u, new FixedUInt((byte)this.GetKind()));
        MeasurementHelpers.WriteField(writer, 2u, this.GetCount());
        MeasurementHelpers.WriteField(writer, 3u, this.GetRatio());
        MeasurementHelpers.WriteField(writer, 4u, this.GetLabel());

        writer.WriteBlockKind(HiveBlockKind.EndOfAdditionalCondition);
    }

    public void ReadFrom(DataReader reader) {
        reader.ExpectDataKind(HiveBlockKind.BeginOfAdditionalCondition);

        // Reading stops at the first value that is not a positive fixint, which should be the end
        // marker checked afterwards; fields absent from the stream keep their current values.
        while (reader.IsPositiveFixInt()) {
            uint tag = reader.ReadUInt();

            switch (tag) {
                case 1:
                    this.SetKind((SourceKind)(byte)reader.ReadUInt());
                    break;
                case 2:
                    this.SetCount(reader.ReadInt32());
                    break;
                case 3:
                    this.SetRatio(reader.ReadDouble());
                    break;
                case 4:
                    this.SetLabel(reader.ReadString());
                    break;
                default:
                    // An unrecognised tag's value is read and discarded so that the next read
                    // starts at the following tag.
                    reader.ReadTypedValue(out object _);
                    break;
            }
        }

        reader.ExpectDataKind(HiveBlockKind.EndOfAdditionalCondition);
    }

    public override bool Equals(object obj) {
        return this.Equals(obj as CacheOptions);
    }

    public bool Equals(CacheOptions other) {
        // Nullable fields compare equal when both are null, and unequal when only one is; the
        // label uses ordinal string equality.
        return
            other is not null &&
            this.GetKind() == other.GetKind() &&
            this.GetCount() == other.GetCount() &&
            this.GetRatio() == other.GetRatio() &&
            this.GetLabel() == other.GetLabel();
    }

    public override int GetHashCode() {
        var hash = 1177448977;
        hash = hash + this.GetKind().GetHashCode();
        // A null count or ratio hashes to 0, as does a null label below.
        hash = hash * -1521134295 + this.GetCount().GetHashCode();
        hash = hash * -1521134295 + this.GetRatio().GetHashCode();
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.GetLabel());
        return hash;
    }

    public static bool operator ==(CacheOptions a, CacheOptions b) {
        // Two nulls are equal and one null is unequal; otherwise Equals(CacheOptions) decides.
        return EqualityComparer<CacheOptions>.Default.Equals(a, b);
    }

    public static bool operator !=(CacheOptions left, CacheOptions right) {
        return !(left == right);
    }

    // The getters of the vendor part of an acquisition record.
    public VendorType GetVendorType() { return this.GetKind(); }
    /// <summary>
    /// The vendor view reuses the same storage: voltage is the ratio, the event number is the count
    /// and the scan filter is the label.
    /// </summary>
    public double? GetVoltage() { return this.GetRatio(); }
    public int? GetEventNumber() { return this.GetCount(); }
    public string GetScanFilter() { return this.GetLabel(); }
}
