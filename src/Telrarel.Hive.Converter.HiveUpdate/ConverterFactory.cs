using System.IO;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Converter.Core;

/// <summary>
/// Creates the export context (the kernel's HmdFileWriter) of an update job.
/// </summary>
internal static class ConverterFactory
{
    /// <summary>
    /// Only format version 3 is accepted. It also sets the global HiveProperties.SelectedFileFormatVersion
    /// to the latest version before the writer is created.
    /// </summary>
    internal static ExportContext OpenRead(string src, string dest, IRawDataConverter converter, bool updateDataFileTimestamp)
    {
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new ExportContext(new HmdFileWriter(dest, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));
        }
        else
        {
            throw new HiveConversionCoreException($"Unknown SelectedFileFormatVersion {converter.ConversionOptions.FileFormatVersion}");
        }
    }

    internal static ExportContext OpenRead(string src, Stream destStream, IRawDataConverter converter, bool updateDataFileTimestamp)
    {
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new ExportContext(new HmdFileWriter(destStream, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken));
        }
        else
        {
            throw new HiveConversionCoreException($"Unknown SelectedFileFormatVersion {converter.ConversionOptions.FileFormatVersion}");
        }
    }
}
