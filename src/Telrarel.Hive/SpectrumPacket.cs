/*
 * Models the acquisition condition of a spectrum in two layers. ConditionEntry holds the condition
 * fields and is filled either from a SpectrumDescription or by ReadFrom, which hands nested blocks
 * to CacheOptions and AdditionalCondition on the same reader. ConditionRecord wraps one
 * ConditionEntry together with record-level fields and forwards most condition getters to it. Both
 * ReadFrom methods walk numbered fields between the acquisition-condition markers and skip unknown
 * numbers. Both types define value equality, and ConditionRecord's equality reaches into the held
 * entry.
 */
using System;
using System.Collections.Generic;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;

internal sealed class ConditionEntry : IEquatable<ConditionEntry?>
{
    private ushort? channel;
    private PolarityTypes polarity;
    private double? threshold;
    private ValueRange<double> range;
    private uint sampleCount;
    private SpectrumTypes spectrumType;
    private CacheOptions settings;
    private AdditionalCondition additional;

    public ConditionEntry()
    { }

    /// <summary>
    /// Copies the description's fields into the entry. Sample count and the additional condition
    /// keep their defaults, and settings are only set when ApplyFilterSource finds a match.
    /// </summary>
    public ConditionEntry(SpectrumDescription description)
    {
        this.SetChannel(description.GetChargeState());
        this.SetPolarity(description.GetPolarity());
        this.SetThreshold(description.GetMaximumMz());
        this.SetRange(description.GetIsolationRange());
        // IsProfile is three-state: null gives NotDefined, true gives Profile and false gives
        // Centroid.
        this.SetSpectrumType(description.GetIsProfile().HasValue
            ? description.GetIsProfile().Value ? SpectrumTypes.Profile : SpectrumTypes.Centroid
            : SpectrumTypes.NotDefined);

        this.ApplyFilterSource(description);
    }

    public ushort? GetChannel()
    {
        return this.channel;
    }

    public void SetChannel(ushort? channel)
    {
        this.channel = channel;
    }

    public PolarityTypes GetPolarity()
    {
        return this.polarity;
    }

    public void SetPolarity(PolarityTypes polarity)
    {
        this.polarity = polarity;
    }

    public double? GetThreshold()
    {
        return this.threshold;
    }

    public void SetThreshold(double? threshold)
    {
        this.threshold = threshold;
    }

    public ValueRange<double> GetRange()
    {
        return this.range;
    }

    public void SetRange(ValueRange<double> range)
    {
        this.range = range;
    }

    public uint GetSampleCount()
    {
        return this.sampleCount;
    }

    public void SetSampleCount(uint sampleCount)
    {
        this.sampleCount = sampleCount;
    }

    public SpectrumTypes GetSpectrumType()
    {
        return this.spectrumType;
    }

    public void SetSpectrumType(SpectrumTypes spectrumType)
    {
        this.spectrumType = spectrumType;
    }

    public CacheOptions GetSettings()
    {
        return this.settings;
    }

    public void SetSettings(CacheOptions settings)
    {
        this.settings = settings;
    }

    public AdditionalCondition GetAdditional()
    {
        return this.additional;
    }

    public void SetAdditional(AdditionalCondition additional)
    {
        this.additional = additional;
    }

    public void ApplyFilterSource(SpectrumDescription description)
    {
        // Without a retention time nothing is set, so settings keep whatever value they had, which
        // is null in a new entry.
        if (!description.GetRetentionTime().HasValue)
            return;

        // The three annotation keys are tried in order and the first one present wins. A
        // description that carries several keys gets only the first kind. The key's value is
        // ignored.
        if (description.GetAnnotations().TryGetValue(StringTable.Lookup(-591047829), out _))
        {
            var options = new CacheOptions();
            options.SetKind(SourceKind.Selected);
            // In every branch the retention time becomes the ratio, and only the kind differs.
            options.SetRatio(description.GetRetentionTime());
            this.SetSettings(options);
        }
        else if (description.GetAnnotations().TryGetValue(StringTable.Lookup(-591047853), out _))
        {
            var options = new CacheOptions();
            options.SetKind(SourceKind.Isolation);
            options.SetRatio(description.GetRetentionTime());
            this.SetSettings(options);
        }
        else if (description.GetAnnotations().TryGetValue(StringTable.Lookup(-591047874), out _))
        {
            var options = new CacheOptions();
            options.SetKind(SourceKind.Mobility);
            options.SetRatio(description.GetRetentionTime());
            this.SetSettings(options);
        }
    }

