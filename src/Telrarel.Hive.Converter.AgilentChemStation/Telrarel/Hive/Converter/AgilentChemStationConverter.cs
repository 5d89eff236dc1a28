/*
 * Converts the raw data file at src and writes the output either to a destination path or to a
 * stream. Both public overloads create a writer through ConverterFactory, wrap it in a
 * RawDataExporter and pass it to the private Convert, which applies the options, reads the source
 * and records the result.
 */
using System;
using System.IO;
using Telrarel.ALROLIA.AgilentChemStationReader;

namespace Telrarel.Hive.Converter
{
    public class AgilentChemStationConverter : RawDataConverterBase
    {
        public AgilentChemStationConverter() : base()
        {

        }

        public override void Convert(string src, string dest)
        {
            using (var writer = ConverterFactory.CreateConversion(src, dest, this, false))
            using (var agilentCsnReader = new RawDataExporter(writer))
            {
                Convert(src, agilentCsnReader);
            }
        }

        public override void Convert(string src, Stream destStream)
        {
            using (var writer = ConverterFactory.CreateConversion(src, destStream, this, false))
            using (var agilentCsnReader = new RawDataExporter(writer))
            {
                Convert(src, agilentCsnReader);
            }
        }

        private void Convert(string src, IHiveWriter reader)
        {
            reader.SetConversionOptions(ConversionOptions);
            reader.ReadFile(src);
            // ConversionResult is assigned only after ReadFile returns, so if the read throws, the
            // earlier value stays.
            ConversionResult = new HiveConversionResult(reader.GetConversionResult());
        }
    }
}
