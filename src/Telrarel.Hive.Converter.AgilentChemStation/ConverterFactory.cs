/*
 * Builds a RawDataConversionJob from a converter's options and returns it as IAlroliaDataFile. One
 * overload takes a file and an output folder, the other a folder and an output stream. Both accept
 * only file format version 3. On that path they set the static
 * HiveProperties.SelectedFileFormatVersion to LatestVersion before building the job; any other
 * version throws HiveConversionCoreException. GetAssemblyVersion reports the version of this
 * assembly.
 */
using System;
using System.IO;
using Telrarel.Hive.Converter;

/// <summary>
/// 変換処理を生成するユーティリティ
/// </summary>
internal static class ConverterFactory
{
    /// <summary>
    /// 変換処理を作成する処理
    /// </summary>
    /// <param name="filePath">ファイルのパス</param>
    /// <param name="outputFolder">出力先のフォルダのパス</param>
    /// <param name="converter">入力情報</param>
    /// <param name="updateDataFileTimestamp">ファイル情報の更新日時を更新するか</param>
    /// <returns>生成結果</returns>
    internal static IAlroliaDataFile CreateConversion(string filePath, string outputFolder, IRawDataConverter converter, bool updateDataFileTimestamp)
    {
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            // The static setting affects every later reader of HiveProperties, not just this job,
            // and is changed only after the version check passes.
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;

            return new RawDataConversionJob(filePath, outputFolder, converter.ProgressAction, converter.CancellationToken, converter.ConversionOptions, updateDataFileTimestamp);
        }
        else
        {
            // The message is formatted with the rejected version number, and HiveProperties is
            // left untouched on this path.
            throw new HiveConversionCoreException(string.Format(StringLookup.GetString(-1660143847), converter.ConversionOptions.FileFormatVersion));
        }
    }

    /// <summary>
    /// 変換処理を作成する処理
    /// </summary>
    /// <param name="folderPath">フォルダのパス</param>
    /// <param name="outputStream">出力先のストリーム</param>
    /// <param name="converter">入力情報</param>
    /// <param name="updateDataFileTimestamp">ファイル情報の更新日時を更新するか</param>
    /// <returns>生成結果</returns>
    internal static IAlroliaDataFile CreateConversion(string folderPath, Stream outputStream, IRawDataConverter converter, bool updateDataFileTimestamp)
    {
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;

            return new RawDataConversionJob(folderPath, outputStream, converter.ProgressAction, converter.CancellationToken, converter.ConversionOptions, updateDataFileTimestamp);
        }
        else
        {
            // Same rule as the folder overload: no job is created for any version other than 3.
            throw new HiveConversionCoreException(string.Format(StringLookup.GetString(-1660143847), converter.ConversionOptions.FileFormatVersion));
        }
    }

    /// <summary>
    /// 内部で持っているバージョン情報を返します。
    /// </summary>
    /// <returns>内部で持っているバージョン情報</returns>
    internal static Version GetAssemblyVersion()
    {
        // typeof(ConverterFactory) ties the lookup to the assembly that holds this class, whatever
        // assembly calls it.
        var assembly = typeof(ConverterFactory).Assembly;
        var assemblyName = assembly.GetName();

        return assemblyName.Version;
    }
}
