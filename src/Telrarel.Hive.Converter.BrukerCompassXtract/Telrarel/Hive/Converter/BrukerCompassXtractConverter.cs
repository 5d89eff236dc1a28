/*
 * Converts a Bruker .d source to Hive by opening a DocumentWriter on the target path or stream,
 * running an MSAnalysisImporter that writes through it, and keeping the importer's conversion
 * result.
 */
using System.IO;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converts a Bruker .d analysis read through CompassXtract (EDAL) to Hive.
    /// </summary>
    public class BrukerCompassXtractConverter : RawDataConverterBase
    {
        public override void Convert(string src, string dest)
        {
            using (var context = DocumentWriter.Create(dest, this))
            {
                Convert(src, context);
            }
        }

        public override void Convert(string src, Stream destStream)
        {
            using (var context = DocumentWriter.Create(destStream, this))
            {
                Convert(src, context);
            }
        }

        private void Convert(string src, ImportContext context)
        {
            var importer = new MSAnalysisImporter(context);
            try
            {
                importer.Import(src);
                // Set only when Import returns normally; the importer is disposed before the using
                // block disposes the writer.
                ConversionResult = new HiveConversionResult(importer.GetConversionResult());
            }
            finally
            {
                importer.Dispose();
            }
        }
    }
}
