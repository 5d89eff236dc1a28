/*
 * Enumerable set of SIM entries with default Mz tolerances and a read-only PRM flag.
 */
using System.Collections.Generic;

namespace Telrarel.ALROLIA.Common
{
    public interface IDASimDefinition : IEnumerable<IDASimEntry>
    {
        double MzToleranceDefault { get; set; }
        double? ProductMzToleranceDefault { get; set; }
        bool IsPrm { get; }        
    }
}
