/*
 * Builds an AgilentMassHunterConverter, gives it the default raw-data options that the supplied
 * ConvertOptions creates, and returns it as an IRawDataConverter.
 */
using Telrarel.Hive.Converter;

internal static class AgilentMassHunterConverterFactory
{
    /// <summary>
    /// agilent mass hunterConverterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        var ret = new AgilentMassHunterConverter();
        ret.ConversionOptions = options.CreateDefaultRawDataOptions();
        return ret;
    }
}
