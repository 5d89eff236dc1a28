/*
 * Read-only description of a compound ion; every numeric field and the polarity flag are nullable,
 * so absent values read as null.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IDACompoundIonEntry
    {
        string CompoundName { get; }
        string Formula { get; }
        decimal? MolecularMass { get; }
        decimal? MzValue { get; }
        int? ChargeState { get; }
        string IonSpecies { get; }
        bool? PolarityIsNegativeInsteadOfPositive { get; }
    }
}
