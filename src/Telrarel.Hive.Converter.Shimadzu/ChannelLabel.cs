/*
 * Holds a mutable pair of a short channel number and a string label with value semantics.
 * Equality, hashing and the == and != operators compare both fields, while ToString gets its field
 * text from AppendFields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class ChannelLabel : IEquatable<ChannelLabel>
{
	private short channel;

	private string label;

	protected Type EqualityType => typeof(ChannelLabel);

	public ChannelLabel(short channelValue, string labelValue)
	{
		channel = channelValue;
		label = labelValue;
	}

	protected ChannelLabel(ChannelLabel other)
	{
		channel = other.channel;
		label = other.label;
	}

	public short GetChannel()
	{
		return channel;
	}

	public void SetChannel(short value)
	{
		channel = value;
	}

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public override string ToString()
	{
		// Writes a resource prefix and opening text, then the fields. AppendFields always returns
		// true, so a space always comes before the closing brace.
		StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1556081592));
		stringBuilder.Append(ResourceStrings.GetString(-1556081576));
		if (AppendFields(stringBuilder))
		{
			stringBuilder.Append(' ');
		}
		stringBuilder.Append('}');
		return ((object)stringBuilder).ToString();
	}

	protected bool AppendFields(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException instead of overflowing when the stack is
		// nearly exhausted. A null label appends nothing.
		RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(ResourceStrings.GetString(-1556081582));
		builder.Append(GetChannel().ToString());
		builder.Append(ResourceStrings.GetString(-1556081618));
		builder.Append(GetLabel());
		return true;
	}

	public static bool operator !=(ChannelLabel left, ChannelLabel right)
	{
		return !(left == right);
	}

	public static bool operator ==(ChannelLabel left, ChannelLabel right)
	{
		// The reference check covers two nulls and the same instance. A null left with a non-null
		// right yields false without calling Equals.
		return (object)left == right || ((object)left != null && left.Equals(right));
	}

	public override int GetHashCode()
	{
		// Mixes the type hash, channel and label with the multiplier, wrapping on overflow, and a
		// null label hashes as 0. The setters change the hash, so don't mutate an instance while
		// it is a set or dictionary key.
		return (EqualityComparer<Type>.Default.GetHashCode(EqualityType) * -1521134295 + EqualityComparer<short>.Default.GetHashCode(channel)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(label);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as ChannelLabel);
	}

	public bool Equals(ChannelLabel other)
	{
		return (object)this == other || ((object)other != null && EqualityType == other.EqualityType && EqualityComparer<short>.Default.Equals(channel, other.channel) && EqualityComparer<string>.Default.Equals(label, other.label));
	}

	public ChannelLabel Clone()
	{
		return new ChannelLabel(this);
	}

	public void Deconstruct(out short channelValue, out string labelValue)
	{
		channelValue = GetChannel();
		labelValue = GetLabel();
	}
}
