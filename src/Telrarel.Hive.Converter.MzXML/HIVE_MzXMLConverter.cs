/*
 * Reads one base64-encoded binary data array from a SAX stream and checks it, with small helper
 * types for a 0–4095 unsigned value, a parameter container that carries a number and a target, and
 * a named, typed parameter record. BinaryArrayParser first handles the start of the array element.
 * There it clears the shared CV parameter container, passes the unescaped instrument attribute to
 * the spectrum or scan record, and stores the encoded length and the expected element count. A
 * later recognised element turns the parameters collected by the base handler into load options,
 * removing the ones it consumes. retrieveText then decodes the text with those options, checks its
 * length and element count, and hands the array to the ArrayDataValue. The end of the array
 * element returns Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using Telrarel.ALROLIA.PWizXML.PWizCV;

/// <summary>
/// Unsigned value that every constructor and setter keeps within 0..4095; the default struct value
/// 0 is also within that range.
/// </summary>
internal struct TwelveBitValue : IConvertible
{
	private uint value;

	public TwelveBitValue( uint value )
	{
		if ( value < 0u || 4095u < value )
			throw new ArgumentOutOfRangeException();
		this.value = value;
	}

	/// <summary>
	/// Exposed as methods, not constants; both bounds match the literals checked in the constructor
	/// and SetValue.
	/// </summary>
	public static uint MaxValue() => 4095u;

	public static uint MinValue() => 0u;

	public uint GetValue() => this.value;

	public void SetValue( uint value )
	{
		if ( value < 0u || 4095u < value )
			throw new ArgumentOutOfRangeException();
		this.value = value;
	}

	public static bool IsValid( uint value )
	{
		if ( value < 0u || 4095u < value )
			return false;
		return true;
	}

	/// <summary>
	/// Decimal check used before a value is converted to uint, so fractional values such as 12.5
	/// pass as long as they lie within 0..4095.
	/// </summary>
	public static bool IsValidDecimal( decimal value )
	{
		if ( value < decimal.Zero || new decimal( 4095 ) < value )
			return false;
		return true;
	}

	public static explicit operator uint( TwelveBitValue value ) => value.GetValue();

	/// <summary>
	/// Throws ArgumentOutOfRangeException through the constructor for values above 4095.
	/// </summary>
	public static explicit operator TwelveBitValue( uint value ) => new TwelveBitValue( value );

	/// <summary>
	/// Each numeric conversion casts the stored uint directly; in an unchecked context the narrower
	/// targets wrap, so 300 becomes 44 as a byte.
	/// </summary>
	ushort IConvertible.ToUInt16( IFormatProvider provider ) => (ushort)this.GetValue();

	uint IConvertible.ToUInt32( IFormatProvider provider ) => this.GetValue();

	ulong IConvertible.ToUInt64( IFormatProvider provider ) => (ulong)this.GetValue();

	short IConvertible.ToInt16( IFormatProvider provider ) => (short)this.GetValue();

	int IConvertible.ToInt32( IFormatProvider provider ) => (int)this.GetValue();

	long IConvertible.ToInt64( IFormatProvider provider ) => (long)this.GetValue();

	byte IConvertible.ToByte( IFormatProvider provider ) => (byte)this.GetValue();

	sbyte IConvertible.ToSByte( IFormatProvider provider ) => (sbyte)this.GetValue();

	char IConvertible.ToChar( IFormatProvider provider ) => (char)this.GetValue();

	float IConvertible.ToSingle( IFormatProvider provider ) => (float)this.GetValue();

	double IConvertible.ToDouble( IFormatProvider provider ) => (double)this.GetValue();

	decimal IConvertible.ToDecimal( IFormatProvider provider ) => (decimal)this.GetValue();

	/// <summary>
	/// Boolean and date conversions are not supported and always throw.
	/// </summary>
	bool IConvertible.ToBoolean( IFormatProvider provider ) => throw new InvalidCastException();

	DateTime IConvertible.ToDateTime( IFormatProvider provider ) => throw new InvalidCastException();

	/// <summary>
	/// Formats the stored uint with the caller's provider and a resolved format string.
	/// </summary>
	string IConvertible.ToString( IFormatProvider provider ) => string.Format( provider, EncodedStrings.Resolve( -29551159 ), (object)this.GetValue() );

	/// <summary>
	/// Requests for this struct's own type return it boxed; any other type is converted from the
	/// plain uint value.
	/// </summary>
	object IConvertible.ToType( Type conversionType, IFormatProvider provider )
	{
		if ( conversionType == typeof( TwelveBitValue ) )
			return (object)this;
		return Convert.ChangeType( (object)this.GetValue(), conversionType );
	}

	TypeCode IConvertible.GetTypeCode()
	{
		return TypeCode.Object;
	}
}

/// <summary>
/// CV parameter container that also carries a slot number and a target object.
/// </summary>
internal sealed class Slot : CvParamContainer
{
	private int number;
	private d target;

	public Slot()
	{
	}

	internal int GetNumber() => this.number;

	internal void SetNumber( int number ) => this.number = number;

	internal d GetTarget() => this.target;

	internal void SetTarget( d target ) => this.target = target;
}

/// <summary>
/// Parameter record with a name, display text, a type name string, a CVID and an optional payload
/// object.
/// </summary>
internal sealed class CvParam2
{
	private string name;
	private string text;
	private string typeName;
	private CVID cvid;
	protected object Payload;

	/// <summary>
	/// Stores text only: the type name is always "System.String" and Payload stays null.
	/// </summary>
	internal CvParam2( string name = "", string text = "", CVID cvid = CVID.CVID_Unknown )
	{
		this.SetName( name );
		this.SetText( text );
		this.SetTypeName( typeof( string ).ToString() );
		this.SetCvid( cvid );
	}

	/// <summary>
	/// Text is the payload's ToString() result (null when there is no payload); a null typeName
	/// falls back to "System.String".
	/// </summary>
	internal CvParam2( string name = "", object value = null, string typeName = null, CVID cvid = CVID.CVID_Unknown )
	{
		this.SetName( name );
		this.SetText( value != null ? value.ToString() : (string)null );
		this.Payload = value;
		this.SetTypeName( typeName ?? typeof( string ).ToString() );
		this.SetCvid( cvid );
	}

	protected internal string GetName() => this.name;

	protected internal void SetName( string value ) => this.name = value;

	protected internal string GetText() => this.text;

	protected internal void SetText( string value ) => this.text = value;

	protected internal string GetTypeName() => this.typeName;

	protected internal void SetTypeName( string value ) => this.typeName = value;

	protected internal CVID GetCvid() => this.cvid;

	protected internal void SetCvid( CVID value ) => this.cvid = value;

	/// <summary>
	/// T must match the stored type name exactly, as resolved by Type.GetType, or
	/// RawDataAccessException wraps an InvalidCastException; only then is Payload converted.
	/// </summary>
	internal T GetValue<T>() where T : IConvertible
	{
		Type type = Type.GetType( this.GetTypeName() );
		if ( typeof( T ) != type )
		{
			throw new RawDataAccessException( MessageStore.ALROLIA520019, (Exception)null, (string)null, (Exception)new InvalidCastException(), EncodedStrings.Resolve( -29932967 ), EncodedStrings.Resolve( -29932953 ), 84 );
		}
		return (T)Convert.ChangeType( this.Payload, type );
	}

	/// <summary>
	/// Equality uses name, text and CVID only; the type name and payload are ignored.
	/// </summary>
	public override bool Equals( object obj )
	{
		CvParam2 other = obj as CvParam2;
		if ( other == null || this.GetName() != other.GetName() || this.GetText() != other.GetText() )
			return false;
		return this.GetCvid() == other.GetCvid();
	}

	public override int GetHashCode()
	{
		// Hashes the same three fields Equals compares, with null strings counting as 0, so equal
		// records hash alike.
		return ( this.GetName()?.GetHashCode() ?? 0 ) ^ ( this.GetText()?.GetHashCode() ?? 0 ) ^ this.GetCvid().GetHashCode();
	}

	public override string ToString()
	{
		string name = this.GetName();
		string text = this.GetText();
		string cvidPart;
		// The CVID part is added only for a known CVID; unknown ones add nothing.
		if (this.GetCvid() != CVID.CVID_Unknown)
		{
			cvidPart = string.Format(EncodedStrings.Resolve(-29553296), (object)this.GetCvid());
		}
		else
		{
			cvidPart = string.Empty;
		}

		string typeName = this.GetTypeName();
		return name + EncodedStrings.Resolve(-29932859) + text + cvidPart + EncodedStrings.Resolve(-29932852) + typeName + EncodedStrings.Resolve(-29932841);
	}
}

/// <summary>
/// SAX handler for one binary array element; the decoded result goes into arrayData, and the
/// instrument text goes to whichever of spectrumInfo or scanRecord was passed in.
/// </summary>
internal sealed class BinaryArrayParser : ElementSaxHandler
{
	private ArrayDataValue arrayData;
	private SpectrumInfo spectrumInfo;
	private ScanRecord scanRecord;
	private CVID dataTypeCvid;
	/// <summary>
	/// Count the decoded array must have; taken from an attribute, or from DefaultCount when that
	/// attribute is missing or not an integer.
	/// </summary>
	private int expectedCount;
	/// <summary>
	/// Required character length of the base64 text; startElement does not reset it, so a missing
	/// or unparsable attribute leaves the previous value, initially 0.
	/// </summary>
	private int encodedLength;
	internal int DefaultCount;
	private ArrayLoader.LoadOptions loadOptions;

	public BinaryArrayParser( ArrayDataValue arrayData, SpectrumInfo spectrumInfo )
		: base( arrayData )
	{
		this.arrayData = arrayData;
		this.spectrumInfo = spectrumInfo;
	}

	public BinaryArrayParser( ArrayDataValue arrayData, ScanRecord scanRecord )
		: base( arrayData )
	{
		this.arrayData = arrayData;
		this.scanRecord = scanRecord;
	}

	public override bool ShouldCallDelegateStartElementAgain => true;

	public override ISaxStatus startElement( string name, ISaxAttributes attributes )
	{
		// Both known element names are handled here; the first resolved name and every unknown
		// name go to the base handler.
		AttributeList attributeList = attributes as AttributeList;
		if (!(name == EncodedStrings.Resolve(-29544235)))
		{
			if (!(name == EncodedStrings.Resolve(-29544221)))
			{
				if (!(name == EncodedStrings.Resolve(-29544199)))
				{
					return base.startElement(name, attributes);
				}
				loadOptions = BuildLoadOptions();
				return SaxStatus.OK;
			}
			// Clears parameters left from an earlier array so BuildLoadOptions sees only those for
			// the current element.
			container.ClearAll();
			ISaxAttributeElem saxAttributeElem = attributeList?.GetAttribute(EncodedStrings.Resolve(-29544316));
			string value = saxAttributeElem?.Value;
			string unescaped;
			if (value == null)
			{
				unescaped = null;
			}
			else
			{
				unescaped = StringUnescaper.Unescape(value);
			}

			string instrumentText = unescaped;
			// The spectrum takes precedence; when it is present, scanRecord is not updated. An
			// empty attribute sets a null instrument.
			if (this.spectrumInfo != null)
			{
				Instrument instrument;
				if (string.IsNullOrEmpty(instrumentText))
				{
					instrument = null;
				}
				else
				{
					instrument = new Instrument(instrumentText);
				}

				this.spectrumInfo.SetSource(instrument);
			}
			else if (this.scanRecord != null)
			{
				Instrument instrument;
				if (string.IsNullOrEmpty(instrumentText))
				{
					instrument = null;
				}
				else
				{
					instrument = new Instrument(instrumentText);
				}

				this.scanRecord.SetPrecursor(instrument);
			}
			string lengthText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29544292))?.Value;
			if (!string.IsNullOrEmpty(lengthText))
			{
				int length;
				if (int.TryParse(lengthText, out length))
				{
					this.encodedLength = length;
				}
			}
			string countText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29544272))?.Value;
			int count;
			if (!string.IsNullOrEmpty(countText) && int.TryParse(countText, out count))
			{
				this.expectedCount = count;
			}
			else
			{
				this.expectedCount = this.DefaultCount;
			}
			return SaxStatus.OK;
		}
		return base.startElement(name, attributes);
	}

	/// <summary>
	/// Needs loadOptions from the earlier element. For example, encodedLength 16 accepts only 16
	/// characters, and the decoded array must then have exactly expectedCount entries, or
	/// RawDataAccessException is thrown.
	/// </summary>
	public override ISaxStatus retrieveText( string text )
	{
		if ( text.Length != this.encodedLength )
			throw new RawDataAccessException( MessageStore.ALROLIA520013, (Exception)null, string.Format( EncodedStrings.Resolve( -29544126 ), (object)text.Length, (object)this.encodedLength )
, (Exception)null, EncodedStrings.Resolve( -29544159 ), EncodedStrings.Resolve( -29544332 ), 318 );
		ArrayLoader loader = new ArrayLoader( this.loadOptions );
		Array array = loader.DecodeBase64( text );
		if ( array.Length != this.expectedCount )
			throw new RawDataAccessException( MessageStore.ALROLIA520014, (Exception)null, string.Format( EncodedStrings.Resolve( -29544142 ), (object)array.Length, (object)this.expectedCount )
, (Exception)null, EncodedStrings.Resolve( -29544159 ), EncodedStrings.Resolve( -29544332 ), 322 );
		this.arrayData.Data(array);
		return SaxStatus.OK;
	}

public override ISaxStatus endElement( string name, ISaxAttributes attributes )
{
	// Only the end of the array element stops parsing; every other end tag continues.
	return name != EncodedStrings.Resolve(-29544221) ? SaxStatus.OK : SaxStatus.Done;
}

/// <summary>
/// Starts with no compression and no special data kind; each compression CV found may override
/// these, and a later CV overrides an earlier one.
/// </summary>
private ArrayLoader.LoadOptions BuildLoadOptions()
{
	ArrayLoader.LoadOptions options = new ArrayLoader.LoadOptions();
	options.SetCompression(ArrayLoader.Compression.None);
	options.SetDataKind(ArrayLoader.DataKind.None);
	// Extracting the data type removes its parameter, and arrayData receives this type before any
	// Numpress remapping below.
	this.dataTypeCvid = this.ExtractCvid(this.container, CVID.MS_binary_data_type);
	this.arrayData.DataType(this.dataTypeCvid);
	CoreExtensions.ForEach<CVID>(this.ExtractCvids(this.container, CVID.MS_binary_data_compression_type),
		new Action<CVID>(compression =>
		{
			// Numpress kinds always switch arrayData to single precision; the combined variants
			// also set zlib. Any other compression CV throws.
			switch (compression)
			{
				case CVID.MS_no_compression:
					options.SetCompression(ArrayLoader.Compression.None);
					break;
				case CVID.MS_zlib_compression:
					options.SetCompression(ArrayLoader.Compression.Zlib);
					break;
				case CVID.MS_MS_Numpress_linear_prediction_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressLinear);
					this.arrayData.UseSinglePrecision(true);
					break;
				case CVID.MS_MS_Numpress_positive_integer_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressPic);
					this.arrayData.UseSinglePrecision(true);
					break;
				case CVID.MS_MS_Numpress_short_logged_float_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressSlof);
					this.arrayData.UseSinglePrecision(true);
					break;
				case CVID.MS_MS_Numpress_linear_prediction_compression_followed_by_zlib_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressLinear);
					options.SetCompression(ArrayLoader.Compression.Zlib);
					this.arrayData.UseSinglePrecision(true);
					break;
				case CVID.MS_MS_Numpress_positive_integer_compression_followed_by_zlib_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressPic);
					options.SetCompression(ArrayLoader.Compression.Zlib);
					this.arrayData.UseSinglePrecision(true);
					break;
				case CVID.MS_MS_Numpress_short_logged_float_compression_followed_by_zlib_compression:
					options.SetDataKind(ArrayLoader.DataKind.NumpressSlof);
					options.SetCompression(ArrayLoader.Compression.Zlib);
					this.arrayData.UseSinglePrecision(true);
					break;
				default:
					throw new RawDataAccessException(MessageStore.ALROLIA520015, (Exception)null, string.Format(EncodedStrings.Resolve(-29552735), (object)compression), (Exception)null, EncodedStrings.Resolve(-29544348), EncodedStrings.Resolve(-29544332), 366);
			}
		}));
	// Numpress needs a known data type and decodes to floats, so a 32-bit or 64-bit integer type
	// is remapped to the float type of the same width.
	if (options.GetDataKind() != ArrayLoader.DataKind.None)
	{
		if (this.dataTypeCvid == CVID.CVID_Unknown)
			throw new RawDataAccessException(MessageStore.ALROLIA520016, (Exception)null, EncodedStrings.Resolve(-29544048), (Exception)null, EncodedStrings.Resolve(-29544348), EncodedStrings.Resolve(-29544332), 374);
		switch (this.dataTypeCvid)
		{
			case CVID.MS_32_bit_integer:
				this.dataTypeCvid = CVID.MS_32_bit_float;
				break;
			case CVID.MS_64_bit_integer:
				this.dataTypeCvid = CVID.MS_64_bit_float;
				break;
		}
	}
	if (this.dataTypeCvid == CVID.CVID_Unknown)
		throw new RawDataAccessException(MessageStore.ALROLIA520016, (Exception)null, EncodedStrings.Resolve(-29543853), (Exception)null, EncodedStrings.Resolve(-29544348), EncodedStrings.Resolve(-29544332), 386);
	// With Numpress, 32-bit types leave precision unset while 64-bit types still get Double. For
	// example, 32-bit integer with zlib gives Single precision and an Integer value kind, but with
	// Numpress linear it gives a Float value kind and no precision setting.
	switch (this.dataTypeCvid)
	{
		case CVID.MS_32_bit_integer:
		case CVID.MS_32_bit_float:
			if (options.GetDataKind() == ArrayLoader.DataKind.None)
			{
				options.SetPrecision(ArrayLoader.Precision.Single);
			}
			break;
		case CVID.MS_64_bit_integer:
		case CVID.MS_64_bit_float:
			options.SetPrecision(ArrayLoader.Precision.Double);
			break;
		default:
			throw new RawDataAccessException(MessageStore.ALROLIA520016, (Exception)null, EncodedStrings.Resolve(-29544048), (Exception)null, EncodedStrings.Resolve(-29544348), EncodedStrings.Resolve(-29544332), 387);
	}
	switch (this.dataTypeCvid)
	{
		case CVID.MS_32_bit_integer:
		case CVID.MS_64_bit_integer:
			options.SetValueKind(ArrayLoader.ValueKind.Integer);
			break;
		case CVID.MS_32_bit_float:
		case CVID.MS_64_bit_float:
			options.SetValueKind(ArrayLoader.ValueKind.Float);
			break;
	}
	return options;
}

	/// <summary>
	/// Returns the first parameter that is or descends from kind, removing it so later lookups skip
	/// it; otherwise it uses the container's fallback, which is not removed. Returns CVID_Unknown
	/// when neither matches.
	/// </summary>
	private CVID ExtractCvid( CvParamContainer source, CVID kind )
	{
		CVID searched = kind;
		CvParam match = Enumerable.FirstOrDefault( source.GetParams(), (Func<CvParam, bool>)( param => CvExtensions.IsOrDescendsFrom( param, searched ) ) );
		CVID result = CVID.CVID_Unknown;
		if ( match != null )
		{
			result = match.GetCvId();
			( (ICollection<CvParam>)source.GetParams() ).Remove( match );
		}
		else
		{
			CvParam fallback = source.FindParamFallback( searched );
			if ( fallback != null )
				result = fallback.GetCvId();
		}
		return result;
	}

	/// <summary>
	/// Returns the direct matches first, all removed from the container, followed by every
	/// parameter CollectParams yields for the same kind, which stay in place.
	/// </summary>
	private IList<CVID> ExtractCvids( CvParamContainer source, CVID kind )
	{
		List<CvParam> list = Enumerable.ToList<CvParam>( Enumerable.Where<CvParam>(
			source.GetParams(), ( Func<CvParam, bool> )( param => CvExtensions.IsOrDescendsFrom( param, kind ) ) ) );
		List<CVID> cvidList = Enumerable.ToList<CVID>( Enumerable
			.Select<CvParam, CVID>( (IEnumerable<CvParam>)list, ( Func<CvParam, CVID> )( param => param.GetCvId() ) ) );
		CoreExtensions.ForEach<CvParam>( (IEnumerable<CvParam>)list, (Action<CvParam>)( param =>
			( (ICollection<CvParam>)source.GetParams() ).Remove( param ) ) );
		CoreExtensions.ForEach<CvParam>( (IEnumerable<CvParam>)source.CollectParams( kind ), (Action<CvParam>)( param =>
			cvidList.Add( param.GetCvId() ) ) );
		return (IList<CVID>)cvidList;
	}
}
