/*
 * Read-only spectrum sample pairing an X position with its intensity.
 */
namespace Telrarel.Hive.DataAccess.Qual
{
    public interface ISpectrumPoint
    {
        double X { get; }
        double Intensity { get; }
    }
}
