using System.IO;
using Telrarel.ALROLIA.ThermoFisherRawFileReader;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for Thermo Fisher .raw files; each Convert overload builds its own writer and
    /// reader and stores the outcome in ConversionResult.
    /// </summary>
    public class ThermoFisherConverter : RawDataConverterBase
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
            using (var reader = new TheromoSciRawDataFileReader(writer))
            {
                reader.Import(src);
            }

            writer.Complete();
            ConversionResult = new HiveConversionResult(writer.Result);
        }
    }
}
