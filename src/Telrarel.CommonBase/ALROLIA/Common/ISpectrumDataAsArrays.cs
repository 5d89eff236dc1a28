/*
 * Spectrum held as X/Y double arrays, with a summary and a point count.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ISpectrumDataAsArrays : ISpectrumWithSummary, ITwoDimDataAsArrays
    {
        int Count { get; }
    }
}
