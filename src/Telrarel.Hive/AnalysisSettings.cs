/*
 * Holds one function's analysis settings and moves them to and from a tagged binary form. ReadFrom
 * fills the fields from a DataReader by tag number, then copies the enabled flag into the extra
 * parameters map. WriteTo emits the same tags between begin and end block markers through an
 * AnnotationWriter. The nullable fields stay null until a tag or setter supplies them, and the two
 * name-based setters map text constants onto enum fields.
 */
using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;

internal sealed class AnalysisSettings
{
	private Boolean? enabled;
	private QuanAnalysisTypes quanAnalysisType;
	private CompoundTypes compoundType;
	private AnalysisKind dataMode;
	private PolarityTypes polarity;
	private Double? startMz;
	private String title;
	private Double? endTime;
	private Double? upperLimit;
	private Double? scaleFactor;
	private Double? offset;
	private Double? threshold;
	private Double? tolerance;
	/// <summary>
	/// Starts as an empty map, so ReadFrom can store the CAN_ROUTE entry without a null check;
	/// SetExtraParameters replaces this instance rather than merging into it.
	/// </summary>
	private Dictionary<String, String> extraParameters = new Dictionary<String, String>();

	public Boolean? GetEnabled()
	{
		return enabled;
	}

	public void SetEnabled( Boolean? value )
	{
		enabled = value;
	}

	public QuanAnalysisTypes GetQuanAnalysisType()
	{
		return quanAnalysisType;
	}

	public void SetQuanAnalysisType( QuanAnalysisTypes value )
	{
		quanAnalysisType = value;
	}

	public CompoundTypes GetCompoundType()
	{
		return compoundType;
	}

	public void SetCompoundType( CompoundTypes value )
	{
		compoundType = value;
	}

	public AnalysisKind GetDataMode()
	{
		return dataMode;
	}

	public void SetDataMode( AnalysisKind value )
	{
		dataMode = value;
	}

	public PolarityTypes GetPolarity()
	{
		return polarity;
	}

	public void SetPolarity( PolarityTypes value )
	{
		polarity = value;
	}

	public Double? GetStartMz()
	{
		return startMz;
	}

	public void SetStartMz( Double? value )
	{
		startMz = value;
	}

	public String GetTitle()
	{
		return title;
	}

	public void SetTitle( String value )
	{
		title = value;
	}

	public Double? GetEndTime()
	{
		return endTime;
	}

	public void SetEndTime( Double? value )
	{
		endTime = value;
	}

	public Double? GetUpperLimit()
	{
		return upperLimit;
	}

	public void SetUpperLimit( Double? value )
	{
		upperLimit = value;
	}

	public Double? GetScaleFactor()
	{
		return scaleFactor;
	}

	public void SetScaleFactor( Double? value )
	{
		scaleFactor = value;
	}

	public Double? GetOffset()
	{
		return offset;
	}

	public void SetOffset( Double? value )
	{
		offset = value;
	}

	public Double? GetThreshold()
	{
		return threshold;
	}

	public void SetThreshold( Double? value )
	{
		threshold = value;
	}

	public Double? GetTolerance()
	{
		return tolerance;
	}

	public void SetTolerance( Double? value )
	{
		tolerance = value;
	}

	public Dictionary<String, String> GetExtraParameters()
	{
		return extraParameters;
	}

	public void SetExtraParameters( Dictionary<String, String> value )
	{
		extraParameters = value;
	}

	/// <summary>
	/// Compares by exact, case-sensitive string equality against the constants, and any other text
	/// gives UNDEFINED; a null name throws NullReferenceException because Equals is called on it.
	/// </summary>
	public void SetCompoundFromName( String value )
	{
		if ( value.Equals( Constants.CompoundTypes.CARBOHYDRATE ) )
		{
			SetCompoundType( CompoundTypes.CARBOHYDRATE );
		}
		else if ( value.Equals( Constants.CompoundTypes.PROTEIN ) )
		{
			SetCompoundType( CompoundTypes.PROTEIN );
		}
		else
		{
			SetCompoundType( CompoundTypes.UNDEFINED );
		}
	}

	/// <summary>
	/// Follows the same rule as SetCompoundFromName: exact matches pick POSITIVE or NEGATIVE,
	/// anything else gives UNDEFINED, and null throws.
	/// </summary>
	public void SetPolarityFromName( String value )
	{
		if ( value.Equals( Constants.PolarityTypes.POSITIVE ) )
		{
			SetPolarity( PolarityTypes.POSITIVE );
		}
		else if ( value.Equals( Constants.PolarityTypes.NEGATIVE ) )
		{
			SetPolarity( PolarityTypes.NEGATIVE );
		}
		else
		{
			SetPolarity( PolarityTypes.UNDEFINED );
		}
	}

