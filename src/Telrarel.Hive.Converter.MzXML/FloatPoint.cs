/*
 * Small data holders for conversion: a float x/y pair, a pair of CV ids, and a binary chunk
 * holding a stream position and a ResultDispatcher. There is also a placeholder type, a scan
 * record with its peak arrays, and a CV parameter made of an id, a text value and a unit id. Only
 * CvParam carries behavior, namely typed conversion of its text and equality based on its ids.
 */
using System;
using System.Collections.Generic;

using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;

internal struct FloatPoint
{
	#region Public fields

	public float X;

	public float Y;

	#endregion Public fields

	#region Constructors

	public FloatPoint(float x_, float y_)
	{
		X = x_;
		Y = y_;
	}

	#endregion Constructors

	#region Instance methods

	public override string ToString()
	{
		return string.Format("({0},{1})", this.X, this.Y);
	}

	#endregion Instance methods
}

internal struct CvTermPair
{
	#region Fields

	private PWizCV.CVID _firstId;

	private PWizCV.CVID _secondId;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// Chaining to this() zeroes both fields first, which C# requires before a struct constructor
	/// may call the instance setters.
	/// </summary>
	internal CvTermPair(PWizCV.CVID firstId_, PWizCV.CVID secondId_)
		: this()
	{
		this.SetFirstId(firstId_);
		this.SetSecondId(secondId_);
	}

	#endregion Constructors

	#region Accessors

	internal PWizCV.CVID GetFirstId()
	{
		return this._firstId;
	}

	internal void SetFirstId(PWizCV.CVID value)
	{
		this._firstId = value;
	}

	internal PWizCV.CVID GetSecondId()
	{
		return this._secondId;
	}

	internal void SetSecondId(PWizCV.CVID value)
	{
		this._secondId = value;
	}

	#endregion Accessors
}

internal sealed class BinaryChunk
{
	#region Fields

	private long _position;

	/// <summary>
	/// Each chunk starts with its own ResultDispatcher, so GetData returns null only after SetData
	/// is given null.
	/// </summary>
	private ResultDispatcher _data = new ResultDispatcher();

	#endregion Fields

	#region Constructors

	public BinaryChunk()
	{ }

	#endregion Constructors

	#region Accessors

	internal long GetPosition()
	{
		return this._position;
	}

	internal void SetPosition(long value)
	{
		this._position = value;
	}

	internal ResultDispatcher GetData()
	{
		return this._data;
	}

	internal void SetData(ResultDispatcher value)
	{
		this._data = value;
	}

	#endregion Accessors
}

internal sealed class NullPlaceholder
{
	#region Constructors

	public NullPlaceholder()
	{ }

	#endregion Constructors
}

internal sealed class ScanRecord : CvParamContainer
{
	#region Fields

	private string _id;

	private string _name;

	private int _index;

	private Instrument _precursor;

	private Peak _scan;

	private ReferenceHolder _location;

	/// <summary>
	/// Created once and returned by GetPeaks with no setter, so the record's peaks are filled by
	/// adding to the returned list.
	/// </summary>
	private readonly IList<ArrayDataValue> _peaks = new List<ArrayDataValue>();

	#endregion Fields

	#region Constructors

	public ScanRecord()
	{ }

	#endregion Constructors

	#region Accessors

	internal string GetId()
	{
		return this._id;
	}

	internal void SetId(string value)
	{
		this._id = value;
	}

	internal string GetName()
	{
		return this._name;
	}

	internal void SetName(string value)
	{
		this._name = value;
	}

	internal int GetIndex()
	{
		return this._index;
	}

	internal void SetIndex(int value)
	{
		this._index = value;
	}

	internal Instrument GetPrecursor()
	{
		return this._precursor;
	}

	internal void SetPrecursor(Instrument value)
	{
		this._precursor = value;
	}

	internal Peak GetScan()
	{
		return this._scan;
	}

	internal void SetScan(Peak value)
	{
		this._scan = value;
	}

	internal ReferenceHolder GetLocation()
	{
		return this._location;
	}

	internal void SetLocation(ReferenceHolder value)
	{
		this._location = value;
	}

	internal IList<ArrayDataValue> GetPeaks()
	{
		return this._peaks;
	}

	#endregion Accessors
}

internal sealed class CvParam
{
	#region Fields

	private PWizCV.CVID _cvid;

	private string _value;

	private PWizCV.CVID _unitCvid;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// Without a value the text stays null and the unit defaults to CVID_Unknown, which ToString
	/// treats as no unit.
	/// </summary>
	internal CvParam(PWizCV.CVID cvid_ = PWizCV.CVID.CVID_Unknown)
	{
		this.SetCvId(cvid_);
		this.SetUnitId(PWizCV.CVID.CVID_Unknown);
	}

	internal CvParam(PWizCV.CVID cvid_, string value_, PWizCV.CVID unitCvid_ = PWizCV.CVID.CVID_Unknown)
	{
		this.SetCvId(cvid_);
		this.SetText(value_);
		this.SetUnitId(unitCvid_);
	}

	internal CvParam(PWizCV.CVID cvid_, PWizCV.CVID unitCvid_ = PWizCV.CVID.CVID_Unknown)
		: this(cvid_, null, unitCvid_)
	{ }

	#endregion Constructors

	#region Accessors

	protected internal PWizCV.CVID GetCvId()
	{
		return this._cvid;
	}

	protected internal void SetCvId(PWizCV.CVID value)
	{
		this._cvid = value;
	}

	protected internal string GetText()
	{
		return this._value;
	}

	protected internal void SetText(string value)
	{
		this._value = value;
	}

	protected internal PWizCV.CVID GetUnitId()
	{
		return this._unitCvid;
	}

	protected internal void SetUnitId(PWizCV.CVID value)
	{
		this._unitCvid = value;
	}

	#endregion Accessors

	#region Instance methods

	/// <summary>
	/// Converts the text with Convert.ChangeType under the current thread culture. Non-numeric text
	/// for a numeric T throws FormatException, and null text for a value type throws
	/// InvalidCastException.
	/// </summary>
	internal T ConvertValue<T>() where T : IConvertible
	{
		return (T)Convert.ChangeType(GetText(), typeof(T));
	}

	/// <summary>
	/// Equality and the hash use only the CV id and the unit id. Two params that differ only in
	/// text are equal, so a HashSet keeps only the first one added.
	/// </summary>
	public override bool Equals(object obj)
	{
		var cvParam = obj as CvParam;

		return cvParam != null
			&& GetCvId() == cvParam.GetCvId()
			&& GetUnitId() == cvParam.GetUnitId();
	}

	public override int GetHashCode()
	{
		return GetCvId().GetHashCode() ^ GetUnitId().GetHashCode();
	}

	/// <summary>
	/// Prints id:text and appends ;unit only when the unit is known. A null text leaves nothing
	/// after the colon.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}:{1}", this.GetCvId(), this.GetText()) +
			(GetUnitId() == PWizCV.CVID.CVID_Unknown ? string.Empty : string.Format(";{0}", GetUnitId()));
	}

	#endregion Instance methods
}
