/*
 * Two uint tag sets for a block-structured format: BlockTag and the separately numbered
 * HiveBlockTag. Most tags come as Begin/End pairs, and in every pair the End value is the Begin
 * value plus one. Single tags mark options, jump tables, addressing or payload encodings. The same
 * name has different numbers in the two sets, so a raw value only has meaning in the set it was
 * written with.
 */
namespace Telrarel.Hive.Reader;


enum BlockTag : uint
{
	/// <summary>
	/// Zero as None makes a default-initialised BlockTag read as no tag.
	/// </summary>
	None							= 0x00u,
	EndOfData						= 0x01u,
	EndOfDataGrave					= 0x02u,
	EndOfDataLight					= 0x03u,
	BeginOfSimpleBlock				= 0x04u,
	EndOfSimpleBlock				= 0x05u,
	BeginOfAnnotatedBlock			= 0x06u,
	EndOfAnnotatedBlock				= 0x07u,
	BlockAnnotator1					= 0x08u,
	BlockAnnotator2					= 0x09u,
	BeginOfSimpleStruct				= 0x0Au,
	EndOfSimpleStruct				= 0x0Bu,
	BeginOfSimpleCollection			= 0x0Cu,
	EndOfSimpleCollection			= 0x0Du,
	BeginOfSimpleLookup				= 0x0Eu,
	EndOfSimpleLookup				= 0x0Fu,
	BlockAnnotatorKeyVal			= 0x10u,	// Construct multi level annotators
	ContinueDataFollows				= 0x11u,
	ContinueDataFromTheAddress		= 0x12u,
	BeginOfJumpAddressTable			= 0x13u,
	EndOfJumpAddressTable			= 0x14u,
	BeginOfSpectrum					= 0x15u,
	EndOfSpectrum					= 0x16u,
	BeginOfChromatogram				= 0x17u,
	EndOfChromatogram				= 0x18u,
	BlockDescriptorOfCounts			= 0x19u,
	BlockDescriptorOfRank			= 0x1Au,
	BlockDescriptorForValRange		= 0x1Bu,
	BlockDescriptorForXRange		= 0x1Cu,
	BlockDescriptorForYRange		= 0x1Du,
	BeginOfScanDataBlock			= 0x1Eu,
	EndOfScanDataBlock				= 0x1Fu,
	BeginOfScanDescriptor			= 0x20u,
	EndOfScanDescriptor				= 0x21u,
	BeginOfFunctionBlock			= 0x22u,
	EndOfFunctionBlock				= 0x23u,
	BeginOfFunctionDescriptor		= 0x24u,
	EndOfFunctionDescriptor			= 0x25u,
	BeginOfMeasurementBlock			= 0x26u,
	EndOfMeasurementBlock			= 0x27u,
	BeginOfMeasurementDescriptor	= 0x28u,
	EndOfMeasurementDescriptor		= 0x29u,
	
	/// <summary>
	/// Both names share 0x2A, so converting that value back into a name may give either one.
	/// </summary>
	StartOfAbfAsVDP					= 0x2Au,
	LimitOfAbfAsVDP					= 0x2Au,
	
	BeginOfAbfDescriptor			= 0x2Bu,
	EndOfAbfDescriptor				= 0x2Cu,
	BeginOfSubstantialDataDivision	= 0x2Du,
	EndOfSubstantialDataDivision	= 0x2Eu,
	
	BeginOfFunctionIndicesSection	= 0x2Fu,
	EndOfFunctionIndicesSection		= 0x30u,
	BeginOfMeasurementIndexBlock	= 0x31u,
	EndOfMeasurementIndexBlock		= 0x32u,
	BeginOfFunctionIndexBlock		= 0x33u,
	EndOfFunctionIndexBlock			= 0x34u,
	BeginOfScanIndexBlock			= 0x35u,
	EndOfScanIndexBlock				= 0x36u,
	BeginOfSpectrumIndexDescriptor	= 0x37u,
	EndOfSpectrumIndexDescriptor	= 0x38u,

	BlockDescriptorForTotalAndBasePeak		= 0x39u,
	/// <summary>
	/// Single tags with no matching End, like the unpaired entries at 0x3F and 0x46 to 0x48.
	/// </summary>
	DiscontinueDataBlock					= 0x3Au,
	OriginOfRelativeAddress					= 0x3Bu,
	GlobalJumpTable							= 0x3Cu,

	BeginOfScanSeriesBlock					= 0x3Du,
	EndOfScanSeriesBlock					= 0x3Eu,

