/*
 * Pairs a file name with a conversion stage so progress can be reported per file.
 */
namespace Telrarel.BRANOTOR
{
    public struct BRANOTOR_CONVERT_PROCESS_STATUS
    {
        public string file;
        public BRANOTOR_CONVERT_PROCESS_STAGE stage;

        public BRANOTOR_CONVERT_PROCESS_STATUS(string file, BRANOTOR_CONVERT_PROCESS_STAGE stage)
        {
            this.file = file;
            this.stage = stage;
        }

        public BRANOTOR_CONVERT_PROCESS_STATUS(string file)
        {
            this.file = file;
            // Without a stage argument the status starts at NA.
            stage = BRANOTOR_CONVERT_PROCESS_STAGE.NA;
        }
    }
}
