/*
 * Holds one optional sub-condition of an acquisition condition: a kind, an optional value and two
 * double ranges, each behind a getter and setter pair. WriteTo puts the fields out as numbered
 * fields between begin and end markers. ReadFrom walks numbered fields until the next item is not
 * a positive fixint, so fields may come in any order and unknown numbers are skipped. Equality and
 * hashing cover all four fields.
 */
using System;
using System.Collections.Generic;
using Telrarel.Hive.DataAccess.Common;

internal sealed class AdditionalCondition : IEquatable<AdditionalCondition?>
{
    private ConditionKind kind;
    private double? value;
    private ValueRange<double> firstRange;
    private ValueRange<double> secondRange;

    public AdditionalCondition()
    { }

    public ConditionKind GetKind()
    {
        return this.kind;
    }

    public void SetKind(ConditionKind kind)
    {
        this.kind = kind;
    }

    public double? GetValue()
    {
        return this.value;
    }

    public void SetValue(double? value)
    {
        this.value = value;
    }

    public ValueRange<double> GetFirstRange()
    {
        return this.firstRange;
    }

    public void SetFirstRange(ValueRange<double> range)
    {
        this.firstRange = range;
    }

    public ValueRange<double> GetSecondRange()
    {
        return this.secondRange;
    }

    public void SetSecondRange(ValueRange<double> range)
    {
        this.secondRange = range;
    }

    /// <summary>
    /// The field numbers 1 to 4 here must match the cases in ReadFrom. An unset value is written as
    /// an absent optional field.
    /// </summary>
    public void WriteTo(AnnotationWriter writer)
    {
        writer.Write(HiveBlockKind.BeginOfAdditionalCondition);
        // Only the low byte of the kind is written, and ReadFrom casts back through byte the same
        // way, so both sides agree on the narrowing.
        MeasurementHelpers.WriteField(writer, 1u, new FixedUInt((byte)this.GetKind()));
        MeasurementHelpers.WriteField(writer, 2u, this.GetValue());
        MeasurementHelpers.WriteField(writer, 3u, this.GetFirstRange());
        MeasurementHelpers.WriteField(writer, 4u, this.GetSecondRange());
        writer.Write(HiveBlockKind.EndOfAdditionalCondition);
    }

    public void ReadFrom(DataReader reader)
    {
        reader.ExpectDataKind(HiveBlockKind.BeginOfAdditionalCondition);

        // The loop reads fields while the next item is a positive fixint. The item that stops it
        // must then be the end marker, or ExpectDataKind rejects the block.
        while (reader.IsPositiveFixInt())
        {
            var code = reader.ReadUInt();
            switch (code)
            {
                case 1:
                    // A field that never appears leaves its member untouched, so on a new instance
                    // the value stays null and the ranges and kind stay at their defaults.
                    this.SetKind((ConditionKind)(byte)reader.ReadUInt());
                    break;
                case 2:
                    this.SetValue(reader.ReadDouble());
                    break;
                case 3:
                    {
                        // A range is read as two doubles, min first and then max.
                        var min = reader.ReadDouble();
                        var max = reader.ReadDouble();
                        this.SetFirstRange(new ValueRange<double>(min, max));
                        break;
                    }
                case 4:
                    {
                        var min = reader.ReadDouble();
                        var max = reader.ReadDouble();
                        this.SetSecondRange(new ValueRange<double>(min, max));
                        break;
                    }
                default:
                    // An unknown field's value is read and discarded so the next field number
                    // stays aligned.
                    reader.ReadTypedValue(out _);
                    break;
            }
        }

        reader.ExpectDataKind(HiveBlockKind.EndOfAdditionalCondition);
    }

    public override bool Equals(object? obj)
    {
        return this.Equals(obj as AdditionalCondition);
    }

    public bool Equals(AdditionalCondition? other)
    {
        // The value compares nullable doubles with ==: two nulls are equal, null and a number are
        // not, and NaN never equals NaN.
        return other is not null &&
               this.GetKind() == other.GetKind() &&
               this.GetValue() == other.GetValue() &&
               EqualityComparer<ValueRange<double>>.Default.Equals(this.GetFirstRange(), other.GetFirstRange()) &&
               EqualityComparer<ValueRange<double>>.Default.Equals(this.GetSecondRange(), other.GetSecondRange());
    }

    public override int GetHashCode()
    {
        // Mixes the same four fields that Equals compares, so equal instances get equal hashes.
        var hashCode = 1177448977 + this.GetKind().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetValue().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.GetFirstRange());
        hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.GetSecondRange());
        return hashCode;
    }

    public static bool operator ==(AdditionalCondition? left, AdditionalCondition? right)
    {
        // The default comparer returns true when both sides are null and false when only one is,
        // and otherwise calls Equals(AdditionalCondition).
        return EqualityComparer<AdditionalCondition?>.Default.Equals(left, right);
    }

    public static bool operator !=(AdditionalCondition? left, AdditionalCondition? right)
    {
        return !(left == right);
    }

    // The getters of the scan-mode part of an acquisition record.
    public ScanKind GetScanKind() => this.GetKind();

    public double? GetTargetMz() => this.GetValue();

    /// <summary>
    /// The Q1 range is the first range (field 3) and the Q3 range is the second (field 4).
    /// </summary>
    public ValueRange<double> GetQ1Range() => this.GetFirstRange();

    public ValueRange<double> GetQ3Range() => this.GetSecondRange();
}
