using System;
using System.IO;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for mzML files, created by the front-end's ConverterFactory. Its job is to run
    /// 019's MzMLparser over a writer session; that parser is not in this build yet (its mzML
    /// object model, handler bases and writer session are missing, see README), so Convert refuses
    /// the file and names why, and ConversionResult stays null.
    /// </summary>
    public class MzMLConverter : RawDataConverterBase
    {
        public MzMLConverter()
        {
        }

        public override void Convert(string src, string dest)
        {
            throw NotBuilt(src);
        }

        public override void Convert(string src, Stream destStream)
        {
            throw NotBuilt(src);
        }

        private static NotSupportedException NotBuilt(string src)
        {
            return new NotSupportedException("mzML conversion is not available in this build (the MzMLparser of part 019 is not compiled): " + src);
        }
    }
}
