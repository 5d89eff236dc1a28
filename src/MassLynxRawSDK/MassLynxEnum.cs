/*
 * Defines the integer codes this SDK exchanges with the native MassLynx layer: function, ion mode
 * and acquisition types, header, scan, batch and sample-list keys, and keys and values for
 * AutoLynx, lock mass, centroiding, smoothing and thresholds. Members are either numbered
 * explicitly or count up by position from a RawBase constant or a fixed start.
 * MassLynxAcquisitionType and MassLynxBaseType both use small numbers and 99; every other enum
 * keeps its own numeric band between 100 and 1601. The provider interfaces take several of these
 * enums directly, so their numbers, not their names, are what native calls receive.
 */
namespace MassLynxRawSDK
{
    /// <summary>
    /// Offsets from HEADER_ITEM_BASE give 1201, 1203 and 1204, just above the function-definition
    /// band; 1202 has no member.
    /// </summary>
    public enum AnalogParameter : int
    {
        DESCRIPTION = RawBase.HEADER_ITEM_BASE + 901, /* Channel description */
        UNITS = RawBase.HEADER_ITEM_BASE + 903, /* Channel Units */
        TYPE = RawBase.HEADER_ITEM_BASE + 904 /* Channel TYPE e.g. analog, readback etc */
    };

    public enum AnalogTraceType : int
    {
        /// <summary>
        /// Only ANALOG is given a value. ELSD and READBACK take 1251 and 1252 by position, so
        /// inserting a name before them would renumber them.
        /// </summary>
        ANALOG = 1250, ELSD, READBACK /* Masslynx trace types for analog channel readams*/
    };
    /// <summary>
    /// All sixteen members count up from QUEUEFOLDER at 1350, so EXTERNALTIMEOUT is 1365. Each
    /// value depends on position, so new settings belong after EXTERNALTIMEOUT, and reordering
    /// changes every later value.
    /// </summary>
    public enum AutoLynxSettings : int
    {
        QUEUEFOLDER = 1350,
        PROCESSEDFOLDER,
        FAILEDFOLDER,
        STATUSFILE,
        ABORTFILE,
        BROWSERFILE,
        FILTERS,
        SCHEMENAME,
        ACQUIRE,
        CREATESUMMARY,
        PRINTREPORT,
        PROCESS,
        PROFILE,
        QUANTIFY,
        WAITBEFORESUBMIT,
        EXTERNALTIMEOUT
    }
    /// <summary>
    /// SAMPLELISTQUEUED is 1300, and the eight names after it count up to ACQUIRING at 1308.
    /// UNINITIALISED is pinned to 1320, which leaves 1309 to 1319 free; a status added before it by
    /// position would take 1309.
    /// </summary>
    public enum AutoLynxStatus : int
    {
        SAMPLELISTQUEUED = 1300,
        SAMPLELISTPROCESSED,
        SAMPLELISTFAILED,
        SAMPLELISTNOTFOUND,
        AUTOLYNXNOTRUNNING,

        ABORTED,

        ABORTING,

        QUEUEEMPTY,

        ACQUIRING,

        UNINITIALISED = 1320
    };

    /// <summary>
    /// Holds a single key, 1400, which lies between the AutoLynx settings band and the smoothing
    /// keys.
    /// </summary>
    public enum CentroidParameter : int
    {
        RESOLUTION = 1400, /* Low mass CRM resolution */
    };

    /// <summary>
    /// Every key is numbered explicitly from 1100 to 1109, so the order of the lines does not
    /// affect the values. The band lies between the lock mass keys and the analog channel keys.
    /// </summary>
    public enum FunctionDefinition : int
    {
        CONTINUUM = 1100, /* data type - true for continuum, false for centroid */
        IONMODE = 1101, /* Ion mode [MassLynxIonMode]	*/
        FUNCTIONTYPE = 1102, /* Function type [MassLynxFunctionType]	*/
        STARTMASS = 1103, /* Function start mass */
        ENDMASS = 1104, /* Function end mass	*/
        CDT_SCANS = 1105, /* Number of CDT scans, true = CDT, false standard	*/
        SAMPLINGFREQUENCY = 1106, /* Function sampling frequency i.e. 1 per second, hz	E.g. 1		*/
        LTEFF = 1107, /* Quad Low Transmission Efficiency parameter  Typical value 1000 */
        VEFF = 1108, /* Quad Resolution parameter  Suggested value 150 */
        RESOLUTION = 1109,
    };

    /// <summary>
    /// LOCKMASS_ITEM_BASE plus 0, 1 and 2 gives 1000, 1001 and 1002.
    /// </summary>
    public enum LockMassParameter : int
    {
        MASS = RawBase.LOCKMASS_ITEM_BASE + 0, /* Lockmass value */
        TOLERANCE = RawBase.LOCKMASS_ITEM_BASE + 1, /* Lockmass search tolerance */
        FORCE = RawBase.LOCKMASS_ITEM_BASE + 2, /* Force lockmass recognition */
    };

