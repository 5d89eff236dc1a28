/*
 * Creates a HiveUpdateConverter, sets its ConversionOptions from
 * options.CreateDefaultRawDataOptions(), and returns it as an IRawDataConverter.
 */
using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal static class HiveUpdateConverterFactory
{
    public static IRawDataConverter CreateHiveUpdateConverter(ConvertOptions options)
    {
        var cnv = new Telrarel.Hive.HiveUpdateConverter.HiveUpdateConverter();
        cnv.ConversionOptions = options.CreateDefaultRawDataOptions();

        return cnv;
    }
}
