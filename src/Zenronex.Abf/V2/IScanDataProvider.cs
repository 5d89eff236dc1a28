using System.Collections.Generic; 

namespace Zenronex.Abf.V2
{
    public interface IScanDataProvider : IFunctionDataElement
    {
        /// <summary>
        /// scan number: the smallest value should be 1.
        /// </summary>
        uint ScanNumber { get; }
        /// <summary>
        /// the original scan number: the smalest value should be 1.
        /// </summary>
        uint? OriginalScanNumber { get; }
        /// <summary>
        /// must be described for each scan.
        /// </summary> 
        float RetentionTime { get; }
        /// <summary>
        /// must be given for each scan.
        /// </summary>
        bool IsRetentionTimeInMinutes { get; }
        /// <summary>
        /// zero peak can be plugged.
        /// </summary>
        IEnumerable<SpectrumPeak> SpectrumPeaksCollection { get; }
        /// <summary>
        /// A null here means the MS level is not given for this scan.
        /// </summary>
        VdpMsLevel? MsLevel { get; }
        VdpPolarity? Polarity { get; }

            /// <summary>
            /// must be given if scan is MS2 data.
            /// </summary>
        float? PrecursorMz { get; }
        VdpMsMsAcquisitionTypes? MsMsAcquisitionType { get; }
        /// <summary>
        /// The precursor window is given as two nullable bounds, so either bound may be missing.
        /// </summary>
        float? PrecursorMzRangeLo { get; }
        float? PrecursorMzRangeHi { get; }
        float? CollisionEnergy { get; }
        /// <summary>
        /// The scan numbers stated above start at 1.
        /// </summary>
        uint? ParentScanNumber { get; }
        /// <summary>
        /// Read DefinedSpectrumMzRange only when HasDefinedSpectrumMzRange is true.
        /// </summary>
        ValueRange<double> DefinedSpectrumMzRange { get; }
        bool HasDefinedSpectrumMzRange { get; }
        /// <summary>The scan's header values as a scan descriptor.</summary>
        VdpScanDescriptor ScanDescriptor => new VdpScanDescriptorForSearch(ScanNumber, OriginalScanNumber,
            IsRetentionTimeInMinutes ? RetentionTime : RetentionTime / 60f, Polarity, MsLevel, PrecursorMz, MsMsAcquisitionType,
            PrecursorMzRangeLo, PrecursorMzRangeHi, CollisionEnergy, ParentScanNumber, DefinedSpectrumMzRange);
    }
}
