/*
 * Gathers raw-data conversion options into one settings object and writes them into a compressed
 * hive stream. The constructor copies the shared options from the abstract options object. It
 * takes the last-MS-function flag only from Waters options and the compound-table flag only from
 * Shimadzu options. WriteTo emits chunk 6, then a tag and value for each option that differs from
 * its default, then chunk 7. The getters and setters are plain field access, so a value changed
 * after construction changes what WriteTo writes.
 */
using Telrarel.ALROLIA.Common;

/// <summary>
/// The defaults here are the sentinels the writer leaves out: analysis type 15, quan type 255,
/// accuracy powers 5, 5, 0, 0, 0.
/// </summary>
internal sealed partial class AnalysisSettings{private bool _keepOnlyMs1Spectra;private bool _keepProfileSpectra;private AlroliaAnalysisTypes _desiredAnalysisType=AlroliaAnalysisTypes.All;private AlroliaQuanAnalysisTypes _desiredQuanAnalysisType=AlroliaQuanAnalysisTypes.All;private bool? _keepLastMsFunction;private bool? _considerCompoundTable;private ushort _mzAccuracyPower=5;private ushort _rtAccuracyPower=5;private ushort _msIntensityAccuracyPower;private ushort _dadIntensityAccuracyPower;private ushort _analogIntensityAccuracyPower;private bool _useSpecifiedChromatogramIntensityPrecision;internal AnalysisSettings(RawDataConversionOptionsAbs rdcOptions){SetDesiredAnalysisType(rdcOptions.DesiredAnalysisType);SetKeepOnlyMs1Spectra(rdcOptions.KeepOnlyMs1Spectra);SetKeepProfileSpectra(rdcOptions.KeepProfileSpectra);SetDesiredQuanAnalysisType(rdcOptions.DesiredQuanAnalysisType);if(rdcOptions is WatersConversionOptions watersConversionOptions){SetKeepLastMsFunction(watersConversionOptions.KeepLastMsFunctionInMSE);}
// Options of another vendor type leave this setting and the last-function setting null, so neither
// is written.
if(rdcOptions is ShimadzuConversionOptions shimadzuConversionOptions){SetConsiderCompoundTable(shimadzuConversionOptions.ConsiderCompoundTable);}
// Each setter touches only its own field, so the order of these calls does not affect the result;
// no range check is applied to the powers here.
SetMzAccuracyPower(rdcOptions.MzAccuracyPower);SetRtAccuracyPower(rdcOptions.RtAccuracyPower);SetMsIntensityAccuracyPower(rdcOptions.MSIntensityAccuracyPower);SetDadIntensityAccuracyPower(rdcOptions.DADIntensityAccuracyPower);SetAnalogIntensityAccuracyPower(rdcOptions.AnalogIntensityAccuracyPower);SetUseSpecifiedChromatogramIntensityPrecision(rdcOptions.UseSpecifiedChromatogramIntensityPrecision);
}
public AlroliaAnalysisTypes GetDesiredAnalysisType()
{return _desiredAnalysisType;}
/// <summary>
/// Setting All again makes WriteTo leave the option out entirely, so an explicit All and the
/// default cannot be told apart in the output.
/// </summary>
public void SetDesiredAnalysisType(AlroliaAnalysisTypes desiredAnalysisType)
{_desiredAnalysisType=desiredAnalysisType;}
public bool GetKeepOnlyMs1Spectra()
{return _keepOnlyMs1Spectra;}
public void SetKeepOnlyMs1Spectra(bool keepOnlyMs1Spectra)
{_keepOnlyMs1Spectra=keepOnlyMs1Spectra;}
public bool GetKeepProfileSpectra()
{return _keepProfileSpectra;}
public void SetKeepProfileSpectra(bool keepProfileSpectra)
{_keepProfileSpectra=keepProfileSpectra;}
public AlroliaQuanAnalysisTypes GetDesiredQuanAnalysisType()
{return _desiredQuanAnalysisType;}
public void SetDesiredQuanAnalysisType(AlroliaQuanAnalysisTypes desiredQuanAnalysisType)
{_desiredQuanAnalysisType=desiredQuanAnalysisType;}
/// <summary>
/// Null means the option is absent and nothing is written for it, while false is still written
/// under tag 5.
/// </summary>
public bool? GetKeepLastMsFunction()
{return _keepLastMsFunction;}
public void SetKeepLastMsFunction(bool? keepLastMsFunction)
{_keepLastMsFunction=keepLastMsFunction;}
/// <summary>
/// WriteTo compares against 5, so setting 5 explicitly is indistinguishable from never setting it.
/// </summary>
public ushort GetMzAccuracyPower()
{return _mzAccuracyPower;}
public void SetMzAccuracyPower(ushort mzAccuracyPower)
{_mzAccuracyPower=mzAccuracyPower;}
public ushort GetRtAccuracyPower()
{return _rtAccuracyPower;}
public void SetRtAccuracyPower(ushort rtAccuracyPower)
{_rtAccuracyPower=rtAccuracyPower;}
/// <summary>
/// The intensity powers start at 0 because their fields have no initializer, and WriteTo omits them
/// while they stay 0.
/// </summary>
public ushort GetMsIntensityAccuracyPower()
{return _msIntensityAccuracyPower;}
public void SetMsIntensityAccuracyPower(ushort mSIntensityAccuracyPower)
{_msIntensityAccuracyPower=mSIntensityAccuracyPower;}
public ushort GetDadIntensityAccuracyPower()
{return _dadIntensityAccuracyPower;}
public void SetDadIntensityAccuracyPower(ushort dADIntensityAccuracyPower)
{_dadIntensityAccuracyPower=dADIntensityAccuracyPower;}
public ushort GetAnalogIntensityAccuracyPower()
{return _analogIntensityAccuracyPower;}
public void SetAnalogIntensityAccuracyPower(ushort analogIntensityAccuracyPower)
{_analogIntensityAccuracyPower=analogIntensityAccuracyPower;}
public bool GetUseSpecifiedChromatogramIntensityPrecision()
{return _useSpecifiedChromatogramIntensityPrecision;}
public void SetUseSpecifiedChromatogramIntensityPrecision(bool useSpecifiedChromatogramIntensityPrecision)
{_useSpecifiedChromatogramIntensityPrecision=useSpecifiedChromatogramIntensityPrecision;}
/// <summary>
/// Stays null when the options were not Shimadzu options, unless it is set later.
/// </summary>
public bool? GetConsiderCompoundTable()
{return _considerCompoundTable;}
public void SetConsiderCompoundTable(bool? considerCompoundTable)
{_considerCompoundTable=considerCompoundTable;}
/// <summary>
/// Each option is written as a tag followed by its value only when it differs from the default, so
/// a reader must apply the same defaults.
/// </summary>
internal void WriteTo(CompressedHiveWriter writer){writer.Write((ChunkId)6u);if(GetDesiredAnalysisType()!=AlroliaAnalysisTypes.All){writer.Write(new SectionTag(1u));writer.Write(new SectionTag((uint)GetDesiredAnalysisType()));}
// Tag 2 carries no value, so its presence alone means true and its absence means false.
if(GetKeepOnlyMs1Spectra()){writer.Write(new SectionTag(2u));}
// Like tag 2, tag 3 is a bare flag with no value after it.
if(GetKeepProfileSpectra()){writer.Write(new SectionTag(3u));}
// The quan type is written as a bounded 12-bit value, so it has to fit in that range.
if(GetDesiredQuanAnalysisType()!=AlroliaQuanAnalysisTypes.All){writer.Write(new SectionTag(4u));writer.Write(new BoundedUInt12((uint)GetDesiredQuanAnalysisType()));}
// Unlike the bare flags, the bool itself follows tag 5, so a stored false is kept separate from an
// absent setting.
if(GetKeepLastMsFunction().HasValue){writer.Write(new SectionTag(5u));writer.Write(GetKeepLastMsFunction().Value);}
// The power is written wrapped in a SectionTag after its own tag; for example, m/z power 3 gives
// SectionTag(6) then SectionTag(3), while 5 writes nothing.
if(GetMzAccuracyPower()!=5){writer.Write(new SectionTag(6u));writer.Write(new SectionTag(GetMzAccuracyPower()));}
if(GetRtAccuracyPower()!=5){writer.Write(new SectionTag(7u));writer.Write(new SectionTag(GetRtAccuracyPower()));}
// Tags 8 to 10 use 0 as their default instead of 5.
if(GetMsIntensityAccuracyPower()!=0){writer.Write(new SectionTag(8u));writer.Write(new SectionTag(GetMsIntensityAccuracyPower()));}
if(GetDadIntensityAccuracyPower()!=0){writer.Write(new SectionTag(9u));writer.Write(new SectionTag(GetDadIntensityAccuracyPower()));}
if(GetAnalogIntensityAccuracyPower()!=0){writer.Write(new SectionTag(10u));writer.Write(new SectionTag(GetAnalogIntensityAccuracyPower()));}
// The flag is only written when it is true, so the value following tag 11 is always true.
if(GetUseSpecifiedChromatogramIntensityPrecision()){writer.Write(new SectionTag(11u));writer.Write(GetUseSpecifiedChromatogramIntensityPrecision());}
// Follows the tag 5 pattern, so the Shimadzu flag is written whenever it has a value, including
// false.
if(GetConsiderCompoundTable().HasValue){writer.Write(new SectionTag(12u));writer.Write(GetConsiderCompoundTable().Value);}
// Chunk 7 closes the settings block that chunk 6 opened.
writer.Write((ChunkId)7u);}}