    /// <summary>
    /// Uses 0 to 4, with 99 for unset, so default(MassLynxAcquisitionType) is DDA rather than
    /// UNINITIALISED. MassLynxBaseType uses the same numbers, so a bare int cannot tell the two
    /// apart.
    /// </summary>
    public enum MassLynxAcquisitionType : int
    {
        DDA = 0,
        MSE = 1,
        HDDDA = 2,
        HDMSE = 3,
        SONAR = 4,

        UNINITIALISED = 99
    };

    /// <summary>
    /// Members run from 1 to 8, plus 99 for unset. No member has the value 0, so
    /// default(MassLynxBaseType) matches no named member.
    /// </summary>
    public enum MassLynxBaseType : int
    {
        scan = 1,
        info = 2,
        chrom = 3,
        analog = 4,
        lockmass = 5,
        centroid = 6,
        dda = 7,
        mse = 8,
        uninitialised = 99
    };

    /// <summary>
    /// BATCH_ITEM_BASE plus 0 to 4 gives 900 to 904, just below the lock mass band.
    /// </summary>
    public enum MassLynxBatchItem : int
    {
        SAMPLELIST_NAME = RawBase.BATCH_ITEM_BASE + 0, /* Sample List name */
        FIRST_SAMPLE = RawBase.BATCH_ITEM_BASE + 1, /* First sample in list to be processed */
        LAST_SAMPLE = RawBase.BATCH_ITEM_BASE + 2, /* Last sample in list to be processed */
        CURRENT_SAMPLE = RawBase.BATCH_ITEM_BASE + 3, /* Current sample in list being processed */
        BATCH_USER_NAME = RawBase.BATCH_ITEM_BASE + 4 /* user name for batch 		*/
    };

    /// <summary>
    /// MS takes FUNCTION_TYPE_BASE, which is 200, and each later name in the run adds one, so MRM
    /// is 209, TOF is 213 and ASMRMQ is 231. UNINITIALISED is pinned to 299, while
    /// default(MassLynxFunctionType) is 0 and matches no member. GetFunctionType and
    /// GetFunctionTypeString in the info reader provider pass these values by number.
    /// </summary>
    public enum MassLynxFunctionType : int
    {
        MS = RawBase.FUNCTION_TYPE_BASE, SIR, DLY, CAT, OFF, PAR, DAU, NL, NG, MRM, Q1F, MS2, DAD, TOF, PSD, TOFS, TOFD, MTOF,
	    TOFM, TOFP, ASVS, ASMS, ASVSIR, ASMSIR, QUADD, ASBE, ASB2E, ASCNL, ASMIKES, ASMRM, ASNRMS, 
	    ASMRMQ,
	    /// <summary>
	    /// SIM and TOFMS are aliases for SIR (201) and TOFM (218). Because two names share a value,
	    /// Enum.ToString may return either one, and a switch cannot list both. A member added after
	    /// TOFMS without a value would count on from 218 to 219 and clash with TOFP.
	    /// </summary>
	    SIM = SIR, TOFMS = TOFM,
	    UNINITIALISED = 299
    };

