using System.IO;
using Telrarel.Hive.NetCdfConverter;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for NetCDF (ANDI-MS / ANDI-Chrom) files; each Convert overload builds its own
    /// conversion and importer and stores the outcome in ConversionResult.
    /// </summary>
    public class NetCDFConverter : RawDataConverterBase
    {
        public override void Convert(string src, string dest)
        {
            using (var conversion = ConverterFactory.CreateConverter(src, dest, this, false))
            {
                Convert(src, conversion);
            }
        }

        public override void Convert(string src, Stream destStream)
        {
            using (var conversion = ConverterFactory.CreateConverter(src, destStream, this, false))
            {
                Convert(src, conversion);
            }
        }

        private void Convert(string src, Conversion conversion)
        {
            using (var importer = new AlroliaFileImporter(conversion))
            {
                importer.Import(src);
            }

            ConversionResult = new HiveConversionResult(conversion.GetResultDetail());
        }
    }
}
