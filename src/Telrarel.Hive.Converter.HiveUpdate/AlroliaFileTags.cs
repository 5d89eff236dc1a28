/*
 * Holds the string tags under which section items are written to and looked up in the writers'
 * Items dictionaries, plus a few shared text values. A few tags are read back into kernel fields
 * and the rest travel on as text properties, so an item is identified by a tag's string value, not
 * by its constant name.
 */
namespace Telrarel.Hive.Converter.Core
{
    /// <summary>
    /// The item names of an ALROLIA section (measurement, analysis, qual data). Hive files keep the
    /// vendor items under the same names in their supplemental properties.
    /// </summary>
    internal static class AlroliaFileTags
    {
        public const string SOURCE_FILE_AS_ALROLIA = "SourceFileAsAlrolia";
        public const string ORIGINAL_FILE_PATH = "OriginalFilePath";
        public const string SAMPLE_NAME = "SampleName";
        public const string SAMPLE_ID = "SampleId";
        /// <summary>
        /// SampleWriter unboxes the item under this tag as InstrumentManufacturers, so it has to be
        /// written as that enum.
        /// </summary>
        public const string INSTRUMENT_MANUFACTURER = "InstrumentManufacturer";
        public const string INSTRUMENT_PRODUCT_NAME = "InstrumentProductName";
        /// <summary>
        /// SampleWriter casts this item to DateTime when the measurement section ends; a value of
        /// another type throws there.
        /// </summary>
        public const string MEASUREMENT_DATE_TIME = "MeasurementDateTime";
        public const string ACQUISITION_METHOD_FILE_NAME = "AcquisitionMethodFileName";
        public const string DILUTION_RATIO = "DilutionRatio";
        public const string INJECTION_VOLUME = "InjectionVolume";
        public const string MEASUREMENT_USER_NAME = "MeasurementUserName";
        /// <summary>
        /// ExportJobBase.AddCollectionCount writes the four analysis counts for each measurement as
        /// the gain since the previous measurement.
        /// </summary>
        public const string QUAL_ANALYSIS_COUNT = "QualAnalysisCount";
        public const string QUAN_ANALYSIS_COUNT = "QuanAnalysisCount";
        public const string DAD_ANALYSIS_COUNT = "DADAnalysisCount";
        public const string ANALOG_ANALYSIS_COUNT = "AnalogAnalysisCount";
        public const string DATA_FILE_NAME = "DataFileName";
        public const string MASS_RANGE = "MassRange";
        public const string PRECURSOR_RANGE = "PrecursorRange";
        public const string ACQUISITION_TYPE = "AcquisitionType";
        public const string QUAN_ACQUISITION_PARAMETER_TIMS_FRAGMENTOR_VOLTAGE = "FragmentorVoltage";
        public const string QUAN_ACQUISITION_PARAMETER_EXPERIMENT_STEP_INDEX = "ExperimentIndex";
        public const string QUAN_ACQUISITION_PARAMETER_TIMS_DP = "DP";
        public const string QUAN_ACQUISITION_PARAMETER_EVENT_NO = "EventNo";
        public const string QUAN_ACQUISITION_PARAMETER_SID = "SID";
        public const string QUAN_ACQUISITION_PARAMETER_FUNCTION_NUMBER = "FunctionNumber";
        /// <summary>
        /// Has the same value as COLLISION_ENERGY, so both tags address one dictionary entry:
        /// writing either replaces the other, and QuantAnalysisWriter reads it as the
        /// chromatogram's collision energy.
        /// </summary>
        public const string QUAN_ACQUISITION_PARAMETER_TIMS_COLLISION_ENERGY = "CollisionEnergy";
        public const string QUAN_ACQUISITION_PARAMETER_Q1_RANGE = "Q1Range";
        public const string QUAN_ACQUISITION_PARAMETER_Q3_RANGE = "Q3Range";
        public const string QUAN_ACQUISITION_PARAMETER_PRODUCT_ION_MZ = "ProductIonMz";
        public const string IS_INTERNAL_STANDARD_COMPOUND = "IsInternalStandardCompound";
        public const string COMPOUND_TYPE = "CompoundType";
        public const string COMPOUND_NAME = "CompoundName";
        /// <summary>
        /// Q1 and Q3 are read as numbers into the chromatogram's precursor and product m/z.
        /// </summary>
        public const string Q1 = "Q1";
        public const string Q3 = "Q3";
        public const string EXTRACT_VALUE = "ExtractValue";
        public const string EXTRACT_TOLERANCE = "ExtractTolerance";
        public const string COLLISION_ENERGY = "CollisionEnergy";
        /// <summary>
        /// QuantAnalysisWriter unboxes this item as PolarityTypes; a missing item gives NA.
        /// </summary>
        public const string POLARITY = "Polarity";
        public const string ESTIMATED_RETENTION_TIME = "EstimatedRetentionTime";
        public const string CONCENTRATION = "Concentration";
    }

    /// <summary>
    /// Values that ALROLIA sections share.
    /// </summary>
    internal static class AlroliaCommonValues
    {
        public const string UndefinedString = "Undefined";
        public const string OneString = "1";
        public const string PrecursorIonScan = "PrecursorIonScan";
        public const string ProductIonScan = "ProductIonScan";
        public const string NeutralLossScan = "NeutralLossScan";
        public const string NeutralGainScan = "NeutralGainScan";
    }
}
