namespace Zenronex.Files {
	using System;

	#region	Public interfaces and basic classes of ABF file
	/// <summary>
	/// Function types of ABF files
	/// </summary>
	public enum ABFFunctionTypes : byte {
		/// <summary>
		/// These codes match BRANOTOR_FUNC_TYPE numerically, so values can be cast between the two
		/// enums.
		/// </summary>
		Undef = 0,
		MS = 10,
		MS_Reference = 15,
		PDA = 20,
		Analog = 30,
		AnalogIR = 31,
		AnalogVL = 32,
		AnalogUV = 33,
		AnalogCCAD = 34,
		Other = 99,
	}

	/// <summary>
	/// MS level selection of ABF files
	/// </summary>
	public enum ABFMsLevel : int {
		NoSelection = 0,
		MS1Only = 1,
		MS2Only = 2,
		/// <summary>
		/// MS1Preferable lies outside the 0 to 2 range used by the plain level selections.
		/// </summary>
		MS1Preferable = 11,
	}

	/// <summary>
	/// MS polarity of ABF files
	/// </summary>
	[Flags]
	public enum ABFMsPolarity : int {
		/// <summary>
		/// Both is Positive | Negative = 3.
		/// </summary>
		NC = 0,
		Positive = 1,
		Negative = 2,
		Both = 3,
	}

	/// <summary>
	/// Stage of a process on ABF files
	/// </summary>
	public enum ABFProcessProgressStage : int {
		NA = 0,
		Started = 1,
		Preparation = 2,
		InProgress = 3,
		PostProcess = 4,
		Completed = 5,
	}

	/// <summary>
	/// Kind of a cutoff value
	/// </summary>
	public enum CutoffValueType : int {
		/// <summary>
		/// ND means no cutoff kind has been set.
		/// </summary>
		ND = 0,
		Absolute = 1,
		Relative = 2,
	}

	/// <summary>
	/// Common interface of ABF files
	/// </summary>
	public interface IABFFile: IDisposable {
		/// <summary>
		///  Returns <see cref="ABFMeasurementCollection"/> class instances belonging to the file.
		/// </summary>
		ABFMeasurementCollection Measurements { get; }
		/// <summary>
		///  Retruns the file path and name.
		/// </summary>
		string FilePath { get; }
		/// <summary>
		///  Return the file Compatibility
		/// </summary>
		Telrarel.BRANOTOR.BRANOTOR_FILE_COMPAT FileCompatibility { get; }
		/// <summary>
        ///  Return the file Version with yyyy.mm.dd
		/// </summary>
		string FileVersion { get; }
		/// <summary>
		///  Return the dll Version with yyyy.mm.dd
		/// </summary>
		string DllVersion { get; }
		/// <summary>
		///  Register an annotaion information of the datafile 
		/// </summary>
		void WriteAnnotation(object obj, bool isBinary );

		/// <summary>
		///  Register an annotaion information of the datafile 
		/// </summary>
		void WriteAnnotation (object obj);

		/// <summary>
		///  Update an annotaion information of the datafile 
		/// </summary>
		void UpdateAnnotation(object obj, bool isBinary );

		/// <summary>
		///  Update an annotaion information of the datafile 
		/// </summary>
		void UpdateAnnotation(object obj);

		/// <summary>
		///  Read an annotaion information of the datafile 
		/// </summary>
		object ReadAnnotation(Type objectType, bool isBinary );

		/// <summary>
		///  Read an annotaion information of the datafile 
		/// </summary>
		object ReadAnnotation(Type objectType);

		/// <summary>
		///  get a whole file information
		/// </summary>
		void ScanAllMeasurementInfo();
	}
	#endregion

}
