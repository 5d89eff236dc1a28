/*
 * Spectrum carrying a peak summary and a settable flag that says whether it is used.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ISpectrumWithSummary
    {
        ISpectrumPeaksSummary Summary { get; }
        bool IsSummaryUsed { get; set; }
    }
}
