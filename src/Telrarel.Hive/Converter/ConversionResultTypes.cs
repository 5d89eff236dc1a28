namespace Telrarel.Hive.Converter
{
    public enum ConversionResultTypes
    {
        /// <summary>
        /// NA is the first member, so it is the default value of an unset result.
        /// </summary>
        NA,

        Error,
        Warning,
        Information,

        // The names the converter reports under; they keep the byte values of
        // HiveConversionResultTypes, which ConversionStatus casts across.
        ConvertedSuccessfully = NA,
        ErrorOccurred = Error,
        UpToDateFileExists = Warning,
        PossiblyCorruptedFileExists = Information,
        Exception
    }
}
