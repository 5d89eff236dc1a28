/*
 * Holds one signal's settings, copied from an AnalysisOptions in the constructor, and writes them
 * through a CompressedHiveWriter as a header chunk made of numbered fields. Each field has a plain
 * getter and setter. WriteTo, Equals and GetHashCode read the fields only through these getters,
 * so they see whatever the setters last stored. Equality and hashing cover all seven fields, and
 * the two nested records are compared by their own equality.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed partial class SignalSettings : IEquatable<SignalSettings> {
    private ushort? channelId;
    private AlroliaPolarityTypes polarity;
    private double? threshold;
    private AlroliaValueRange<double> range;
    private uint mask;
    private NestedRecord innerBlock;
    private ChildRecord extension;

    /// <summary>
    /// The option methods do not match the field names one for one: the channel id is taken from
    /// ThresholdCode, the threshold from UpperBound and the mask from FrameSize.
    /// </summary>
    public SignalSettings(AnalysisOptions options) {
        SetChannelId(options.ThresholdCode());
        SetPolarity(options.Polarity());
        SetThreshold(options.UpperBound());
        SetRange(options.AmplitudeRange());
        SetMask(options.FrameSize());
        InitializeInnerBlock(options);
        InitializeExtension(options);
    }

    public ushort? GetChannelId() {
        return channelId;
    }

    public void SetChannelId(ushort? value) {
        channelId = value;
    }

    public AlroliaPolarityTypes GetPolarity() {
        return polarity;
    }

    public void SetPolarity(AlroliaPolarityTypes value) {
        polarity = value;
    }

    public double? GetThreshold() {
        return threshold;
    }

    public void SetThreshold(double? value) {
        threshold = value;
    }

    public AlroliaValueRange<double> GetRange() {
        return range;
    }

    public void SetRange(AlroliaValueRange<double> value) {
        range = value;
    }

    public uint GetMask() {
        return mask;
    }

    public void SetMask(uint value) {
        mask = value;
    }

    public NestedRecord GetInnerBlock() {
        return innerBlock;
    }

    public void SetInnerBlock(NestedRecord value) {
        innerBlock = value;
    }

    public ChildRecord GetExtension() {
        return extension;
    }

    public void SetExtension(ChildRecord value) {
        extension = value;
    }

    /// <summary>
    /// Writes a Header marker, then each field as its tag number (1 to 7) followed by its value.
    /// Polarity is skipped when it equals the enum default, the mask when it is 0, and the records
    /// when they are null. Fields 1, 2 and 4 go through MetadataCodec, which handles their null
    /// case. For example, with only a channel id set, the output is Header, field 1, then the
    /// closing marker.
    /// </summary>
    public void WriteTo(CompressedHiveWriter writer) {
        writer.Write(ChunkId.Header);
        MetadataCodec.WriteOptionalField(writer, 1u, GetChannelId());
        MetadataCodec.WriteOptionalField(writer, 2u, GetThreshold());
        if (GetPolarity() != default(AlroliaPolarityTypes)) {
            writer.Write(new SectionTag(3u));
            // The polarity is written as its numeric enum value.
            writer.Write(new SectionTag((uint)GetPolarity()));
        }
        MetadataCodec.WriteOptionalField(writer, 4u, GetRange());
        if (GetMask() != 0) {
            writer.Write(new SectionTag(5u));
            writer.Write(new SectionTag(GetMask()));
        }
        if (GetInnerBlock() != null) {
            writer.Write(new SectionTag(6u));
            // The record writes its own content straight after tag 6, with no length in front of
            // it.
            GetInnerBlock().WriteTo(writer);
        }
        if (GetExtension() != null) {
            writer.Write(new SectionTag(7u));
            GetExtension().WriteTo(writer);
        }
        // Header combined with End closes the chunk that the first write opened.
        writer.Write(ChunkId.Header | ChunkId.End);
    }

    public override bool Equals(object obj) {
        return Equals(obj as SignalSettings);
    }

    /// <summary>
    /// The lifted == on nullables treats two null values as equal. A NaN threshold, however,
    /// compares unequal, so such an instance is not equal even to itself.
    /// </summary>
    public bool Equals(SignalSettings other) {
        return (object)other != null &&
               GetChannelId() == other.GetChannelId() &&
               GetPolarity() == other.GetPolarity() &&
               GetThreshold() == other.GetThreshold() &&
               EqualityComparer<AlroliaValueRange<double>>.Default.Equals(GetRange(), other.GetRange()) &&
               GetMask() == other.GetMask() &&
               EqualityComparer<NestedRecord>.Default.Equals(GetInnerBlock(), other.GetInnerBlock()) &&
               EqualityComparer<ChildRecord>.Default.Equals(GetExtension(), other.GetExtension());
    }

    public override int GetHashCode() {
        // A null nullable hashes to 0, and the default comparer gives null records 0, so empty
        // fields still add a fixed value.
        int hashCode = -2145120830 + GetChannelId().GetHashCode();
        hashCode = hashCode * -1521134295 + GetPolarity().GetHashCode();
        hashCode = hashCode * -1521134295 + GetThreshold().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(GetRange());
        hashCode = hashCode * -1521134295 + GetMask().GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<NestedRecord>.Default.GetHashCode(GetInnerBlock());
        hashCode = hashCode * -1521134295 + EqualityComparer<ChildRecord>.Default.GetHashCode(GetExtension());
        return hashCode;
    }

    public static bool operator ==(SignalSettings left, SignalSettings right) {
        // The default comparer makes two nulls equal and a single null unequal without calling
        // Equals on a null reference.
        return EqualityComparer<SignalSettings>.Default.Equals(left, right);
    }

    public static bool operator !=(SignalSettings left, SignalSettings right) {
        return !(left == right);
    }
}
