/*
 * Holds one channel group: a ChannelInfo, an optional threshold and range, its index in the sorted
 * list, its peak indices and its channel rank. Equality and hashing cover all six fields. WriteTo
 * emits rank, threshold, range and indices as properties 1 to 4 between two chunk tags.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class ChannelGroup : IEquatable<ChannelGroup>
{
private int index;

private int[] indices;

private double? threshold;

private AlroliaValueRange<double> range;

private ChannelInfo channel;

private int rank;public ChannelGroup()
{
}

public ChannelGroup(SourceRecord record)
{
SetChannel(new ChannelInfo(record));

bool hasDetector;
// A channel counts as having a detector when bae() is set and its ban() is not AsAlways.
hasDetector = Channel().bae() != null && ! (Channel().bae().ban() == ChannelKind.AsAlways);

if (hasDetector)
{
SetThreshold(null);
}
else
{
double? value;
value = record.bsy();
SetThreshold(value);
}

// With a detector, both threshold and range stay null. Otherwise both come from the record.
SetRange(hasDetector ? null : record.bti());
}public int Index()
{
return index;

}
public void SetIndex(int value)
{
index = value;
}
public int[] Indices()
{
return indices;

}
public void SetIndices(int[] value)
{
indices = value;
}
public double? Threshold()
{
return threshold;

}
public void SetThreshold(double? value)
{
threshold = value;
}
public AlroliaValueRange<double> Range()
{
return range;

}
public void SetRange(AlroliaValueRange<double> value)
{
range = value;
}
public ChannelInfo Channel()
{
return channel;

}
public void SetChannel(ChannelInfo value)
{
channel = value;
}
public int Rank()
{
return rank;

}
public void SetRank(int value)
{
rank = value;
}
public void WriteTo(ChunkWriter writer)
{
writer.apm(ChunkTag.PrecursorMass);

// The property numbers fix the field order in the written chunk.
PropertyWriter.pw(writer, 1u, (int?)Rank());
PropertyWriter.pw(writer, 2u, Threshold());
PropertyWriter.pw(writer, 3u, Range());
PropertyWriter.pw(writer, 4u, Indices());

writer.apm(ChunkTag.PrecursorMassFragmentationEnergy);
}
public override bool Equals(object obj)
{
return Equals(obj as ChannelGroup);
}
public bool Equals(ChannelGroup other)
{
// EqualityComparer<int[]>.Default compares arrays by reference. Two groups whose indices hold the
// same numbers in different arrays are therefore unequal, while two null arrays are equal.
if (other != null && Index() == other.Index() && EqualityComparer<int[]>.Default.Equals(Indices(), other.Indices()))
{
double? left;
double? right;
left = Threshold();
right = other.Threshold();

// Comparing HasValue as well as the value keeps a null threshold from equalling 0.
if (left.GetValueOrDefault() == right.GetValueOrDefault() && left.HasValue == right.HasValue && (EqualityComparer<AlroliaValueRange<double>>.Default.Equals(Range(), other.Range()) && EqualityComparer<ChannelInfo>.Default.Equals(Channel(), other.Channel())))
{
return Rank() == other.Rank();
}

}

return false;

}

/// <summary>
/// The hash uses the same six fields as Equals, so equal groups hash alike. Changing a field after
/// the group is placed in a hash-based set changes its hash.
/// </summary>
public override int GetHashCode()
{
int hash;
hash = 1116728640 + Index().GetHashCode();
hash = hash * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(Indices());
hash = hash * -1521134295 + Threshold().GetHashCode();
hash = hash * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(Range());
hash = hash * -1521134295 + EqualityComparer<ChannelInfo>.Default.GetHashCode(Channel());
return hash * -1521134295 + Rank().GetHashCode();
}public static bool operator ==(ChannelGroup left, ChannelGroup right)
{
// The default comparer handles nulls, so two null groups are equal and a null and a non-null group
// are not.
return EqualityComparer<ChannelGroup>.Default.Equals(left, right);
}

public static bool operator !=(ChannelGroup left, ChannelGroup right)
{
return !(left == right);
}
}
