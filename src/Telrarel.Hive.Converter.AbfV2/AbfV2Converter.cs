using System.IO;
using Telrarel.ALROLIA.Common;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for ABF V2 files: RawObjectWriter reads the file and writes each measurement through
    /// the document writer into the program's Hive writer.
    /// </summary>
    public class AbfV2Converter : RawDataConverterBase
    {
        public AbfV2Converter()
        {
        }

        public override void Convert(string src, string dest)
        {
            using (var writer = new HmdFileWriter(dest, this.ConversionOptions, this.ProgressAction, this.CancellationToken))
            {
                this.Convert(src, writer);
            }
        }

        public override void Convert(string src, Stream destStream)
        {
            using (var writer = new HmdFileWriter(destStream, this.ConversionOptions, this.ProgressAction, this.CancellationToken))
            {
                this.Convert(src, writer);
            }
        }

        /// <summary>The result is taken only after the reader has written the whole file.</summary>
        internal void Convert(string src, HmdFileWriter writer)
        {
            using (var reader = new RawObjectWriter(new HmdDocumentWriter(writer)))
            {
                reader.OpenFile(src);
            }
            this.ConversionResult = new HiveConversionResult(writer.Result);
        }
    }
}
