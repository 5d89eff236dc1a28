/*
 * Converts a TIMS source either to a destination path or to a stream. Each overload builds a
 * dataset, wraps it in a reader, runs the reader's conversion with this converter's options, and
 * stores the reader's result. The reader is disposed before the dataset, even when conversion
 * throws.
 */
using System;
using System.IO;

namespace Telrarel.Hive.Converter;

public class BrukerTimsConverter : RawDataConverterBase
{
	public override void Convert(string src, string dest)
	{
		ITimsDataSet dataSet = DataReaderFactory.Create(src, dest, this, true);
		try
		{
			TimsFileReader reader = new TimsFileReader(dataSet);
			try
			{
				RunConversion(src, reader);
				return;
			}
			finally
			{
				((IDisposable)reader)?.Dispose();
			}
		}
		finally
		{
			((IDisposable)dataSet)?.Dispose();
		}
	}

	public override void Convert(string src, Stream destStream)
	{
		ITimsDataSet dataSet = DataReaderFactory.Create(src, destStream, this, true);
		try
		{
			TimsFileReader reader = new TimsFileReader(dataSet);
			try
			{
				RunConversion(src, reader);
				return;
			}
			finally
			{
				((IDisposable)reader)?.Dispose();
			}
		}
		finally
		{
			((IDisposable)dataSet)?.Dispose();
		}
	}

	private void RunConversion(string src, RawDataConverterBase2 converter)
	{
		// Options are passed before Convert so the run uses them.
		converter.SetConversionOptions(base.ConversionOptions);
		converter.Convert(src);
		// The result is read only after Convert returns, so if Convert throws, ConversionResult
		// stays unchanged.
		base.ConversionResult = new HiveConversionResult(converter.GetConversionResult());
	}
}