    public void ReadFrom(DataReader reader)
    {
        // Fields 1 to 7 map to the members below. A field that is absent leaves its member as it
        // was.
        reader.ExpectDataKind(HiveBlockKind.BeginOfAcquisitionCondition);

        while (reader.IsPositiveFixInt())
        {
            var code = reader.ReadUInt();
            switch (code)
            {
                case 1:
                    this.SetChannel(reader.ReadUInt16());
                    break;
                case 2:
                    this.SetThreshold(reader.ReadDouble());
                    break;
                case 3:
                    // Polarity is cast straight from the uint. Spectrum type, on field 5, is
                    // narrowed through byte first.
                    this.SetPolarity((PolarityTypes)reader.ReadUInt());
                    break;
                case 4:
                    {
                        var min = reader.ReadDouble();
                        var max = reader.ReadDouble();
                        this.SetRange(new ValueRange<double>(min, max));
                        break;
                    }

                case 5:
                    this.SetSpectrumType((SpectrumTypes)(byte)reader.ReadUInt());
                    break;
                case 6:
                    // A fresh CacheOptions is created before its nested block is read, so the
                    // block starts from defaults and replaces any earlier settings.
                    this.SetSettings(new CacheOptions());
                    this.GetSettings().ReadFrom(reader);
                    break;
                case 7:
                    this.SetAdditional(new AdditionalCondition());
                    // AdditionalCondition.ReadFrom consumes its own begin and end markers, so when
                    // it returns, the outer loop resumes at the next field number.
                    this.GetAdditional().ReadFrom(reader);
                    break;
                default:
                    // An unknown field's value is read and discarded so the following fields stay
                    // aligned.
                    reader.ReadTypedValue(out _);
                    break;
            }
        }

        reader.ExpectDataKind(HiveBlockKind.EndOfAcquisitionCondition);
    }

    public override bool Equals(object? obj)
    {
        return this.Equals(obj as ConditionEntry);
    }

    public bool Equals(ConditionEntry? other)
    {
        // Sample count is not part of equality or the hash. Nullable members compare by value, and
        // two nulls count as equal.
        return other is not null &&
               this.GetChannel() == other.GetChannel() &&
               this.GetPolarity() == other.GetPolarity() &&
               this.GetThreshold() == other.GetThreshold() &&
               EqualityComparer<ValueRange<double>>.Default.Equals(this.GetRange(), other.GetRange()) &&
               this.GetSpectrumType() == other.GetSpectrumType() &&
               EqualityComparer<CacheOptions>.Default.Equals(this.GetSettings(), other.GetSettings()) &&
               EqualityComparer<AdditionalCondition>.Default.Equals(this.GetAdditional(), other.GetAdditional());
    }

    public override int GetHashCode()
    {
        // Mixes the same seven members that Equals compares, so equal entries hash alike.
        var hashCode = -2145120830 + this.GetChannel().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetPolarity().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetThreshold().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.GetRange());
        hashCode = hashCode * -1521134295 + this.GetSpectrumType().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<CacheOptions>.Default.GetHashCode(this.GetSettings());
        hashCode = hashCode * -1521134295 + EqualityComparer<AdditionalCondition>.Default.GetHashCode(this.GetAdditional());
        return hashCode;
    }

    public static bool operator ==(ConditionEntry? left, ConditionEntry? right)
    {
        return EqualityComparer<ConditionEntry?>.Default.Equals(left, right);
    }

    public static bool operator !=(ConditionEntry? left, ConditionEntry? right)
    {
        return !(left == right);
    }
}

/// <summary>
/// One condition record per spectrum. Channel, polarity, threshold, range, spectrum type, settings
/// and additional are read through the held ConditionEntry. Those getters, Equals and
/// GetHashCode therefore need the condition to be set first.
/// </summary>
internal sealed class ConditionRecord : IEquatable<ConditionRecord?>
{
    private int index;
    /// <summary>
    /// Codes, count and priority are not part of Equals or GetHashCode. Two records that differ
    /// only in these compare equal.
    /// </summary>
    private int[] codes;
    private double? duration;
    private ValueRange<double> span;
    private int count;
    private int priority;
    private ConditionEntry condition;

    public ConditionRecord()
    { }

    /// <summary>
    /// Builds the entry from the same description, then takes duration from GetPrecursorMz and span
    /// from GetMassRange. Index, codes, count and priority stay at their defaults.
    /// </summary>
    public ConditionRecord(SpectrumDescription description)
    {
        this.SetCondition(new ConditionEntry(description));
        this.SetDuration(description.GetPrecursorMz());
        this.SetSpan(description.GetMassRange());
    }

    public int GetIndex()
    {
        return this.index;
    }

    public void SetIndex(int index)
    {
        this.index = index;
    }

    public int[] GetCodes()
    {
        return this.codes;
    }

    public void SetCodes(int[] codes)
    {
        this.codes = codes;
    }

    public double? GetDuration()
    {
        return this.duration;
    }

    public void SetDuration(double? duration)
    {
        this.duration = duration;
    }

    public ValueRange<double> GetSpan()
    {
        return this.span;
    }

    public void SetSpan(ValueRange<double> span)
    {
        this.span = span;
    }

    public ushort? GetChannel()
    {
        return this.GetCondition().GetChannel();
    }

    public PolarityTypes GetPolarity()
    {
        return this.GetCondition().GetPolarity();
    }

    public double? GetThreshold()
    {
        return this.GetCondition().GetThreshold();
    }

    public ValueRange<double> GetRange()
    {
        return this.GetCondition().GetRange();
    }

    public int GetCount()
    {
        return this.count;
    }

    public void SetCount(int count)
    {
        this.count = count;
    }

