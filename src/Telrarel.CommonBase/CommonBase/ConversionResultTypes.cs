/*
 * Severity of a conversion result message: Error, Warning or Information, with NA as zero.
 */
namespace Telrarel.CommonBase
{
    public enum ConversionResultTypes
    {
        NA = 0,
        Error,
        Warning,
        Information
    }
}
