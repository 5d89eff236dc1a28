/*
 * Read-only chromatogram sample: an intensity at one retention time.
 */
namespace Telrarel.Hive.DataAccess.Common
{
    public interface IChromatogramPoint
    {
        double RetentionTime { get; }
        double Intensity { get; }
    }
}
