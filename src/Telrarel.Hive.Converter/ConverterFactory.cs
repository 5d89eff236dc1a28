/*
 * Builds an MzMLConverter, sets its ConversionOptions from the given options'
 * CreateDefaultRawDataOptions, and returns it as IRawDataConverter.
 */
using System;

internal static class ConverterFactory
{
	public static Telrarel.Hive.Converter.IRawDataConverter CreateConverter(Telrarel.Hive.Converter.ConvertOptions options)
	{
		Telrarel.Hive.Converter.MzMLConverter converter = new Telrarel.Hive.Converter.MzMLConverter();
		converter.ConversionOptions = options.CreateDefaultRawDataOptions();
		return converter;
	}
}
