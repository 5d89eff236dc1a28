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
        Information
    }
}