    /// <summary>
    /// Fifty keys, each numbered explicitly with no gaps: VERSION is 300 and MUX_STREAM is 349.
    /// GetHeaderItemValue in the info reader provider takes an array of them.
    /// </summary>
    public enum MassLynxHeaderItem : int
    {
        VERSION = RawBase.HEADER_ITEM_BASE + 0,
        ACQUIRED_NAME = RawBase.HEADER_ITEM_BASE + 1,
        ACQUIRED_DATE = RawBase.HEADER_ITEM_BASE + 2,
        ACQUIRED_TIME = RawBase.HEADER_ITEM_BASE + 3,
        JOB_CODE = RawBase.HEADER_ITEM_BASE + 4,
        TASK_CODE = RawBase.HEADER_ITEM_BASE + 5,
        USER_NAME = RawBase.HEADER_ITEM_BASE + 6,
        INSTRUMENT = RawBase.HEADER_ITEM_BASE + 7,
        CONDITIONS = RawBase.HEADER_ITEM_BASE + 8,
        LAB_NAME = RawBase.HEADER_ITEM_BASE + 9,
        SAMPLE_DESCRIPTION = RawBase.HEADER_ITEM_BASE + 10,
        SOLVENT_DELAY = RawBase.HEADER_ITEM_BASE + 11,
        SUBMITTER = RawBase.HEADER_ITEM_BASE + 12,
        SAMPLE_ID = RawBase.HEADER_ITEM_BASE + 13,
        BOTTLE_NUMBER = RawBase.HEADER_ITEM_BASE + 14,
        ANALOG_CH1_OFFSET = RawBase.HEADER_ITEM_BASE + 15,
        ANALOG_CH2_OFFSET = RawBase.HEADER_ITEM_BASE + 16,
        ANALOG_CH3_OFFSET = RawBase.HEADER_ITEM_BASE + 17,
        ANALOG_CH4_OFFSET = RawBase.HEADER_ITEM_BASE + 18,
        CAL_MS1_STATIC = RawBase.HEADER_ITEM_BASE + 19,
        CAL_MS2_STATIC = RawBase.HEADER_ITEM_BASE + 20,
        CAL_MS1_STATIC_PARAMS = RawBase.HEADER_ITEM_BASE + 21,		/*	Qtof, reflectron, lens voltages	*/
        CAL_MS1_DYNAMIC_PARAMS = RawBase.HEADER_ITEM_BASE + 22,		/*	Qtof 						*/
        CAL_MS2_STATIC_PARAMS = RawBase.HEADER_ITEM_BASE + 23,
        CAL_MS2_DYNAMIC_PARAMS = RawBase.HEADER_ITEM_BASE + 24,
        CAL_MS1_FAST_PARAMS = RawBase.HEADER_ITEM_BASE + 25,
        CAL_MS2_FAST_PARAMS = RawBase.HEADER_ITEM_BASE + 26,
        CAL_TIME = RawBase.HEADER_ITEM_BASE + 27,
        CAL_DATE = RawBase.HEADER_ITEM_BASE + 28,
        CAL_TEMPERATURE = RawBase.HEADER_ITEM_BASE + 29,		/*	Qtof, quad				*/
        INLET_METHOD = RawBase.HEADER_ITEM_BASE + 30,
        SPARE1 = RawBase.HEADER_ITEM_BASE + 31,
        SPARE2 = RawBase.HEADER_ITEM_BASE + 32,
        SPARE3 = RawBase.HEADER_ITEM_BASE + 33,
        SPARE4 = RawBase.HEADER_ITEM_BASE + 34,
        SPARE5 = RawBase.HEADER_ITEM_BASE + 35,
        MS_METHOD = RawBase.HEADER_ITEM_BASE + 36,
        INLET_PRERUN_METHOD = RawBase.HEADER_ITEM_BASE + 37,
        INLET_POSTRUN_METHOD = RawBase.HEADER_ITEM_BASE + 38,
        INLET_SWITCH_METHOD = RawBase.HEADER_ITEM_BASE + 39,
        HPLC_METHOD = RawBase.HEADER_ITEM_BASE + 40,
        TUNE_METHOD = RawBase.HEADER_ITEM_BASE + 41,
        FRACTIONLYNX_METHOD = RawBase.HEADER_ITEM_BASE + 42,
        REINJECTIONS = RawBase.HEADER_ITEM_BASE + 43,
        PIC_MRM_FUNCTION = RawBase.HEADER_ITEM_BASE + 44,
        PIC_SCAN_FUNCTION = RawBase.HEADER_ITEM_BASE + 45,
        SCANWAVE_FUNC_LIST = RawBase.HEADER_ITEM_BASE + 46,
        CALIBRATION_FILE = RawBase.HEADER_ITEM_BASE + 47,
        ASSOCIATED_DATAFILE = RawBase.HEADER_ITEM_BASE + 48,
        MUX_STREAM = RawBase.HEADER_ITEM_BASE + 49
    };

    /// <summary>
    /// EI_POS is 100, and the rest count up by position to LD_NEG at 113. Each positive mode
    /// therefore has an even value, and its negative partner has the next odd one. Inserting a
    /// single member would shift every later mode and break that pairing. UNINITIALISED is pinned
    /// to 199, just below the function types.
    /// </summary>
    public enum MassLynxIonMode : int
    {
        EI_POS = RawBase.ION_MODE_BASE + 0,
        EI_NEG,
        CI_POS,
        CI_NEG,
        FB_POS,
        FB_NEG,
        TS_POS,
        TS_NEG,
        ES_POS,
        ES_NEG,
        AI_POS,
        AI_NEG,
        LD_POS,
        LD_NEG,

        UNINITIALISED = 199
    };

