/*
 * Gives fixed unsigned 32-bit codes to named markers, where most Begin members have a matching End
 * member, and to a set of single-value spectrum, chromatogram and intensity encodings.
 */
namespace Telrarel.Hive.Internal
{
	/// <summary>
	/// Casting a number to this enum does not check it against the listed members, so an unlisted
	/// code such as 8 or 0x11 stays as a plain number.
	/// </summary>
	internal enum HiveSymbols : uint
	{
		/// <summary>
		/// Zero is the default value of any unset field of this type.
		/// </summary>
		None = 0x00000000,

		StartOfHive = 0x00000001,
		LimitOfHive = 0x00000002,

		/// <summary>
		/// In each Begin/End pair the End code is the Begin code plus one, for example 0x03 and
		/// 0x04.
		/// </summary>
		BeginOfHiveDescription = 0x00000003,
		EndOfHiveDescription = 0x00000004,

		GlobalOption = 0x00000005,

		BeginOfConversionOption = 0x00000006,
		EndOfConversionOption = 0x00000007,

		/// <summary>
		/// Codes 8 and 9 are unassigned, as are 0x11 to 0x13.
		/// </summary>
		GlobalJumpTable = 0x0000000A,

		BeginOfMeasurementBlock = 0x0000000B,
		EndOfMeasurementBlock = 0x0000000C,

		BeginOfSpectrum = 0x0000000D,
		EndOfSpectrum = 0x0000000E,

		BeginOfChromatogram = 0x0000000F,
		EndOfChromatogram = 0x00000010,

		BeginOfMeasurementIndexBlock = 0x00000014,
		EndOfMeasurementIndexBlock = 0x00000015,

		BeginOfMeasurementDescription = 0x00000016,
		EndOfMeasurementDescription = 0x00000017,

		BeginOfIndexedPropertyBlock = 0x00000018,
		EndOfIndexedPropertyBlock = 0x00000019,

		BeginOfFunctionIndexBlock = 0x0000001A,
		EndOfFunctionIndexBlock = 0x0000001B,

		BeginOfFunctionDescription = 0x0000001C,
		EndOfFunctionDescription = 0x0000001D,

		BeginOfSpectrumDescription = 0x0000001E,
		EndOfSpectrumDescription = 0x0000001F,

		BeginOfSpectrumIndexBlock = 0x00000020,
		EndOfSpectrumIndexBlock = 0x00000021,

		BeginOfAcquisitionCondition = 0x00000022,
		EndOfAcquisitionCondition = 0x00000023,

		BeginOfAdditionalCondition = 0x00000024,
		EndOfAdditionalCondition = 0x00000025,

		/// <summary>
		/// These codes run from 0x28 to 0x38, leaving out 0x2C, 0x30 and 0x31, and none of them has
		/// an End partner.
		/// </summary>
		SpectrumNoCompression = 0x00000028,
		SpectrumZstdCompression = 0x00000029,
		SpectrumMzAndZstdCompression = 0x0000002A,
		SpectrumBySciexFormat = 0x0000002B,
		ChromatogramNoCompression = 0x0000002D,
		ChromatogramZstdCompression = 0x0000002E,
		ChromatogramZstdEfficientCompression = 0x0000002F,
		SpectrumZstdCompressionWithDouble = 0x00000032,
		DadIntensitiesInsteadOfSpectrum = 0x00000033,
		SpectrumZstdEfficientCompression = 0x00000034,
		SpectrumMzAndZstdEfficientCompression = 0x00000035,
		SpectrumBySciexFormatEfficientCompression = 0x00000036,
		DadIntensitiesZstdEfficientCompression = 0x00000037,
		SpectrumByAgilentFormatEfficientCompression = 0x00000038,

		/// <summary>
		/// This pair starts at 0x64, which is decimal 100.
		/// </summary>
		BeginOfAnnotationIndexBlock = 0x00000064,
		EndOfAnnotationIndexBlock = 0x00000065,
	}
}
