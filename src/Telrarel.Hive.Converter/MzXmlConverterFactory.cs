/*
 * Creates an MzXMLConverter, sets its ConversionOptions from
 * options.CreateDefaultRawDataOptions(), and returns it as an IRawDataConverter.
 */
using System;

using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal static class MzXmlConverterFactory
{
    public static IRawDataConverter CreateMzXmlConverter(ConvertOptions options)
    {
        var cnv = new Telrarel.Hive.Converter.MzXMLConverter();
        cnv.ConversionOptions = options.CreateDefaultRawDataOptions();

        return cnv;
    }
}
