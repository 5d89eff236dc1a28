using System.IO;
using Telrarel.Hive.Converter;

/// <summary>
/// Creates the Hive writer of a conversion. As in the other plug-ins, only FileFormatVersion 3 is
/// accepted, and accepting it selects the latest Hive format version.
/// </summary>
internal static class ConverterFactory
{
    internal static HmdFileWriter CreateWriter(string destinationPath, IRawDataConverter converter)
    {
        SelectVersion(converter);
        return new HmdFileWriter(destinationPath, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken);
    }

    internal static HmdFileWriter CreateWriter(Stream destination, IRawDataConverter converter)
    {
        SelectVersion(converter);
        return new HmdFileWriter(destination, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken);
    }

    private static void SelectVersion(IRawDataConverter converter)
    {
        if (converter.ConversionOptions.FileFormatVersion != 3)
        {
            throw new HiveConversionCoreException(string.Format("Unsupported file format version: {0}", converter.ConversionOptions.FileFormatVersion));
        }
        HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
    }
}
