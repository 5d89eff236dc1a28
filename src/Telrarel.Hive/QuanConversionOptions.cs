/*
 * Holds the options for a quan conversion and reads them from one tagged block framed by begin and
 * end conversion-option markers. Fields start at fixed defaults: both type masks are EnableAll,
 * the charge range is 5 to 5, and the rest are zero, false or null. ReadConversionOption
 * overwrites only the fields whose tags appear in the stream. The nullable flags tell an absent
 * tag apart from one that held false.
 */
using System;

using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;

internal sealed class QuanConversionOptions
{
	private AnalysisTypes analysisType = AnalysisTypes.EnableAll;

	private Boolean isOutputEnabled;

	private Boolean isSmoothed;

	private QuanAnalysisTypes quanType = QuanAnalysisTypes.EnableAll;

	private UInt16 minimumCharge = 5;

	private UInt16 maximumCharge = 5;

	private UInt16 minimumIsotope;

	private UInt16 maximumIsotope;

	private UInt16 stepCount;

	private Boolean useMassWindow;

	private Boolean? isCorrected;

	private Boolean? isNormalized;

	public AnalysisTypes GetAnalysisType()
	{
		return analysisType;
	}

	public void SetAnalysisType( AnalysisTypes value )
	{
		analysisType = value;
	}

	public Boolean GetIsOutputEnabled()
	{
		return isOutputEnabled;
	}

	public void SetIsOutputEnabled( Boolean value )
	{
		isOutputEnabled = value;
	}

	public Boolean GetIsSmoothed()
	{
		return isSmoothed;
	}

	public void SetIsSmoothed( Boolean value )
	{
		isSmoothed = value;
	}

	public QuanAnalysisTypes GetQuanType()
	{
		return quanType;
	}

	public void SetQuanType( QuanAnalysisTypes value )
	{
		quanType = value;
	}

	public UInt16 GetMinimumCharge()
	{
		return minimumCharge;
	}

	public void SetMinimumCharge( UInt16 value )
	{
		minimumCharge = value;
	}

	public UInt16 GetMaximumCharge()
	{
		return maximumCharge;
	}

	public void SetMaximumCharge( UInt16 value )
	{
		maximumCharge = value;
	}

	public UInt16 GetMinimumIsotope()
	{
		return minimumIsotope;
	}

	public void SetMinimumIsotope( UInt16 value )
	{
		minimumIsotope = value;
	}

	public UInt16 GetMaximumIsotope()
	{
		return maximumIsotope;
	}

	public void SetMaximumIsotope( UInt16 value )
	{
		maximumIsotope = value;
	}

	public UInt16 GetStepCount()
	{
		return stepCount;
	}

	public void SetStepCount( UInt16 value )
	{
		stepCount = value;
	}

	public Boolean GetUseMassWindow()
	{
		return useMassWindow;
	}

	public void SetUseMassWindow( Boolean value )
	{
		useMassWindow = value;
	}

	public Boolean? GetIsCorrected()
	{
		return isCorrected;
	}

	public void SetIsCorrected( Boolean? value )
	{
		isCorrected = value;
	}

	public Boolean? GetIsNormalized()
	{
		return isNormalized;
	}

	public void SetIsNormalized( Boolean? value )
	{
		isNormalized = value;
	}

	internal void ReadConversionOption( DataReader reader )
	{
		// The block must open with the begin marker and, after the tag loop, close with the end
		// marker.
		reader.ExpectDataKind( HiveBlockKind.BeginOfConversionOption );
		// Formats not newer than 3.5 default the mass-window flag to true; a later tag 11 can
		// still set it either way.
		if ( !VersionHelper.IsNewerVersion( reader.GetFormatVersion(), new Version( 3, 5 ) ) )
		{
			SetUseMassWindow( true );
		}
		while ( reader.IsPositiveFixInt() )
		{
			UInt32 number = reader.ReadUInt();
			switch ( number )
			{
				case 1:
					SetAnalysisType( ( AnalysisTypes )( Byte )reader.ReadUInt() );
					break;
				case 2:
					// Tags 2 and 3 are presence flags: no value follows them, and their appearance
					// alone sets the option to true.
					SetIsOutputEnabled( true );
					break;
				case 3:
					SetIsSmoothed( true );
					break;
				case 4:
					// This value is read with ReadMediumUInt rather than ReadUInt, then narrowed
					// to a Byte.
					SetQuanType( ( QuanAnalysisTypes )( Byte )reader.ReadMediumUInt() );
					break;
				case 5:
					SetIsCorrected( reader.ReadBool() );
					break;
				case 6:
					// In an unchecked context, the UInt16 casts keep only the low 16 bits, so a
					// stored 70000 becomes 4464.
					SetMinimumCharge( ( UInt16 )reader.ReadUInt() );
					break;
				case 7:
					SetMaximumCharge( ( UInt16 )reader.ReadUInt() );
					break;
				case 8:
					SetMinimumIsotope( ( UInt16 )reader.ReadUInt() );
					break;
				case 9:
					SetMaximumIsotope( ( UInt16 )reader.ReadUInt() );
					break;
				case 10:
					SetStepCount( ( UInt16 )reader.ReadUInt() );
					break;
				case 11:
					SetUseMassWindow( reader.ReadBool() );
					break;
				case 12:
					SetIsNormalized( reader.ReadBool() );
					break;
				default:
					// Unknown tags are read and discarded, which keeps the reader aligned for the
					// next tag and for the end marker.
					reader.ReadTypedValue( out Object skipped );
					break;
			}
		}
		reader.ExpectDataKind( HiveBlockKind.EndOfConversionOption );
	}
}
