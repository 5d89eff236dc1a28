/// <summary>
/// Pairs a long start value with an int offset; GetEndValue adds them, so value 100 with offset 24
/// gives 124. Both stay zero until set.
/// </summary>
internal sealed class OffsetValue
{
	#region Fields

	private long _value;

	private int _offset;

	#endregion Fields

	#region Constructors

	internal OffsetValue()
	{ }

	#endregion Constructors

	#region Accessors

	public long GetValue()
	{
		return this._value;
	}

	public void SetValue(long value)
	{
		this._value = value;
	}

	public int GetOffset()
	{
		return this._offset;
	}

	public void SetOffset(int value)
	{
		this._offset = value;
	}

	public long GetEndValue()
	{
		return GetValue() + GetOffset();
	}

	#endregion Accessors
}
