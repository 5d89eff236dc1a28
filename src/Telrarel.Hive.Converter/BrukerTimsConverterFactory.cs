using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class BrukerTimsConverterFactory
{
    /// <summary>
    /// Bruker TimsConverterのファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>新規コンバータインスタンス</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // Bruker TIMS converters use the default raw-data options.
        var ret = new BrukerTimsConverter();
        ret.ConversionOptions = options.CreateDefaultRawDataOptions();
        return ret;
    }
}
