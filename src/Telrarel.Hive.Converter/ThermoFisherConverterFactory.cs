using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class ThermoFisherConverterFactory
{
    /// <summary>
    /// Thermo Fisher converterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // Thermo Fisher converters use the default raw-data options.
        var ret = new ThermoFisherConverter();
        ret.ConversionOptions = options.CreateDefaultRawDataOptions();
        return ret;
    }
}
