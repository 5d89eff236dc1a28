/*
 * Builds the HiveFileConverter for a conversion, taking the output either as a file path or as a
 * Stream, and also reports the assembly version. Both overloads accept only FileFormatVersion 3.
 * Each sets the process-wide HiveProperties.SelectedFileFormatVersion to LatestVersion before the
 * converter is constructed.
 */
using System;
using System.IO;
using System.Reflection;
using Telrarel.Hive.Converter;


#pragma warning disable CS1591
internal static class ConverterFactory
{

    // データコンバータインスタンス化メソッド
    internal static IAlroliaDevice CreateConverter(string sourcePath, string destPath, IRawDataConverter rawDataConverter, bool needTIC)
    {

        if (rawDataConverter.ConversionOptions.FileFormatVersion == 3)
        {
            // This is static shared state, so the change holds for every later conversion in the
            // process, not just this one.
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new HiveFileConverter(sourcePath, destPath, rawDataConverter.ProgressAction, rawDataConverter.CancellationToken, rawDataConverter.ConversionOptions, needTIC);
        }
        else
        {
            // Any other version, such as 2, throws HiveConversionCoreException with the rejected
            // number in its message.
            throw new HiveConversionCoreException(string.Format("FileFormatVersion: {0}", rawDataConverter.ConversionOptions.FileFormatVersion));
        }
    }




    // データコンバータインスタンス化メソッド
    internal static IAlroliaDevice CreateConverter(string sourcePath, Stream destPath, IRawDataConverter rawDataConverter, bool needTIC)
    {

        if (rawDataConverter.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new HiveFileConverter(sourcePath, destPath, rawDataConverter.ProgressAction, rawDataConverter.CancellationToken, rawDataConverter.ConversionOptions, needTIC);
        }
        else
        {
            throw new HiveConversionCoreException(string.Format("FileFormatVersion: {0}", rawDataConverter.ConversionOptions.FileFormatVersion));
        }
    }

    /// <summary>
    /// バージョン取得メソッド
    /// </summary>
    /// <returns>Version型のバージョン</returns>
    internal static Version GetAssemblyVersion()
    {
        // Reads the version of the assembly that contains ConverterFactory, not the version of the
        // calling assembly.
        return typeof(ConverterFactory).Assembly.GetName().Version;
    }
}
#pragma warning restore CS1591