	public void ReadFrom( DataReader reader )
	{
		// For formats not newer than 3.5, a leading Boolean comes before the tags; it is read only
		// to move past it, and its value is dropped.
		if ( !VersionHelper.IsNewerVersion( reader.GetFormatVersion(), new Version( 3, 5 ) ) )
		{
			reader.ReadBool();
		}

		// Each field is a tag number followed by its value. The loop ends at the first item that
		// is not a positive fixint and leaves that item unread.
		while ( reader.IsPositiveFixInt() )
		{
			UInt32 number = reader.ReadUInt();
			switch ( number )
			{
				case 1:
					SetStartMz( reader.ReadDouble() );
					break;
				case 2:
					SetTitle( reader.ReadString() );
					break;
				case 3:
					SetUpperLimit( reader.ReadDouble() );
					break;
				case 4:
					SetScaleFactor( reader.ReadDouble() );
					break;
				case 5:
					SetEndTime( reader.ReadDouble() );
					break;
				case 6:
					SetOffset( reader.ReadDouble() );
					break;
				case 7:
					SetThreshold( reader.ReadDouble() );
					break;
				case 8:
					// The Byte cast keeps only the low eight bits, so a stored 258 becomes 2
					// before the enum conversion; tag 11 casts to Int32 instead and keeps the full
					// value.
					SetQuanAnalysisType( ( QuanAnalysisTypes )( Byte )reader.ReadUInt() );
					break;
				case 9:
					SetCompoundType( ( CompoundTypes )( Byte )reader.ReadUInt() );
					break;
				case 10:
					SetDataMode( ( AnalysisKind )( Byte )reader.ReadUInt() );
					break;
				case 11:
					SetPolarity( ( PolarityTypes )( Int32 )reader.ReadUInt() );
					break;
				case 12:
					SetTolerance( reader.ReadDouble() );
					break;
				case 13:
					SetEnabled( reader.ReadBool() );
					break;
				case 55:
					// Replaces the whole map with the parsed pairs. The enabled flag is copied in
					// only after the loop, so tag order does not change the final CAN_ROUTE entry.
					SetExtraParameters( MeasurementHelpers.ParseKeyValuePairs( reader.ReadString() ) );
					break;
				default:
					// Unknown tags have their typed value read and discarded, which keeps the
					// stream aligned on the next tag.
					reader.ReadTypedValue( out Object skipped );
					break;
			}
		}

		if ( GetEnabled().HasValue )
		{
			// The flag replaces any value the parsed parameters already hold for this key.
			GetExtraParameters()[ Constants.EnrichmentAnalysisDetailTags.CAN_ROUTE ] = GetEnabled().Value ? Constants.EnrichmentAnalysisDetailTags.CAN_ROUTE_YES : Constants.EnrichmentAnalysisDetailTags.CAN_ROUTE_NO;
		}
	}


	public void WriteTo( AnnotationWriter writer )
	{
		writer.Write( HiveBlockKind.BeginOfFunctionDescription );
		// A Boolean that is always false is written right after the begin marker, before any tag.
		writer.Write( false );
		// The enabled flag goes under tag 13, where ReadFrom takes it.
		if ( GetEnabled().HasValue )
		{
			MeasurementHelpers.WriteField( writer, ( UInt32 )13, GetEnabled().Value );
		}
		MeasurementHelpers.WriteField( writer, ( UInt32 )1, GetStartMz() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )2, GetTitle() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )3, GetUpperLimit() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )4, GetScaleFactor() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )5, GetEndTime() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )6, GetOffset() );
		MeasurementHelpers.WriteField( writer, ( UInt32 )7, GetThreshold() );
		// Enum fields are written only when they differ from their unset value, which is default
		// (zero) for the quan type and UNDEFINED for the others; each is a fixed-width tag
		// followed by the value.
		if ( GetQuanAnalysisType() != default( QuanAnalysisTypes ) )
		{
			writer.Write( new FixedUInt( ( UInt32 )8 ) );
			writer.Write( new FixedUInt( ( UInt32 )GetQuanAnalysisType() ) );
		}
		if ( GetCompoundType() != CompoundTypes.UNDEFINED )
		{
			writer.Write( new FixedUInt( ( UInt32 )9 ) );
			writer.Write( new FixedUInt( ( UInt32 )GetCompoundType() ) );
		}
		if ( GetDataMode() != AnalysisKind.UNDEFINED )
		{
			writer.Write( new FixedUInt( ( UInt32 )10 ) );
			writer.Write( new FixedUInt( ( Byte )GetDataMode() ) );
		}
		if ( GetPolarity() != PolarityTypes.UNDEFINED )
		{
			writer.Write( new FixedUInt( ( UInt32 )11 ) );
			writer.Write( new FixedUInt( ( UInt32 )GetPolarity() ) );
		}
		MeasurementHelpers.WriteField( writer, ( UInt32 )12, GetTolerance() );
		// After a ReadFrom, this map may hold the CAN_ROUTE entry taken from the enabled flag, so
		// that setting can appear under both tag 13 and tag 55.
		MeasurementHelpers.WriteField( writer, ( UInt32 )55, GetExtraParameters() );
		writer.Write( HiveBlockKind.EndOfFunctionDescription );
	}
}