    /// <summary>
    /// Every key is explicit and the run has no gaps, from FILE_NAME at 700 (300 + 400) to CURVE_DB
    /// at 817. The band begins right after MassLynxScanItem.UNINITIALISED at 699 and ends below the
    /// batch keys at 900.
    /// </summary>
    public enum MassLynxSampleListItem : int
    {			/* First Column */
        FILE_NAME = RawBase.HEADER_ITEM_BASE + 400,	/*  Result File  */
        FILE_TEXT = RawBase.HEADER_ITEM_BASE + 401,	/*  Description  */
        MS_FILE = RawBase.HEADER_ITEM_BASE + 402,	/*  .MS file name for Mass Spec acquisition */
        MS_TUNE_FILE = RawBase.HEADER_ITEM_BASE + 403,	/*  .TUN file name for Mass Spec acquisition */
        INLET_FILE = RawBase.HEADER_ITEM_BASE + 404,	/*  .UNI file name for Inlet System acquisition */
        INLET_PRERUN = RawBase.HEADER_ITEM_BASE + 405,	/*  .UNI file name for Inlet system pre run events */
        INLET_POSTRUN = RawBase.HEADER_ITEM_BASE + 406,	/*  .UNI file name for Inlet system post run events */
        INLET_SWITCH = RawBase.HEADER_ITEM_BASE + 407,	/*  .UNI file name for Inlet system switch events*/
        AUTO_FILE = RawBase.HEADER_ITEM_BASE + 408,	/* Autolynx file name */
        PROCESS = RawBase.HEADER_ITEM_BASE + 409,	/*  .PRO file name for process data after acquisition */
        PROCESS_PARAMS = RawBase.HEADER_ITEM_BASE + 410,	/*  T-bled process parameters (space separated)  */
        PROCESS_OPTIONS = RawBase.HEADER_ITEM_BASE + 411,	/*  Process options, 0 - off, 1- process	 */
        ACQU_PROCESS_FILE = RawBase.HEADER_ITEM_BASE + 412,	/*  .PRO file for process data during acquisition */
        ACQU_PROCESS_PARAMS = RawBase.HEADER_ITEM_BASE + 413,	/*  T-bled process parameters (space separated)  */
        ACQU_PROCESS_OPTIONS = RawBase.HEADER_ITEM_BASE + 414,	/*  Process options, 0 - off, 1- process	 */
        PROCESS_ACTION = RawBase.HEADER_ITEM_BASE + 415,	/*  Process action, NB Column E data	 */
        SAMPLE_LOCATION = RawBase.HEADER_ITEM_BASE + 416,	/*  Bottle number from inlet method  */
        SAMPLE_GROUP = RawBase.HEADER_ITEM_BASE + 417,	/*  Sample Group	*/
        JOB = RawBase.HEADER_ITEM_BASE + 418,	/*  Job code	*/
        TASK = RawBase.HEADER_ITEM_BASE + 419,	/*  Task code	*/
        USER = RawBase.HEADER_ITEM_BASE + 420,	/*  User	*/
        SUBMITTER = RawBase.HEADER_ITEM_BASE + 421,	/*  Submitter	*/
        CONDITIONS = RawBase.HEADER_ITEM_BASE + 422,	/*  Conditions	*/
        TYPE = RawBase.HEADER_ITEM_BASE + 423,	/*  Sample Type  */
        CONTROL = RawBase.HEADER_ITEM_BASE + 424,	/*  Control	*/

