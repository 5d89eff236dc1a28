/*
 * Aggregate figures for a spectrum: point count, Mz and intensity bounds, intensity total and base
 * peak Mz.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ISpectrumPeaksSummary
    {
        int NumPoints { get; }
        double MzLower { get; }
        double MzUpper { get; }
        double IntensityLower { get; }
        double IntensityUpper { get; }
        double IntensityTotal { get; }
        double BasePeakMz { get; }
    }
}
