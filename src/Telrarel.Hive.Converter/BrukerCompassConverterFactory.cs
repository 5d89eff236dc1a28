/*
 * Creates a BrukerCompassXtractConverter, sets its ConversionOptions from
 * options.CreateDefaultRawDataOptions(), and returns it through the IRawDataConverter interface.
 */
using System;

using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal static class BrukerCompassConverterFactory
{
    public static IRawDataConverter CreateBrukerConverter(ConvertOptions options)
    {
        var cnv = new Telrarel.Hive.Converter.BrukerCompassXtractConverter();
        cnv.ConversionOptions = options.CreateDefaultRawDataOptions();

        return cnv;
    }
}
