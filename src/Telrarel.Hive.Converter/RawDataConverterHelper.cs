using System;

internal static class AbfConverterFactory
{
    /// <summary>
    /// 指定されたオプションに基づいて ABF V2フォーマット 変換機を生成する。
    /// </summary>
    /// <param name="opt">変換オプション。</param>
    /// <returns>生成された ABF V2フォーマット 変換機。</returns>
    public static Telrarel.Hive.Converter.IRawDataConverter CreateAbfConverter(Telrarel.Hive.Converter.ConvertOptions opt)
    {
        Telrarel.Hive.Converter.AbfV2Converter result = new Telrarel.Hive.Converter.AbfV2Converter();
        ((Telrarel.Hive.Converter.RawDataConverterBase)(result)).ConversionOptions = ((Telrarel.ALROLIA.Common.RawDataConversionOptionsAbs)(opt.CreateDefaultRawDataOptions()));
        return result;
    }
}
internal static class AgilentConverterFactory
{
    /// <summary>
    /// 指定されたオプションに基づいて Chem Station フォーマット 変換機を生成する。
    /// </summary>
    /// <param name="opt">変換オプション。</param>
    /// <returns>生成された Chem Station フォーマット 変換機。</returns>
    public static Telrarel.Hive.Converter.IRawDataConverter CreateAgilentConverter(Telrarel.Hive.Converter.ConvertOptions opt)
    {
        Telrarel.Hive.Converter.AgilentChemStationConverter result = new Telrarel.Hive.Converter.AgilentChemStationConverter();
        ((Telrarel.Hive.Converter.RawDataConverterBase)(result)).ConversionOptions = ((Telrarel.ALROLIA.Common.RawDataConversionOptionsAbs)(opt.CreateDefaultRawDataOptions()));
        return result;
    }
}