        /// <summary>
        /// ID is 725. The twenty concentration keys, CONC_A to CONC_T, follow at 726 to 745.
        /// </summary>
        ID = RawBase.HEADER_ITEM_BASE + 425,	/* Quantification parameters */
        CONC_A = RawBase.HEADER_ITEM_BASE + 426,
        CONC_B = RawBase.HEADER_ITEM_BASE + 427,
        CONC_C = RawBase.HEADER_ITEM_BASE + 428,
        CONC_D = RawBase.HEADER_ITEM_BASE + 429,
        CONC_E = RawBase.HEADER_ITEM_BASE + 430,
        CONC_F = RawBase.HEADER_ITEM_BASE + 431,
        CONC_G = RawBase.HEADER_ITEM_BASE + 432,
        CONC_H = RawBase.HEADER_ITEM_BASE + 433,
        CONC_I = RawBase.HEADER_ITEM_BASE + 434,
        CONC_J = RawBase.HEADER_ITEM_BASE + 435,
        CONC_K = RawBase.HEADER_ITEM_BASE + 436,
        CONC_L = RawBase.HEADER_ITEM_BASE + 437,
        CONC_M = RawBase.HEADER_ITEM_BASE + 438,
        CONC_N = RawBase.HEADER_ITEM_BASE + 439,
        CONC_O = RawBase.HEADER_ITEM_BASE + 440,
        CONC_P = RawBase.HEADER_ITEM_BASE + 441,
        CONC_Q = RawBase.HEADER_ITEM_BASE + 442,
        CONC_R = RawBase.HEADER_ITEM_BASE + 443,
        CONC_S = RawBase.HEADER_ITEM_BASE + 444,
        CONC_T = RawBase.HEADER_ITEM_BASE + 445,
        /// <summary>
        /// WAVELENGTH_A to WAVELENGTH_J take 746 to 755.
        /// </summary>
        WAVELENGTH_A = RawBase.HEADER_ITEM_BASE + 446,
        WAVELENGTH_B = RawBase.HEADER_ITEM_BASE + 447,
        WAVELENGTH_C = RawBase.HEADER_ITEM_BASE + 448,
        WAVELENGTH_D = RawBase.HEADER_ITEM_BASE + 449,
        WAVELENGTH_E = RawBase.HEADER_ITEM_BASE + 450,
        WAVELENGTH_F = RawBase.HEADER_ITEM_BASE + 451,
        WAVELENGTH_G = RawBase.HEADER_ITEM_BASE + 452,
        WAVELENGTH_H = RawBase.HEADER_ITEM_BASE + 453,
        WAVELENGTH_I = RawBase.HEADER_ITEM_BASE + 454,
        WAVELENGTH_J = RawBase.HEADER_ITEM_BASE + 455,
        /// <summary>
        /// MASS_A to MASS_Z are 756 to 781, and MASS_AA to MASS_DD continue at 782 to 785, thirty
        /// mass keys in all.
        /// </summary>
        MASS_A = RawBase.HEADER_ITEM_BASE + 456,
        MASS_B = RawBase.HEADER_ITEM_BASE + 457,
        MASS_C = RawBase.HEADER_ITEM_BASE + 458,
        MASS_D = RawBase.HEADER_ITEM_BASE + 459,
        MASS_E = RawBase.HEADER_ITEM_BASE + 460,
        MASS_F = RawBase.HEADER_ITEM_BASE + 461,
        MASS_G = RawBase.HEADER_ITEM_BASE + 462,
        MASS_H = RawBase.HEADER_ITEM_BASE + 463,
        MASS_I = RawBase.HEADER_ITEM_BASE + 464,
        MASS_J = RawBase.HEADER_ITEM_BASE + 465,
        MASS_K = RawBase.HEADER_ITEM_BASE + 466,
        MASS_L = RawBase.HEADER_ITEM_BASE + 467,
        MASS_M = RawBase.HEADER_ITEM_BASE + 468,
        MASS_N = RawBase.HEADER_ITEM_BASE + 469,
        MASS_O = RawBase.HEADER_ITEM_BASE + 470,
        MASS_P = RawBase.HEADER_ITEM_BASE + 471,
        MASS_Q = RawBase.HEADER_ITEM_BASE + 472,
        MASS_R = RawBase.HEADER_ITEM_BASE + 473,
        MASS_S = RawBase.HEADER_ITEM_BASE + 474,
        MASS_T = RawBase.HEADER_ITEM_BASE + 475,
        MASS_U = RawBase.HEADER_ITEM_BASE + 476,
        MASS_V = RawBase.HEADER_ITEM_BASE + 477,
        MASS_W = RawBase.HEADER_ITEM_BASE + 478,
        MASS_X = RawBase.HEADER_ITEM_BASE + 479,
        MASS_Y = RawBase.HEADER_ITEM_BASE + 480,
        MASS_Z = RawBase.HEADER_ITEM_BASE + 481,
        MASS_AA = RawBase.HEADER_ITEM_BASE + 482,
        MASS_BB = RawBase.HEADER_ITEM_BASE + 483,
        MASS_CC = RawBase.HEADER_ITEM_BASE + 484,
        MASS_DD = RawBase.HEADER_ITEM_BASE + 485,

        /// <summary>
        /// FRACTION_FILE is 786 and FRACTION_1 to FRACTION_10 are 787 to 796.
        /// FRACTION_BOOLEAN_LOGIC and FRACTION_START close the group at 797 and 798.
        /// </summary>
        FRACTION_FILE = RawBase.HEADER_ITEM_BASE + 486,
        FRACTION_1 = RawBase.HEADER_ITEM_BASE + 487,
        FRACTION_2 = RawBase.HEADER_ITEM_BASE + 488,
        FRACTION_3 = RawBase.HEADER_ITEM_BASE + 489,
        FRACTION_4 = RawBase.HEADER_ITEM_BASE + 490,
        FRACTION_5 = RawBase.HEADER_ITEM_BASE + 491,
        FRACTION_6 = RawBase.HEADER_ITEM_BASE + 492,
        FRACTION_7 = RawBase.HEADER_ITEM_BASE + 493,
        FRACTION_8 = RawBase.HEADER_ITEM_BASE + 494,
        FRACTION_9 = RawBase.HEADER_ITEM_BASE + 495,
        FRACTION_10 = RawBase.HEADER_ITEM_BASE + 496,
        FRACTION_BOOLEAN_LOGIC = RawBase.HEADER_ITEM_BASE + 497,
        FRACTION_START = RawBase.HEADER_ITEM_BASE + 498,

