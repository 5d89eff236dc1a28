/*
 * Converts Waters raw data to either a file path or a stream. Each public Convert opens a context
 * from ConverterFactory, wraps it in a WatersRawDataReader and passes that reader on to the
 * private Convert. The using blocks dispose the reader first, then the context.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.IO;
using System.Text;

namespace Telrarel.Hive.Converter
{
	public class WatersConverter : RawDataConverterBase
	{
		public WatersConverter() : base()
		{

		}

		public override void Convert(string src, string dest)
		{
			using (var converterContext = ConverterFactory.CreateConversion(src, dest, this, false))
			using (var converter = new WatersRawDataReader(converterContext))
			{
				this.Convert(src, converter);
			}
		}

		public override void Convert(string src, Stream destStream)
		{
			using (var converterContext = ConverterFactory.CreateConversion(src, destStream, this, false))
			using (var converter = new WatersRawDataReader(converterContext))
			{
				this.Convert(src, converter);
			}
		}

		private void Convert(string src, ConversionBase reader)
		{

			// Options are applied before Execute so that the run uses them. The result is read
			// only after Execute finishes.
			reader.SetConversionOptions(this.ConversionOptions);
			reader.Execute(src);

			this.ConversionResult = new HiveConversionResult(reader.GetConversionResult());
		}
	}
}