	FunctionContainsChromatogramInsteadOfScanSpectra = 0x3Fu,

	BeginOfSpectrumIndexBlock				= 0x40u,
	EndOfSpectrumIndexBlock					= 0x41u,
	BeginOfScanFunctionIndicesBlock			= 0x42u,
	EndOfScanFunctionIndicesBlock			= 0x43u,

	BeginOfAnnotationHeaderBlock			= 0x44u,
	EndOfAnnotationHeaderBlock				= 0x45u,

	CurrentPositionAsRelativeOrigin			= 0x46u,
	AbsolutePositionIndex					= 0x47u,
	AbfFormatOptions1						= 0x48u,
	
	/// <summary>
	/// Lies well above the highest real tag, 0x48, and needs only the low twelve bits of the uint.
	/// </summary>
	LastDummySymbol					= 0xFFFu
}

/// <summary>
/// Numbering starts again here, so BeginOfSpectrum is 0x0D in this set but 0x15 in BlockTag. The
/// End value is Begin plus one in this set as well.
/// </summary>
enum HiveBlockTag : uint
{
	None							= 0x00u,

	StartOfHive						= 0x01,
	LimitOfHive						= 0x02,

	BeginOfHiveDescription			= 0x03,
	EndOfHiveDescription			= 0x04,
	
	GlobalOption					= 0x05,
	BeginOfConversionOption			= 0x06,
	EndOfConversionOption			= 0x07,
	
	/// <summary>
	/// Values 0x08 and 0x09 are skipped, and GlobalJumpTable is 0x0A here but 0x3C in BlockTag.
	/// </summary>
	GlobalJumpTable					= 0x0A,

	BeginOfMeasurementBlock			= 0x0B,
	EndOfMeasurementBlock			= 0x0C,

	BeginOfSpectrum					= 0x0D,
	EndOfSpectrum					= 0x0E,

	BeginOfChromatogram				= 0x0F,
	EndOfChromatogram				= 0x10,

	BeginOfMeasurementIndexBlock	= 0x14,
	EndOfMeasurementIndexBlock		= 0x15,

	BeginOfMeasurementDescription	= 0x16,
	EndOfMeasurementDescription		= 0x17,

	BeginOfIndexedPropertyBlock		= 0x18,
	EndOfIndexedPropertyBlock		= 0x19,

	BeginOfFunctionIndexBlock		= 0x1A,
	EndOfFunctionIndexBlock			= 0x1B,

	BeginOfFunctionDescription		= 0x1C,
	EndOfFunctionDescription		= 0x1D,

	BeginOfSpectrumDescription		= 0x1E,
	EndOfSpectrumDescription		= 0x1F,

	BeginOfSpectrumIndexBlock		= 0x20,
	EndOfSpectrumIndexBlock			= 0x21,

	BeginOfAcquisitionCondition		= 0x22,
	EndOfAcquisitionCondition		= 0x23,
	BeginOfAdditionalCondition		= 0x24,
	EndOfAdditionalCondition		= 0x25,

	/// <summary>
	/// From here the tags are unpaired and name payload encodings. Spectrum variants are at 0x28 to
	/// 0x2B and 0x32 to 0x38, mixed in with the DAD intensity tags, and chromatogram variants are
	/// at 0x2D to 0x2F.
	/// </summary>
	SpectrumNoCompression			= 0x28,
	SpectrumZstdCompression			= 0x29,
	SpectrumMzAndZstdCompression	= 0x2A,
	
	SpectrumBySciexFormat			= 0x2B,

	ChromatogramNoCompression		= 0x2D,
	ChromatogramZstdCompression		= 0x2E,

	ChromatogramZstdEfficientCompression	= 0x2F,

	SpectrumZstdCompressionWithDouble		= 0x32,

	DadIntensitiesInsteadOfSpectrum			= 0x33,

	SpectrumZstdEfficientCompression		= 0x34,
	SpectrumMzAndZstdEfficientCompression	= 0x35,

	SpectrumBySciexFormatEfficientCompression		= 0x36,
	DadIntensitiesZstdEfficientCompression			= 0x37,
	SpectrumByAgilentFormatEfficientCompression		= 0x38,

	/// <summary>
	/// At 0x64, decimal 100, this pair leaves every value from 0x39 to 0x63 unused.
	/// </summary>
	BeginOfAnnotationIndexBlock						= 0x64,
	EndOfAnnotationIndexBlock						= 0x65
}
