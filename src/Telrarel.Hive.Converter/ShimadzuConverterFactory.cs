using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class ShimadzuConverterFactory
{
    /// <summary>
    /// Shimadzu converterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // Shimadzu converters use Shimadzu-specific options.
        var ret = new ShimadzuConverter();
        ret.ConversionOptions = options.CreateShimadzuOptions();
        return ret;

    }
}
