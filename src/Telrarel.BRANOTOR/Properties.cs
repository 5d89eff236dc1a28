/*
 * Holds the library's fixed message and name texts as compile-time constants in three static
 * classes; several are composite format strings whose numbered placeholders string.Format fills,
 * and the file extension constant is folded into the separate-file name pattern.
 */
namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Message texts of the library (the resource the code names Properties).
    /// </summary>
    internal static class Properties
    {
        /// <summary>
        /// The "000" format pads the number to three digits, so 7 gives "Measurement007.abf"; the
        /// concatenation stays a constant only because BRANOTOR_FILE_EXT is const.
        /// </summary>
        internal const string strCreateSeparateFileRN = "Measurement{0:000}" + BRANOTORStrings.BRANOTOR_FILE_EXT;
        internal const string strDefaultAnnotationHeader = "BRANOTOR_ANNOTATION";
        internal const string strErrBlockCreateFHS = "The fixed header block cannot be created empty.";
        internal const string strErrFunctionBWriteDisabled = "The fixed header is written from a measurement only.";
        internal const string strErrMeasurementInit = "No measurement is started: call StartMeasurementHeader first.";
        internal const string strErrMessFailStart = "The writer is not started: call StartWriter first.";
        internal const string strErrRDRange = "No range data.";
        /// <summary>
        /// Ends with an opening quote that strFilePathPostfix closes, so a path placed between the
        /// two appears quoted.
        /// </summary>
        internal const string strFileNotFound = "File not found: \"";
        internal const string strFilePathPostfix = "\"";
        /// <summary>
        /// Needs three format arguments; string.Format throws FormatException when given fewer.
        /// </summary>
        internal const string strRangeIntensity = "Intensity: min {0}, max {1}, total {2}";
        internal const string strRangeMinIntensity = "min intensity {0}";
        internal const string strRangeMz = "m/z: {0} - {1}";
        internal const string strRangeRTsec = "RT (min): {0} - {1}";
        /// <summary>
        /// The two parts are joined around a compatibility value, with the spaces at their ends
        /// separating it.
        /// </summary>
        internal const string strTalkAboutBRANOTOROriginalCompat_1 = "The file compatibility ";
        internal const string strTalkAboutBRANOTOROriginalCompat_2 = " is not supported here.";
        internal const string strTalkFHSImage = "FHS image:";
        internal const string strTalkRangeNumbersHeader = "Scans: {0}, peaks: {1}";
        internal const string strTalkUnitsHead = "Units (unit, relative, precision):";
        internal const string strTalkUnitsInt = "  intensity: {0}, {1}, {2}";
        internal const string strTalkUnitsMass = "  mass: {0}, {1}, {2}";
        internal const string strTalkUnitsSep = "  separation: {0}, {1}, {2}";
    }

    /// <summary>
    /// Message texts of the measurement access (the resource the code names Strings).
    /// </summary>
    internal static class Strings
    {
        internal const string MeasurementAccess_Msg01 = "The measurement header has compatibility {0}, not RP_V1.";
        internal const string MeasurementAccess_Msg02 = "Measurement index {0} is out of range; the file holds {1} measurements.";
        internal const string MeasurementAccess_Msg03 = "Appending again at position {0}.";
        internal const string MeasurementAccess_Msg04 = "Appending at position {0}.";
        internal const string MeasurementAccess_Msg05 = "No measurement access is created for this file.";
        internal const string MeasurementAccess_Msg07 = "GetInternalData({0}, {1})";
    }

    internal static class BRANOTORStrings
    {
        /// <summary>
        /// Lower case; strCreateSeparateFileRN takes its extension from here.
        /// </summary>
        internal const string BRANOTOR_FILE_EXT = ".abf";
    }
}
