/*
 * Adds flag-test extension methods to BRANOTOR_OUTFILE_OPTIONS, so a combined option value can be
 * tested one option at a time.
 */
namespace Telrarel.BRANOTOR
{
    public static class BRANOTOR_OUTFILE_OPTIONS_EXT
    {
        /// <summary>
        /// Each test masks the value with one option and compares the result with that option, not
        /// with zero. A multi-bit option therefore counts only when all its bits are set, and an
        /// option whose value is zero always reports true.
        /// </summary>
        public static bool IsAppend(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.Append) == BRANOTOR_OUTFILE_OPTIONS.Append;

        public static bool IsOverwrite(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.Overwrite) == BRANOTOR_OUTFILE_OPTIONS.Overwrite;
        public static bool IsMultiMeasure(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.MultiMeasure) == BRANOTOR_OUTFILE_OPTIONS.MultiMeasure;
        public static bool IsAnnotated(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.Annotated) == BRANOTOR_OUTFILE_OPTIONS.Annotated;
        public static bool IsBackupDest(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.BackupDest) == BRANOTOR_OUTFILE_OPTIONS.BackupDest;
        public static bool IsSeparateFiles(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.SeparateFiles) == BRANOTOR_OUTFILE_OPTIONS.SeparateFiles;
        public static bool ShouldUseSampleFileName(this BRANOTOR_OUTFILE_OPTIONS opt) =>
            (opt & BRANOTOR_OUTFILE_OPTIONS.UseSampleFileName) == BRANOTOR_OUTFILE_OPTIONS.UseSampleFileName;
    }
}
