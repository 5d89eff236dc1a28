/*
 * Read-only aggregates over a set of chromatogram points: count, Rt and intensity bounds,
 * intensity total and Rt at the top.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IChromatogramPointsSummary
    {
        int NumPoints { get; }
        double RtLower { get; }
        double RtUpper { get; }
        double IntensityLower { get; }
        double IntensityUpper { get; }
        double IntensityTotal { get; }
        double RtAtTheTop { get; }
    }
}
