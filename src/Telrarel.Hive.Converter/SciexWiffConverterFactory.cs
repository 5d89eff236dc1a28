using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class SciexWiffConverterFactory
{
    /// <summary>
    /// Wiff/Wiff2 file converterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // WIFF and WIFF2 files use the default raw-data options.
        var ret = new SciexWiffConverter();
        ret.ConversionOptions = options.CreateDefaultRawDataOptions();
        return ret;
    }
}