        INJ_VOL = RawBase.HEADER_ITEM_BASE + 499,
        STOCK_DIL = RawBase.HEADER_ITEM_BASE + 500,
        USER_DIVISOR_1 = RawBase.HEADER_ITEM_BASE + 501,
        USER_FACTOR_1 = RawBase.HEADER_ITEM_BASE + 502,
        USER_FACTOR_2 = RawBase.HEADER_ITEM_BASE + 503,
        USER_FACTOR_3 = RawBase.HEADER_ITEM_BASE + 504,
        SPARE_1 = RawBase.HEADER_ITEM_BASE + 505,
        SPARE_2 = RawBase.HEADER_ITEM_BASE + 506,
        SPARE_3 = RawBase.HEADER_ITEM_BASE + 507,
        SPARE_4 = RawBase.HEADER_ITEM_BASE + 508,
        SPARE_5 = RawBase.HEADER_ITEM_BASE + 509,
        HPLC_FILE = RawBase.HEADER_ITEM_BASE + 510,
        QUAN_REF = RawBase.HEADER_ITEM_BASE + 511,
        AUTO_ADDITION = RawBase.HEADER_ITEM_BASE + 512,
        MOLFILE = RawBase.HEADER_ITEM_BASE + 513,
        SUBJECTTEXT = RawBase.HEADER_ITEM_BASE + 514,
        SUBJECTTIME = RawBase.HEADER_ITEM_BASE + 515,
        METH_DB = RawBase.HEADER_ITEM_BASE + 516,
        CURVE_DB = RawBase.HEADER_ITEM_BASE + 517
    };

    /// <summary>
    /// Explicit keys run from LINEAR_DETECTOR_VOLTAGE at 401 to PEAKS_IN_SCAN at 655, in groups
    /// with gaps. Nothing is defined at 427 to 449, 485 to 499, 510, 518 to 521 or 524 to 651.
    /// UNINITIALISED is pinned to 699. GetScanItemValue and GetScanItemName in the info reader
    /// provider take arrays of these keys.
    /// </summary>
    public enum MassLynxScanItem : int
    {
        LINEAR_DETECTOR_VOLTAGE = RawBase.HEADER_ITEM_BASE + 101,
        LINEAR_SENSITIVITY = RawBase.HEADER_ITEM_BASE + 102,
        REFLECTRON_LENS_VOLTAGE = RawBase.HEADER_ITEM_BASE + 103,
        REFLECTRON_DETECTOR_VOLTAGE = RawBase.HEADER_ITEM_BASE + 104,
        REFLECTRON_SENSITIVITY = RawBase.HEADER_ITEM_BASE + 105,
        LASER_REPETITION_RATE = RawBase.HEADER_ITEM_BASE + 106,
        COURSE_LASER_CONTROL = RawBase.HEADER_ITEM_BASE + 107,
        FINE_LASER_CONTROL = RawBase.HEADER_ITEM_BASE + 108,
        LASERAIM_XPOS = RawBase.HEADER_ITEM_BASE + 109,
        LASERAIM_YPOS = RawBase.HEADER_ITEM_BASE + 110,
        NUM_SHOTS_SUMMED = RawBase.HEADER_ITEM_BASE + 111,
        NUM_SHOTS_PERFORMED = RawBase.HEADER_ITEM_BASE + 112,
        SEGMENT_NUMBER = RawBase.HEADER_ITEM_BASE + 113,
        LCMP_TFM_WELL = RawBase.HEADER_ITEM_BASE + 114,
        SEGMENT_TYPE = RawBase.HEADER_ITEM_BASE + 115,
        SOURCE_REGION1 = RawBase.HEADER_ITEM_BASE + 116,
        SOURCE_REGION2 = RawBase.HEADER_ITEM_BASE + 117,
        REFLECTRON_FIELD_LENGTH = RawBase.HEADER_ITEM_BASE + 118,
        REFLECTRON_LENGTH = RawBase.HEADER_ITEM_BASE + 119,
        REFLECTRON_VOLT = RawBase.HEADER_ITEM_BASE + 120,
        SAMPLE_PLATE_VOLT = RawBase.HEADER_ITEM_BASE + 121,
        REFLECTRON_FIELD_LENGTH_ALT = RawBase.HEADER_ITEM_BASE + 122,
        REFLECTRON_LENGTH_ALT = RawBase.HEADER_ITEM_BASE + 123,
        PSD_STEP_MAJOR = RawBase.HEADER_ITEM_BASE + 124,
        PSD_STEP_MINOR = RawBase.HEADER_ITEM_BASE + 125,
        PSD_FACTOR_1 = RawBase.HEADER_ITEM_BASE + 126,

