/*
 * Creates an AbfV1Converter and gives it the default raw-data conversion options built by the
 * given ConvertOptions before returning it.
 */
using Telrarel.Hive.Converter;

internal static class AbfV1ConverterFactory {
    public static IRawDataConverter CreateAbfV1Converter(ConvertOptions option) {
        var converter = new AbfV1Converter();
        ((RawDataConverterBase)converter).ConversionOptions = (Telrarel.ALROLIA.Common.RawDataConversionOptionsAbs)option.CreateDefaultRawDataOptions();
        return converter;
    }
}
