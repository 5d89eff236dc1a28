/*
 * Declares the shared codes of the BRANOTOR library: converter status, polarity, unit, function,
 * file, peak and value-kind enums, the raw-reader interface and packed peak structs. The flag
 * enums use one bit per member, and members such as Both or AllForSingleFile are the OR of other
 * members. Function types, polarity and progress stage use the same numbers as their
 * Zenronex.Files counterparts, so a cast between them keeps the meaning. The structs use one-byte
 * packing, so their fields sit back to back with no padding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Telrarel.BRANOTOR {
	/// <summary>
	///  Severity of a converter status.
	/// </summary>
	public enum CONVERTER_STATUS_SEVERITY : byte {
		None = 0,
		Waring = 1,
		Error = 2,
	}

	/// <summary>
	///  Status values of a converter.
	/// </summary>
	[Flags]
	public enum CONVERTER_STATUS_VALUES : byte {
		/// <summary>
		/// Each status has its own bit, so several can be ORed into one byte. Ok (0) means no bit
		/// is set, and the eight members take all eight bits of the byte.
		/// </summary>
		Ok = 0,
		SrcFileNotFound = 1,
		UnknownSrcFileType = 2,
		InvalidSrcFile = 4,
		InvalidOption = 8,
		SrcDestSamePath = 16,
		InvalidDestFile = 32,
		DestDirNotExists = 64,
		DestFileAlreadyExists = 128,
	}

	/// <summary>
	///  Common interface of raw file readers which convert to BRANOTOR.
	/// </summary>
	public interface IRDAMConvert_RawReader: IDisposable {
		void ConvertToBRANOTOR(BRANOTORConvert_Writer writer, BackgroundWorker bw, BRANOTOR_CONVERT_PROCESS_STATUS status);
		Dictionary<string, object> OptionParameters { get; set; }
	}

	[Flags]
	public enum MsPolarity : int {
		NC = 0,
		Positive = 1,
		Negative = 2,
		/// <summary>
		/// Both is Positive | Negative, 1 | 2 = 3.
		/// </summary>
		Both = 3,
	}

	[Flags]
	public enum BRANOTORConvert_RequiredFunctoinTypes : int {
		NA = 0,
		Qual = 1,
		Quant = 2,
		/// <summary>
		/// Both is Qual | Quant, 1 | 2 = 3.
		/// </summary>
		Both = 3,
	}

	/// <summary>
	/// Uses the same numbers as ABFProcessProgressStage, so a cast maps Progress (3) to InProgress.
	/// </summary>
	public enum BRANOTOR_CONVERT_PROCESS_STAGE : int {
		NA = 0,
		Started = 1,
		Preparation = 2,
		Progress = 3,
		PostProcess = 4,
		Completed = 5,
	}

	public enum BRANOTOR_DATA_INTENSITY_UNIT : byte {
		Blank = 0,
		None = 1,
		Count = 2,
		pA = 3,
		microV = 4,
		Hz = 6,
		pg = 7,
		Percent = 51,
		NA = 98,
		Other = 99,
	}

	public enum BRANOTOR_DATA_MASS_UNIT : byte {
		Blank = 0,
		None = 1,
		MoverZ = 2,
		amu = 3,
		Th = 4,
		Da = 5,
		Percent = 51,
		ppm = 52,
		NA = 98,
		Other = 99,
	}

	public enum BRANOTOR_DATA_SEPARATION_UNIT : byte {
		Blank = 0,
		None = 1,
		Min = 2,
		Sec = 3,
		Hour = 4,
		Step = 5,
		Count = 6,
		RRT = 51,
		Percent = 52,
		NA = 98,
		Other = 99,
	}

	public enum BRANOTOR_DATA_TYPE : int {
		BRANOTOR_DATA_RAW = 1,
		BRANOTOR_DATA_PROCESSED = 2,
	}

	public enum BRANOTOR_FILE_COMPAT : int {
		BRANOTOR_FILE_COMPAT_UNK = 0,
		BRANOTOR_FILE_COMPAT_RP_V1 = 11,
		BRANOTOR_FILE_COMPAT_MR_V1 = 21,
		BRANOTOR_FILE_COMPAT_XA_V1 = 31,
		BRANOTOR_FILE_COMPAT_AL_V1 = 51,
		BRANOTOR_FILE_COMPAT_OBS = 99,
	}

	public enum BRANOTOR_FILE_TYPE : int {
		BRANOTOR_FILE_UNDEF = 0,
		BRANOTOR_FILE_RAWPROC = 1,
		BRANOTOR_FILE_ALIGN = 2,
		BRANOTOR_FILE_MULTI_RAW = 3,
		BRANOTOR_FILE_XMLANNOT = 4,
	}

	/// <summary>
	/// Uses the same numbers as ABFFunctionTypes. ANY (255) has no counterpart there, so casting it
	/// gives an unnamed ABF value.
	/// </summary>
	public enum BRANOTOR_FUNC_TYPE : byte {
		BRANOTOR_FUNC_UNDEF = 0,
		BRANOTOR_FUNC_MS = 10,
		BRANOTOR_FUNC_MS_REFERENCE = 15,
		BRANOTOR_FUNC_PDA = 20,
		BRANOTOR_FUNC_ANALOG = 30,
		BRANOTOR_FUNC_ANALOG_IR = 31,
		BRANOTOR_FUNC_ANALOG_VL = 32,
		BRANOTOR_FUNC_ANALOG_UV = 33,
		BRANOTOR_FUNC_ANALOG_CCAD = 34,
		BRANOTOR_FUNC_OTHER = 99,
		ANY = 255,
	}

	public enum BRANOTOR_MASSCHRO_TYPE : int {
		UNDEFINED = 0,
		CHROMATOGRAM = 1,
		SPECTROGRAM = 2,
	}

	[Flags]
	public enum BRANOTOR_OUTFILE_OPTIONS : ushort {
		Nothing = 0,
		Append = 1,
		Overwrite = 2,
		MultiMeasure = 4,
		Annotated = 8,
		BackupDest = 16,
		SeparateFiles = 32,
		UseSampleFileName = 64,
		DigitizeTofSegment = 128,
		JeolMsFile = 256,
		/// <summary>
		/// 1 | 4 | 8 | 16 = 29. Overwrite and SeparateFiles are not included.
		/// </summary>
		AllForSingleFile = Append | MultiMeasure | Annotated | BackupDest,
	}

	/// <summary>
	/// Pack = 1 lays the fields out with no padding: 8 + 4 + 4 + 4 + 1 = 21 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BRANOTOR_PEAK_PROC {
		public long SpotID;
		public float RTmin;
		public float Mz;
		public float SigInt;
		public BRANOTOR_PEAK_TYPE Type;
	}

	/// <summary>
	/// Two floats make 8 bytes per peak.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BRANOTOR_PEAK_RAW {
		public float Mz;
		public float SigInt;
	}

	/// <summary>
	/// Byte-backed to match the single Type byte that BRANOTOR_SpectrumProcSD packs at the end of
	/// each peak image.
	/// </summary>
	public enum BRANOTOR_PEAK_TYPE : byte {
		BRANOTOR_PEAK_UNPROCESSED = 0,
		BRANOTOR_PEAK_SELECTED = 1,
		BRANOTOR_PEAK_DETECT_SPOT = 10,
		BRANOTOR_PEAK_DETECT_SPOT_MS2 = 11,
		BRANOTOR_PEAK_SPOT_MODIFIED = 20,
		BRANOTOR_PEAK_ALIGNED = 30,
		BRANOTOR_PEAK_ALIGN_MODIFIED = 40,
		BRANOTOR_PEAK_VIRTUAL = 90,
		BRANOTOR_PEAK_ELIMINATED = 99,
	}

	public enum BRANOTOR_RangeOpt_Direction : int {
		LowerSide = 0,
		UpperSide = 1,
	}

	public enum BRANOTOR_RangeOpt_InEx : int {
		Include = 0,
		Exclude = 1,
	}

	/// <summary>
	/// Six 4-byte fields make 24 bytes with no padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SIGNPOST_PEAK {
		public int ScanNum;
		public float RT;
		public float Mz;
		public float SigInt;
		public int SpotId;
		public float IntegVol;
	}

	public enum VK_DATA_TYPE : byte {
		VK_DATA_NOT_SPECIFY = 0,
		VK_DATA_STR_ASC = 1,
		VK_DATA_STR_SJ = 2,
		VK_DATA_STR_UT8 = 3,
		VK_DATA_BOOL = 4,
		VK_DATA_CHAR = 5,
		VK_DATA_SHORT = 6,
		VK_DATA_USHORT = 7,
		VK_DATA_INT = 8,
		VK_DATA_UINT = 9,
		VK_DATA_LONG = 10,
		VK_DATA_ULONG = 11,
		VK_DATA_FLOAT = 12,
		VK_DATA_DOUBLE = 13,
		VK_DATA_TIMESPAN = 14,
		VK_DATA_DATETIME = 15,
		VK_DATA_BYTE = 16,
		VK_DATA_ARRAY = 17,
		VK_DATA_VLDATA = 18,
		VK_DATA_DECIMAL = 19,
		VK_DATA_UNKNOWN = 99,
	}
}
