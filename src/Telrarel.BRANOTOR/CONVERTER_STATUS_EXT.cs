/*
 * Extension methods that test flag bits on converter severity and status values. Each one returns
 * true when every bit of the named flag is set in the value, whatever other bits are also set. A
 * combined value, such as one produced by adding two status results, can therefore report several
 * conditions at once.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public static class CONVERTER_STATUS_EXT
    {
        /// <summary>
        /// The enum member is spelled Waring and is used as it stands.
        /// </summary>
        public static bool IsWarning(this CONVERTER_STATUS_SEVERITY severe) => (severe & CONVERTER_STATUS_SEVERITY.Waring) == CONVERTER_STATUS_SEVERITY.Waring;

        public static bool IsError(this CONVERTER_STATUS_SEVERITY severe) => (severe & CONVERTER_STATUS_SEVERITY.Error) == CONVERTER_STATUS_SEVERITY.Error;

        public static bool IsSrcFileNotFound(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.SrcFileNotFound) == CONVERTER_STATUS_VALUES.SrcFileNotFound;

        public static bool IsUnknownSrcFileType(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.UnknownSrcFileType) == CONVERTER_STATUS_VALUES.UnknownSrcFileType;

        public static bool IsInvalidSrcFile(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.InvalidSrcFile) == CONVERTER_STATUS_VALUES.InvalidSrcFile;

        public static bool IsInvalidOption(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.InvalidOption) == CONVERTER_STATUS_VALUES.InvalidOption;

        public static bool IsSrcDestSamePath(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.SrcDestSamePath) == CONVERTER_STATUS_VALUES.SrcDestSamePath;

        /// <summary>
        /// Tests the InvalidDestFile bit of the status value.
        /// </summary>
        public static bool IsInvalidDestExt(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.InvalidDestFile) == CONVERTER_STATUS_VALUES.InvalidDestFile;

        public static bool IsDestDirNotExists(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.DestDirNotExists) == CONVERTER_STATUS_VALUES.DestDirNotExists;

        public static bool IsDestFileAlreadyExists(this CONVERTER_STATUS_VALUES statval) => (statval & CONVERTER_STATUS_VALUES.DestFileAlreadyExists) == CONVERTER_STATUS_VALUES.DestFileAlreadyExists;
    }
}
