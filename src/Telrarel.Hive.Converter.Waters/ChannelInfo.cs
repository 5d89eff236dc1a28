/*
 * ChannelInfo holds one channel's offset, code list, optional threshold, value bounds, signal
 * source settings and level. The options constructor builds the source settings first, then
 * derives threshold and bounds from them. WriteTo puts level, threshold, bounds and codes between
 * start and end chunk markers, under field numbers 1 to 4; offset and source are not written.
 * Equality and hashing cover all six fields.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed partial class ChannelInfo : IEquatable<ChannelInfo>
{
    private int offset;

    private int[] codes;

    private double? threshold;

    private AlroliaValueRange<double> bounds;

    private SignalSettings source;

    private int level;

    public ChannelInfo() { }

    public ChannelInfo(AnalysisOptions options)
    {
        SetSource(new SignalSettings(options));

        // A missing extension counts as a full scan, so it is not full only when an extension
        // exists and its kind is something other than Full.
        var isNotFullScan = GetSource().GetExtension() != null
                            && !(GetSource().GetExtension().GetKind() == RangeKind.Full);

        // The cast gives the conditional a common double? type with null; threshold and bounds are
        // set only for a full scan and stay null otherwise.
        SetThreshold(isNotFullScan ? (double?)null : options.Midpoint());

        SetBounds(isNotFullScan ? null : options.FrequencyRange());
    }

    public int GetOffset()
    {
        return offset;
    }

    public void SetOffset(int value)
    {
        offset = value;
    }

    public int[] GetCodes()
    {
        return codes;
    }

    public void SetCodes(int[] value)
    {
        codes = value;
    }

    public double? GetThreshold()
    {
        return threshold;
    }

    public void SetThreshold(double? value)
    {
        threshold = value;
    }

    public AlroliaValueRange<double> GetBounds()
    {
        return bounds;
    }

    public void SetBounds(AlroliaValueRange<double> value)
    {
        bounds = value;
    }

    public SignalSettings GetSource()
    {
        return source;
    }

    public void SetSource(SignalSettings value)
    {
        source = value;
    }

    public int GetLevel()
    {
        return level;
    }

    public void SetLevel(int value)
    {
        level = value;
    }

    public void WriteTo(CompressedHiveWriter writer)
    {
        writer.Write(ChunkId.ChannelInfoStart);

        // Level is wrapped in int? to fit the optional-field call, so unlike the other three
        // fields it is never null here.
        MetadataCodec.WriteOptionalField(writer, 1u, new int?(GetLevel()));
        MetadataCodec.WriteOptionalField(writer, 2u, GetThreshold());
        MetadataCodec.WriteOptionalField(writer, 3u, GetBounds());
        MetadataCodec.WriteOptionalField(writer, 4u, GetCodes());

        writer.Write(ChunkId.ChannelInfoEnd);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ChannelInfo);
    }

    public bool Equals(ChannelInfo other)
    {
        // The object cast keeps the null test from calling the overloaded == operator and
        // recursing; the codes arrays compare by reference through the default comparer.
        return (object)other != null
               && GetOffset() == other.GetOffset()
               && EqualityComparer<int[]>.Default.Equals(GetCodes(), other.GetCodes())
               && GetThreshold() == other.GetThreshold()
               && EqualityComparer<AlroliaValueRange<double>>.Default.Equals(GetBounds(), other.GetBounds())
               && EqualityComparer<SignalSettings>.Default.Equals(GetSource(), other.GetSource())
               && GetLevel() == other.GetLevel();
    }

    public override int GetHashCode()
    {
        // Overflow is expected while mixing each field into the hash, and unchecked lets it wrap
        // instead of throwing.
        unchecked
        {
            var hash = 1116728640;
            hash = hash * -1521134295 + GetOffset().GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(GetCodes());
            hash = hash * -1521134295 + GetThreshold().GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(GetBounds());
            hash = hash * -1521134295 + EqualityComparer<SignalSettings>.Default.GetHashCode(GetSource());
            hash = hash * -1521134295 + GetLevel().GetHashCode();
            return hash;
        }
    }

    public static bool operator ==(ChannelInfo left, ChannelInfo right)
    {
        // The default comparer treats two nulls as equal and a single null as unequal before it
        // calls Equals.
        return EqualityComparer<ChannelInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(ChannelInfo left, ChannelInfo right)
    {
        return !(left == right);
    }
}