        /// <summary>
        /// NEEDLE starts the next group at 450, after the laser and reflectron keys that end with
        /// PSD_FACTOR_1 at 426.
        /// </summary>
        NEEDLE = RawBase.HEADER_ITEM_BASE + 150,
        COUNTER_ELECTRODE_VOLTAGE = RawBase.HEADER_ITEM_BASE + 151,
        SAMPLING_CONE_VOLTAGE = RawBase.HEADER_ITEM_BASE + 152,
        SKIMMER_LENS = RawBase.HEADER_ITEM_BASE + 153,
        SKIMMER = RawBase.HEADER_ITEM_BASE + 154,
        PROBE_TEMPERATURE = RawBase.HEADER_ITEM_BASE + 155,
        SOURCE_TEMPERATURE = RawBase.HEADER_ITEM_BASE + 156,
        RF_VOLTAGE = RawBase.HEADER_ITEM_BASE + 157,
        SOURCE_APERTURE = RawBase.HEADER_ITEM_BASE + 158,
        SOURCE_CODE = RawBase.HEADER_ITEM_BASE + 159,
        LM_RESOLUTION = RawBase.HEADER_ITEM_BASE + 160,
        HM_RESOLUTION = RawBase.HEADER_ITEM_BASE + 161,
        COLLISION_ENERGY = RawBase.HEADER_ITEM_BASE + 162,
        ION_ENERGY = RawBase.HEADER_ITEM_BASE + 163,
        MULTIPLIER1 = RawBase.HEADER_ITEM_BASE + 164,
        MULTIPLIER2 = RawBase.HEADER_ITEM_BASE + 165,
        TRANSPORTDC = RawBase.HEADER_ITEM_BASE + 166,
        TOF_APERTURE = RawBase.HEADER_ITEM_BASE + 167,
        ACC_VOLTAGE = RawBase.HEADER_ITEM_BASE + 168,
        STEERING = RawBase.HEADER_ITEM_BASE + 169,			/*Tof Source*/
        FOCUS = RawBase.HEADER_ITEM_BASE + 170,			/*Tof Source*/
        ENTRANCE = RawBase.HEADER_ITEM_BASE + 171,			/*Tof Source*/
        GUARD = RawBase.HEADER_ITEM_BASE + 172,			/*Tof Source*/
        TOF = RawBase.HEADER_ITEM_BASE + 173,			/*Tof Source*/
        REFLECTRON = RawBase.HEADER_ITEM_BASE + 174,			/*Tof Source*/
        COLLISION_RF = RawBase.HEADER_ITEM_BASE + 175,
        TRANSPORT_RF = RawBase.HEADER_ITEM_BASE + 176,
        SET_MASS = RawBase.HEADER_ITEM_BASE + 177,
        COLLISION_ENERGY2 = RawBase.HEADER_ITEM_BASE + 178,
        SET_MASS_CALL_SUPPORTED = RawBase.HEADER_ITEM_BASE + 179,
        SET_MASS_CALIBRATED = RawBase.HEADER_ITEM_BASE + 180,
        SONAR_ENABLED = RawBase.HEADER_ITEM_BASE + 181,

        QUAD_START_MASS = RawBase.HEADER_ITEM_BASE + 182,
        QUAD_STOP_MASS = RawBase.HEADER_ITEM_BASE + 183,
        QUAD_PEAK_WIDTH = RawBase.HEADER_ITEM_BASE + 184,


