using System.IO;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converts an Agilent MassHunter .d folder to Hive.
    /// </summary>
    public class AgilentMassHunterConverter : RawDataConverterBase
    {
        public override void Convert(string src, string dest)
        {
            Convert(src, MhDataFile.Create(dest, this));
        }

        public override void Convert(string src, Stream destStream)
        {
            Convert(src, MhDataFile.Create(destStream, this));
        }

        /// <summary>
        /// Options are applied before the source is read, and the result is taken before the
        /// exporter and the file are disposed.
        /// </summary>
        private void Convert(string src, DataFile dataFile)
        {
            using ((System.IDisposable)dataFile)
            using (var exporter = new MsdrExporter(dataFile))
            {
                exporter.SetConversionOptions(ConversionOptions);
                exporter.Convert(src);
                ConversionResult = new HiveConversionResult(exporter.GetResultDetail());
            }
        }
    }
}
