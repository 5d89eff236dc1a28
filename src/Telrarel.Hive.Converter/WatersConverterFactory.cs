using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class WatersConverterFactory
{
    /// <summary>
    /// waters raw converterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // The Waters converter uses its own options, not the default raw-data set.
        var ret = new WatersConverter();
        ret.ConversionOptions = options.CreateWatersOptions();
        return ret;
    }
}
