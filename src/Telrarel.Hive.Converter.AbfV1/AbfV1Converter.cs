using System.IO;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.Hive;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for ABF V1 (BRANOTOR) files: AlroliaFileImporter reads the file and writes each
    /// measurement through the Hive document (AlroliaWriter) into the program's Hive writer.
    /// </summary>
    public class AbfV1Converter : RawDataConverterBase
    {
        public AbfV1Converter()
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

        /// <summary>The result is taken only after the importer has written the whole file.</summary>
        internal void Convert(string src, HmdFileWriter writer)
        {
            using (var importer = new AlroliaFileImporter(new AlroliaWriter(writer)))
            {
                importer.OpenFile(src);
            }
            this.ConversionResult = new HiveConversionResult(writer.Result);
        }
    }
}
