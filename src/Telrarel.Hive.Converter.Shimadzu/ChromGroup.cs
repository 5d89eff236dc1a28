/*
 * Holds a mass event, an identification table record and an internal string tag as a mutable
 * object that compares by value. Equals, GetHashCode and the == and != operators all use the same
 * four parts: the runtime type, the event, the record and the tag. Clone copies all three fields
 * through the protected copy constructor. ToString and Deconstruct expose only the event and the
 * record.
 */
using System.Collections.Generic;
using System.Text;
using System;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;

internal sealed class ChromGroup : IEquatable<ChromGroup>
{
    MassEventInfo eventInfo;

    IdentTableRecord context;

    string tag;

    public ChromGroup(MassEventInfo eventInfo, IdentTableRecord context)
    {
        this.eventInfo = eventInfo;
        this.context = context;
    }

    /// <summary>
    /// Takes the first two tuple items through the public constructor and stores the third as the
    /// tag.
    /// </summary>
    internal ChromGroup((MassEventInfo, IdentTableRecord, string) values)
        : this(values.Item1, values.Item2)
    {
        SetTag(values.Item3);
    }

    protected ChromGroup(ChromGroup original)
    {
        eventInfo = original.eventInfo;
        context = original.context;
        tag = original.tag;
    }

    protected Type RuntimeType => typeof(ChromGroup);

    public MassEventInfo GetEventInfo()
    {
        return eventInfo;
    }

    public void SetEventInfo(MassEventInfo value)
    {
        eventInfo = value;
    }

    public IdentTableRecord GetContext()
    {
        return context;
    }

    public void SetContext(IdentTableRecord value)
    {
        context = value;
    }

    internal string GetTag()
    {
        return tag;
    }

    internal void SetTag(string value)
    {
        tag = value;
    }

    /// <summary>
    /// AppendMembers returns true in every case, so a space always comes before the closing brace.
    /// The tag is never printed, so two unequal groups can print the same text.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556081763));
        builder.Append(ResourceStrings.GetString(-1556081576));
        if (AppendMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly used up, which stops
        // runaway recursion if an appended member's ToString leads back here.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(ResourceStrings.GetString(-1556081803));
        builder.Append(GetEventInfo());
        builder.Append(ResourceStrings.GetString(-1556081854));
        builder.Append(GetContext());
        return true;
    }

    public static bool operator !=(ChromGroup left, ChromGroup right)
    {
        return !(left == right);
    }

    public static bool operator ==(ChromGroup left, ChromGroup right)
    {
        if ((object)left != null)
        {
            return left.Equals(right);
        }

        return object.ReferenceEquals(left, right);
    }

    /// <summary>
    /// Hashes the same four parts that Equals compares, so equal groups hash alike. Every part can
    /// be changed through a setter, so changing a group while it is a dictionary key or in a hash
    /// set leaves it filed under its old hash.
    /// </summary>
    public override int GetHashCode()
    {
        return ((EqualityComparer<Type>.Default.GetHashCode(RuntimeType) * -1521134295 + EqualityComparer<MassEventInfo>.Default.GetHashCode(eventInfo)) * -1521134295 + EqualityComparer<IdentTableRecord>.Default.GetHashCode(context)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(tag);
    }

    public override bool Equals(object other)
    {
        return Equals(other as ChromGroup);
    }

    public bool Equals(ChromGroup other)
    {
        if (object.ReferenceEquals(this, other))
        {
            return true;
        }

        return (object)other != null && RuntimeType == other.RuntimeType && EqualityComparer<MassEventInfo>.Default.Equals(eventInfo, other.eventInfo) && EqualityComparer<IdentTableRecord>.Default.Equals(context, other.context) && EqualityComparer<string>.Default.Equals(tag, other.tag);
    }

    public ChromGroup Clone()
    {
        return new ChromGroup(this);
    }

    /// <summary>
    /// Yields only the event and the record, so a pattern such as var (e, c) = group ignores the
    /// tag.
    /// </summary>
    public void Deconstruct(out MassEventInfo eventInfo, out IdentTableRecord context)
    {
        eventInfo = GetEventInfo();
        context = GetContext();
    }
}
