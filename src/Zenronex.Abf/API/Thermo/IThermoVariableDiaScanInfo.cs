using System;
using Zenronex.Abf.V2;

namespace Zenronex.Abf.API.Thermo
{ 
    /// <summary>
    /// well-known additional information in 'precursor CE' thermo native format of 'ScanInfoEx' annotation
    /// </summary>
    public interface IThermoVariableDiaScanInfo : IThermoScanHeader
    {
        /// <summary>
        /// Members here extend the scan header with DIA precursor details, and null means not
        /// given.
        /// </summary>
        bool IsVariableDIA { get; }
        float? PrecursorMz { get; }
        float? CollisionEnergy { get; }
        ValueRange<Double> VariableDiaPrecursorRange { get; }
    }  
}