        /// <summary>
        /// REFERENCE_SCAN opens the correction and flag group at 500.
        /// </summary>
        REFERENCE_SCAN = RawBase.HEADER_ITEM_BASE + 200,
        USE_LOCKMASS_CORRECTION = RawBase.HEADER_ITEM_BASE + 201,
        LOCKMASS_CORRECTION = RawBase.HEADER_ITEM_BASE + 202,
        USETEMP_CORRECTION = RawBase.HEADER_ITEM_BASE + 203,
        TEMP_CORRECTION = RawBase.HEADER_ITEM_BASE + 204,
        TEMP_COEFFICIENT = RawBase.HEADER_ITEM_BASE + 205,
        FAIMS_COMPENSATION_VOLTAGE = RawBase.HEADER_ITEM_BASE + 206,
        TIC_TRACE_A = RawBase.HEADER_ITEM_BASE + 207,
        TIC_TRACE_B = RawBase.HEADER_ITEM_BASE + 208,
        /// <summary>
        /// RAW_EE_CV is 509 and RAW_EE_CE is 511; no key takes 510.
        /// </summary>
        RAW_EE_CV = RawBase.HEADER_ITEM_BASE + 209,		/*External Excitation Corrected points*/
        RAW_EE_CE = RawBase.HEADER_ITEM_BASE + 211,		/*External Excitation Corrected points*/
        ACCURATE_MASS = RawBase.HEADER_ITEM_BASE + 212,
        ACCURATE_MASS_FLAGS = RawBase.HEADER_ITEM_BASE + 213,
        SCAN_ERROR_FLAG = RawBase.HEADER_ITEM_BASE + 214,
        DRE_TRANSMISSION = RawBase.HEADER_ITEM_BASE + 215,
        SCAN_PUSH_COUNT = RawBase.HEADER_ITEM_BASE + 216,
        RAW_STAT_SWAVE_NORMALISATION_FACTOR = RawBase.HEADER_ITEM_BASE + 217,
        MIN_DRIFT_TIME_CHANNEL = RawBase.HEADER_ITEM_BASE + 222,
        MAX_DRIFT_TIME_CHANNEL = RawBase.HEADER_ITEM_BASE + 223,
        /// <summary>
        /// The four scan statistics sit apart at 652 to 655, after a gap that follows the drift
        /// time channel keys at 522 and 523.
        /// </summary>
        TOTAL_ION_CURRENT = RawBase.HEADER_ITEM_BASE + 352,
        BASE_PEAK_MASS = RawBase.HEADER_ITEM_BASE + 353,
        BASE_PEAK_INTENSITY = RawBase.HEADER_ITEM_BASE + 354,
        PEAKS_IN_SCAN = RawBase.HEADER_ITEM_BASE + 355,

        UNINITIALISED = 699

    };	/* End of enum MassLynxScanItem */

    /// <summary>
    /// Holds the base numbers the enums build on. The class has no access modifier, so it is
    /// internal, yet public enums can still use its constants because each is fixed into the member
    /// values at compile time. Changing a base therefore renumbers every member built on it, while
    /// assemblies compiled against the old values keep them.
    /// </summary>
    static class RawBase
    {
        /// <summary>
        /// In this file ION_MODE_BASE feeds MassLynxIonMode and FUNCTION_TYPE_BASE feeds
        /// MassLynxFunctionType. HEADER_ITEM_BASE serves four enums through separate offsets:
        /// header items from +0, scan items from +101, sample-list items from +400 and analog keys
        /// from +901.
        /// </summary>
        public const int ION_MODE_BASE = 100;
        public const int FUNCTION_TYPE_BASE = 200;
        public const int HEADER_ITEM_BASE = 300;

        /// <summary>
        /// BATCH_ITEM_BASE feeds MassLynxBatchItem (900 to 904), and LOCKMASS_ITEM_BASE feeds
        /// LockMassParameter (1000 to 1002).
        /// </summary>
        public const int BATCH_ITEM_BASE = 900;

        public const int LOCKMASS_ITEM_BASE = 1000;

        /// <summary>
        /// Smoothing keys start at 1450 and smoothing type values at 1500, in separate enums.
        /// </summary>
        public const int SMOOTH_ITEM_BASE = 1450;

        public const int SMOOTH_TYPE_BASE = 1500;

        /// <summary>
        /// Threshold keys start at 1550 and threshold type values at 1600, the highest band in this
        /// file.
        /// </summary>
        public const int THESHOLD_ITEM_BASE = 1550;

        public const int THESHOLD_TYPE_BASE = 1600;
    }


    /// <summary>
    /// NUMBER, WIDTH and TYPE are 1450, 1451 and 1452, each set explicitly.
    /// </summary>
    public enum SmoothParameter : int
    {
        NUMBER = RawBase.SMOOTH_ITEM_BASE + 0, /* Number of times to smooth 		*/
        WIDTH = RawBase.SMOOTH_ITEM_BASE + 1, /* Width of smooth */
        TYPE = RawBase.SMOOTH_ITEM_BASE + 2 /* smooth type 		*/
    };

    /// <summary>
    /// Only MEAN is set. MEDIAN and SAVITZKY_GOLAY take 1501 and 1502 by position, so their order
    /// fixes their values.
    /// </summary>
    public enum SmoothType : int
    {
        MEAN = RawBase.SMOOTH_TYPE_BASE + 0,
        MEDIAN,
        SAVITZKY_GOLAY
    };


    /// <summary>
    /// VALUE is 1550 and TYPE is 1551.
    /// </summary>
    public enum ThresholdParameter : int
    {
        VALUE = RawBase.THESHOLD_ITEM_BASE + 0, /* Threshold value	*/
        TYPE = RawBase.THESHOLD_ITEM_BASE + 1, /* Threshold value TYPE type 		*/
    };

    /// <summary>
    /// ABSOLUTE is 1600, and RELATIVE follows at 1601 by position.
    /// </summary>
    public enum ThresholdType : int
    {
        ABSOLUTE = RawBase.THESHOLD_TYPE_BASE + 0,
        RELATIVE
    };
}
