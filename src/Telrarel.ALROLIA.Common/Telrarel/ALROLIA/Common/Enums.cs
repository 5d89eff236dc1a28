using System;

namespace Telrarel.ALROLIA.Common
{
	[Flags]
	public enum AlroliaPolarityTypes
	{
		NA = 0,
		Positive = 1,
		Negative = 1 << 1,
		/// <summary>
		/// Both equals 3, the two single flags combined.
		/// </summary>
		Both = Positive | Negative
	}

	[Flags]
	public enum AlroliaCompoundIdentificationTypes : byte
	{
		NA = 0,
		Target = 1 << 0,
		Reference = 1 << 1,
	}

	[Flags]
	public enum AlroliaCompoundTypes : byte
	{
		Unknown = 0,
		ISTD = 1 << 0,
		Reference = 1 << 1,
		Both = ISTD | Reference,
	}

	public enum AlroliaConversionResultTypes
	{
		NA,
		Error,
		Warning,
		Information,
	}

	/// <summary>
	/// The instrument manufacturer.
	/// </summary>
	public enum AlroliaInstrumentManufacturers : byte
	{
		NA,
		Generic,
		Agilent,
		Bruker,
		SCIEX,
		Shimadzu,
		ThermoFisher,
		Waters
	}

	/// <summary>
	/// Specifies the detector type for the converted file data.
	/// </summary>
	/// <remarks>
	/// Excluding UV.
	/// </remarks>
	public enum AlroliaDetectorTypes : byte
	{
		NA,
		MS,
		DAD,
		Analog
	}

	/// <summary>
	/// These numbers form the first part of code strings; InternalError hides detail text in
	/// RawDataAccessException.Message.
	/// </summary>
	public enum AlroliaMessageCodeTopLevels
	{
		ForUsers = 0,
		InternalError = 5
	}

	/// <summary>
	/// These numbers form the middle part of code strings, and TryParse reads at most two digits,
	/// so values above 99 cannot be parsed back.
	/// </summary>
	public enum AlroliaMessageCodeSourceLevels
	{
		[Obsolete("Should no longer use")]
		Common = 0,
        AlroliaCommon = 1,
        HiveConvertCommon = 2,
        TelrarelCommon = 10,
		TelrarelAbfV1 = 11,
		TelrarelAbfV2 = 12,
        TelrarelHive = 13,
        XmlCommon = 20,
        MzXml = 21,
        MzML = 22,
        NetCdf = 25,
		AgilentMassHunter = 31,
		AgilentChemStation = 32,
		BrukerCompassXtract = 35,
		BrukerTims = 36,
		SciexWiff = 41,
        SciexWiff2 = 42,
        ShimadzuIoModule = 51,
        ThermoRawReader = 61,
        WatersMassLynx = 65,
    }

	public enum AlroliaCommonMessageCodes
	{
        NoData,
        NoDataInTheFile,
        OnlyForQual,
        FileCorruption,
        MultiBytesPathExtraMsg,
        MissingDLL,
        ImportDllNotFound,
	}

	/// <summary>
	/// The analysis types.
	/// </summary>
	[Flags]
	public enum AlroliaAnalysisTypes : byte
	{
		NA = 0,
        Qual = 1,
		Quan = 1 << 1,
		DAD = 1 << 2,
		Analog = 1 << 3,
		/// <summary>
		/// All is 15, the four flags above; a new flag requires All to be raised.
		/// </summary>
		All = (1 << 4) - 1,
	}

	/// <summary>
	/// The quantification analysis types.
	/// </summary>
	/// <remarks>
	/// Can be combined as Flags.
	/// </remarks>
	[Flags]
	public enum AlroliaQuanAnalysisTypes : byte
	{
		NA = 0,
		SRM = 1,
		SIM = 1 << 1,
		/// <summary>
		/// All is 255, every bit of the byte, so new flags are included without change.
		/// </summary>
		All = (1 << 8) - 1,
	}

	/// <summary>
	/// The result detail category tags.
	/// </summary>
	public enum AlroliaResultDetailCategoryTags
	{
        /// <summary>
        /// Tags without an entry in ResultDetailCategoryMessages get a generic text in
        /// AlroliaConversionResultDetail.
        /// </summary>
        NA,
		AgRetrieveDiaInfo,
		AgMultiplePrecursor,
		AgMrmMissMatch,
		AgAnalogAnalysisList,
		SxSampleError,
		TfSrmTableInfo,
		SzCompoundToEvent,
		SzEventToCompound,
        SzCompoundComment1RtRange,
		SzUnusedRefIon,
		PrecursorNotFound,
		AnalogAnalysis,
		NoDataSample
	}
}
