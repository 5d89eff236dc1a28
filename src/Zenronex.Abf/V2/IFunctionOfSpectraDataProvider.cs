/*
 * Adds the series of scans to function data.
 */
using System.Collections.Generic; 
namespace Zenronex.Abf.V2
{
    public interface IFunctionOfSpectraDataProvider : IFunctionDataProvider
    { 
        IEnumerable<IScanDataProvider> ScanSeriesProvider { get; }
    }
}
