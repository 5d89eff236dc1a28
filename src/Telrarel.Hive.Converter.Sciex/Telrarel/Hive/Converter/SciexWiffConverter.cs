using System;
using System.IO;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for SCIEX .wiff files (023 SampleExporter over Clearcore2) and .wiff2 files (022
    /// SampleConverter over the SCIEX Data API); each Convert overload builds its own writer and stores
    /// the outcome in ConversionResult.
    /// </summary>
    public class SciexWiffConverter : RawDataConverterBase
    {
        public override void Convert(string src, string dest)
        {
            using (var writer = ConverterFactory.CreateWriter(dest, this))
            {
                Convert(src, writer);
            }
        }

        public override void Convert(string src, Stream destStream)
        {
            using (var writer = ConverterFactory.CreateWriter(destStream, this))
            {
                Convert(src, writer);
            }
        }

        internal void Convert(string src, HmdFileWriter writer)
        {
            // The front-end sends .wiff and .wiff2 files here alike; the extension picks the reader.
            if (string.Equals(Path.GetExtension(src), ".wiff2", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new SampleConverter(new HmdRawDataWriter(writer)))
                {
                    reader.WriteData(src);
                }
            }
            else
            {
                using (var reader = new SampleExporter(new HmdRawDataWriter(writer)))
                {
                    reader.WriteData(src);
                }
            }

            ConversionResult = new HiveConversionResult(writer.Result);
        }
    }
}
