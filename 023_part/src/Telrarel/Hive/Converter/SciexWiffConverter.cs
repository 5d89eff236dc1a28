using System;
using System.IO;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for SCIEX .wiff2 files (022 SampleConverter over the SCIEX Data API); each Convert
    /// overload builds its own writer and stores the outcome in ConversionResult.
    /// .wiff files need 023's SampleExporter (Clearcore2), which this build leaves out (see README).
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
            if (!string.Equals(Path.GetExtension(src), ".wiff2", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("WIFF (.wiff) reading is not part of this build: " + src);
            }

            using (var reader = new SampleConverter(new HmdRawDataWriter(writer)))
            {
                reader.WriteData(src);
            }

            ConversionResult = new HiveConversionResult(writer.Result);
        }
    }
}
