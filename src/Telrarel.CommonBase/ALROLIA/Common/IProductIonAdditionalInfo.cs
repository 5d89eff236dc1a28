/*
 * Product-ion scan details where the precursor is either a single value or a low/high range,
 * chosen by a flag.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IProductIonAdditionalInfo
    {
        uint ScanNumber { get; }
        double? PrecursorValue { get; }
        ILoHiValueRange PrecursorRange { get; }
        double? CollisionEnergy { get; }

        bool HasPrecursorRangeInsteadOfValue { get; }
    }
}
