/*
 * Holds a device value, an optional channel, an optional threshold and a label, and compares
 * records field by field. WriteTo passes the four fields to a.ij as numbered fields 1 to 4,
 * between writer.agf calls with 36 and 37.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class InstrumentRecord : IEquatable<InstrumentRecord>
{
    public InstrumentRecord()
    {
    }

    private hz device;

    private int? channel;

    private double? threshold;

    private string label;

    public hz GetDevice()
    {
        return device;
    }

    public void SetDevice(hz value)
    {
        device = value;
    }

    public int? GetChannel()
    {
        return channel;
    }

    public void SetChannel(int? value)
    {
        channel = value;
    }

    public double? GetThreshold()
    {
        return threshold;
    }

    public void SetThreshold(double? value)
    {
        threshold = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public void WriteTo(bk writer)
    {
        writer.agf((hn)36u);
        // The device is cast to byte and wrapped in ab. Channel, threshold and label are passed on
        // unchanged, nulls included.
        a.ij(writer, 1u, new ab((byte)GetDevice()));
        a.ij(writer, 2u, GetChannel());
        a.ij(writer, 3u, GetThreshold());
        a.ij(writer, 4u, GetLabel());
        writer.agf((hn)37u);
    }

    public override bool Equals(object other)
    {
        return Equals(other as InstrumentRecord);
    }

    public bool Equals(InstrumentRecord other)
    {
        if ((object)other != null && GetDevice() == other.GetDevice())
        {
            int? ownChannel = GetChannel();
            int? otherChannel = other.GetChannel();
            // Both values and both HasValue flags must agree, so two nulls are equal but null and
            // 0 are not.
            if (ownChannel.GetValueOrDefault() == otherChannel.GetValueOrDefault() & ownChannel.HasValue == otherChannel.HasValue)
            {
                double? ownThreshold = GetThreshold();
                double? otherThreshold = other.GetThreshold();
                if (ownThreshold.GetValueOrDefault() == otherThreshold.GetValueOrDefault() & ownThreshold.HasValue == otherThreshold.HasValue)
                {
                    // Labels are compared ordinally and case-sensitively, and two null labels are
                    // equal.
                    return GetLabel() == other.GetLabel();
                }
            }
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Hashes the same four fields that Equals compares. A null channel or threshold hashes as
        // 0.
        return (((1177448977 + GetDevice().GetHashCode()) * -1521134295 + GetChannel().GetHashCode()) * -1521134295 + GetThreshold().GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GetLabel());
    }

    public static bool operator ==(InstrumentRecord left, InstrumentRecord right)
    {
        // EqualityComparer.Default handles nulls: two null records are equal, and a null record is
        // unequal to any non-null one.
        return EqualityComparer<InstrumentRecord>.Default.Equals(left, right);
    }

    public static bool operator !=(InstrumentRecord left, InstrumentRecord right)
    {
        return !(left == right);
    }
}
