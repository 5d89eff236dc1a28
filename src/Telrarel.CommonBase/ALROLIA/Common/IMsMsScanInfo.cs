/*
 * MS/MS details of a scan: acquisition type, optional precursor Mz as a value or a range, optional
 * collision energy, and an obsolete parent scan number.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface IMsMsScanInfo
    {
        IDAMsMsAcquisitionTypes MsMsAcquisitionType { get; }
        double? PrecursorMzObs { get; }
        INumValRange<double> PrecursorMzAsRangeObs { get; }
        double? CollisionEnergy { get; }
        [Obsolete("ParentScanNumber should be generated in the Observer side instead of using the Observable's value.")]
        uint? ParentScanNumber { get; }
    }
}
