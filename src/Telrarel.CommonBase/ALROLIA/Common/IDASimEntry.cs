/*
 * One SIM target: a settable Mz center with optional tolerance, optional Rt bounds, product Mz and
 * tolerance, compound name, polarity text and a read-only PRM flag.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IDASimEntry
    {
        double MzCenter { get; set; }
        double? MzTolerance { get; set; }
        string CompoundName { get; set; }
        double? RtStart { get; set; }
        double? RtEnd { get; set; }
        string Polarity { get; set; }
        double? ProductMzCenter { get; set; }
        double? ProductMzTolerance { get; set; }
        bool IsPrm { get; }
    }
}
