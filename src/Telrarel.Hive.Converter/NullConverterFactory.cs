using Telrarel.Hive.Converter;

/// <summary>
/// ファクトリ
/// </summary>
internal static class NullConverterFactory
{
    /// <summary>
    /// コンバータを生成しないファクトリ。
    /// </summary>
    /// <param name="options">変換オプション</param>
    /// <returns>常にnull</returns>
    public static IRawDataConverter Create(ConvertOptions options)
    {
        // For callers that need a factory with no converter; they must handle the null result.
        return null;
    }
}
