/*
 * Creates a NetCDFConverter and gives it the default raw-data conversion options built by the
 * given ConvertOptions before returning it.
 */
using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal static class NetCdfConverterFactory {
    public static IRawDataConverter CreateNetCdfConverter(ConvertOptions options) {
        var converter = new NetCDFConverter();
        ((RawDataConverterBase)converter).ConversionOptions = (RawDataConversionOptionsAbs)options.CreateDefaultRawDataOptions();
        return converter;
    }
}
