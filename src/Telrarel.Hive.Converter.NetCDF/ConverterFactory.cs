/*
 * Creates a FileConversion from an input file path or an input stream, but only when the
 * converter's options ask for file format version 3. Before building it, each overload writes
 * LatestVersion into the static HiveProperties.SelectedFileFormatVersion, which is shared state.
 * Any other version throws.
 */
using System;
using System.IO;

using Telrarel.Hive.Converter;

internal static class ConverterFactory
{
	#region Methods (3) 

	internal static Conversion CreateConverter( string outFilename, string inputFilename, IRawDataConverter converter,bool useOldHivePropertValue)
    {
        // A requested version of 2, for example, throws with 2 formatted into the message.
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            // This runs before the FileConversion is constructed.
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new FileConversion(outFilename, inputFilename, converter.ProgressAction, converter.CancellationToken,converter.ConversionOptions,useOldHivePropertValue);
        }
        else
            throw new HiveConversionCoreException(string.Format(Localization.ErrorMessages.UnsupportedVersionMessage, converter.ConversionOptions.FileFormatVersion));
    }
    internal static Conversion CreateConverter(string outFilename, Stream inputStream, IRawDataConverter converter, bool useOldHivePropertValue)
    {
        // Same check and setup as the path overload, for stream input.
        if (converter.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new FileConversion(outFilename, inputStream, converter.ProgressAction, converter.CancellationToken, converter.ConversionOptions,useOldHivePropertValue);
        }
        else
            throw new HiveConversionCoreException(string.Format(Localization.ErrorMessages.UnsupportedVersionMessage, converter.ConversionOptions.FileFormatVersion));
    }

    /// <summary>
    /// Reports the version of the assembly that contains this factory.
    /// </summary>
    internal static Version GetAssemblyVersion() { return typeof(ConverterFactory).Assembly.GetName().Version; }

    #endregion Methods 
}