    public SpectrumTypes GetSpectrumType()
    {
        return this.GetCondition().GetSpectrumType();
    }

    public CacheOptions GetSettings()
    {
        return this.GetCondition().GetSettings();
    }

    public AdditionalCondition GetAdditional()
    {
        return this.GetCondition().GetAdditional();
    }

    public int GetPriority()
    {
        return this.priority;
    }

    public void SetPriority(int priority)
    {
        this.priority = priority;
    }

    public ConditionEntry GetCondition()
    {
        return this.condition;
    }

    public void SetCondition(ConditionEntry condition)
    {
        this.condition = condition;
    }

    /// <summary>
    /// Only priority, duration, span and codes are read here. The condition, index and count are
    /// not filled. The block uses the same begin and end markers as ConditionEntry.
    /// </summary>
    public void ReadFrom(DataReader reader)
    {
        // Field 1 here is priority, while in ConditionEntry field 1 is the channel. Numbers are
        // only meaningful within their block.
        reader.ExpectDataKind(HiveBlockKind.BeginOfAcquisitionCondition);
        while (reader.IsPositiveFixInt())
        {
            uint code = reader.ReadUInt();

            switch (code)
            {
                case 1:
                    // A block read by this method can't be told apart from a ConditionEntry block
                    // by its markers, so the caller has to know which of the two it is reading.
                    this.SetPriority(reader.ReadInt32());
                    break;
                case 2:
                    this.SetDuration(reader.ReadDouble());
                    break;
                case 3:
                    var min = reader.ReadDouble();
                    var max = reader.ReadDouble();
                    this.SetSpan(new ValueRange<double>(min, max));
                    break;
                case 4:
                    // The array that is read replaces any earlier codes array; it is not merged
                    // into it.
                    this.SetCodes(reader.ReadAsArrayInt32());
                    break;
                default:
                    reader.ReadTypedValue(out _);
                    break;
            }
        }
        reader.ExpectDataKind(HiveBlockKind.EndOfAcquisitionCondition);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ConditionRecord);
    }

    public bool Equals(ConditionRecord? other)
    {
        // Compares the index, the forwarded condition fields, duration and span. The condition
        // getters throw when either record has no condition.
        return other is not null &&
               this.GetIndex() == other.GetIndex() &&
               this.GetChannel() == other.GetChannel() &&
               this.GetPolarity() == other.GetPolarity() &&
               this.GetThreshold() == other.GetThreshold() &&
               this.GetDuration() == other.GetDuration() &&
               EqualityComparer<ValueRange<double>>.Default.Equals(this.GetRange(), other.GetRange()) &&
               EqualityComparer<ValueRange<double>>.Default.Equals(this.GetSpan(), other.GetSpan()) &&
               this.GetSpectrumType() == other.GetSpectrumType() &&
               EqualityComparer<CacheOptions>.Default.Equals(this.GetSettings(), other.GetSettings()) &&
               EqualityComparer<AdditionalCondition>.Default.Equals(this.GetAdditional(), other.GetAdditional());
    }

    public override int GetHashCode()
    {
        // Hashes the same members that Equals compares, in the same order.
        var hashCode = -961637349 + this.GetIndex().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetChannel().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetPolarity().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetThreshold().GetHashCode();
        hashCode = hashCode * -1521134295 + this.GetDuration().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.GetRange());
        hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.GetSpan());
        hashCode = hashCode * -1521134295 + this.GetSpectrumType().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<CacheOptions>.Default.GetHashCode(this.GetSettings());
        hashCode = hashCode * -1521134295 + EqualityComparer<AdditionalCondition>.Default.GetHashCode(this.GetAdditional());
        return hashCode;
    }

    public static bool operator ==(ConditionRecord? left, ConditionRecord? right)
    {
        // The default comparer handles nulls, so the operator is safe to use with null on either
        // side.
        return EqualityComparer<ConditionRecord?>.Default.Equals(left, right);
    }

    public static bool operator !=(ConditionRecord? left, ConditionRecord? right)
    {
        return !(left == right);
    }

    // The getters of an acquisition record (AcquisitionRecord) that the public
    // AcquisitionCondition is built from; they name the fields above by their meaning.
    internal ushort? GetMsLevel() => this.GetChannel();

    internal ValueRange<double> GetMassRange() => this.GetRange();

    internal double? GetCollisionEnergy() => this.GetThreshold();

    /// <summary>
    /// The precursor value comes from duration, which is filled by GetPrecursorMz in the
    /// description constructor or by field 2 in ReadFrom.
    /// </summary>
    internal double? GetPrecursorValue() => this.GetDuration();

    /// <summary>
    /// The precursor range comes from span, which is filled by GetMassRange or by field 3 in
    /// ReadFrom.
    /// </summary>
    internal ValueRange<double> GetPrecursorRange() => this.GetSpan();

    /// <summary>
    /// These last two forward through the held entry, so they also need the condition to be set.
    /// </summary>
    internal CacheOptions GetVendorInfo() => this.GetSettings();

    internal AdditionalCondition GetScanInfo() => this.GetAdditional();
}
