using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    /// <summary>
    ///   Represents a scan (scan descriptor and the corresponding spectrum) in a Versatile Data Pack (VDP) file.
    /// </summary>
    public abstract class VdpScan : IScanDataProvider, IFunctionDataElement
    {
        /// <summary>
        /// Spectrum and descriptor are set only by subclass constructors, so every member below
        /// assumes both are non-null once construction is done.
        /// </summary>
        protected VdpSpectrum _spectrum;
        /// <summary>
        /// Almost every scan property forwards to this descriptor, so a scan's metadata always
        /// matches what the descriptor holds or has read.
        /// </summary>
        protected VdpScanDescriptor _scanDescriptor;

        /// <summary>
        /// Protected so only the reader and writer subclasses can build a scan; each one sets both
        /// _spectrum and _scanDescriptor.
        /// </summary>
        protected VdpScan()
        {
        }

        /// <summary>
        ///   VdpSpectrum instance that holds spectrum data (m/z-intensity pairs) associated with the scan.
        /// </summary>
        public VdpSpectrum Spectrum => _spectrum;

        /// <summary>
        ///   VdpScanDescriptor instance that describes various scan fields associated with the scan.
        /// </summary>
        public VdpScanDescriptor ScanDescriptor => _scanDescriptor;

        /// <summary>
        ///   Original scan number (from vendor data file) associated with the scan.
        /// </summary>
        public uint ScanOriginalNumber => _scanDescriptor.ScanOriginalNumber;

        /// <summary>
        ///   Scan number in the VDP file (non-negative integer starting from 1).
        /// </summary>
        public uint ScanSerialNumber => _scanDescriptor.ScanSerialNumber;

        /// <summary>
        ///   Retention time of the scan (in seconds) in the source analytical run.
        /// </summary>
        public float RTinSeconds => _scanDescriptor.RTinSeconds;

        /// <summary>
        ///   Retention time of the scan (in minutes) in the source analytical run.
        /// </summary>
        public float RTinMinutes => _scanDescriptor.RTinMinutes;

        /// <summary>
        ///   MS level of the scan.
        /// </summary>
        public VdpMsLevel? MsLevel => _scanDescriptor.MsLevel;

        /// <summary>
        ///   Polarity of the scan.
        /// </summary>
        public VdpPolarity? Polarity => _scanDescriptor.Polarity;

        /// <summary>
        ///   Monoisotopic m/z of the MS/MS precursor
        /// </summary>
        public float? PrecursorMz => _scanDescriptor.PrecursorMz;

        /// <summary>
        ///   MS/MS acquisition type.
        /// </summary>
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType => _scanDescriptor.MsMsAcquisitionType;

        /// <summary>
        ///   Lower m/z value in the target isolation window in an MS/MS scan.
        /// </summary>
        public float? PrecursorMzRangeLo => _scanDescriptor.PrecursorMzRangeLo;

        /// <summary>
        ///   Upper m/z value in the target isolation window in an MS/MS scan.
        /// </summary>
        public float? PrecursorMzRangeHi => _scanDescriptor.PrecursorMzRangeHi;

        /// <summary>
        ///   Collision energy in an MS/MS scan.
        /// </summary>
        public float? CollisionEnergy => _scanDescriptor.CollisionEnergy;

        /// <summary>
        ///   Serial number of the scan (non-negative integer) that is directly associated with the precursor ion in an MS/MS scan.
        ///   The "direct" association implies that only a single precursor is known to be monitored in the isolation window in the associated MS/MS.
        ///   Mandatory whenever only a single precursor ion is known to be monitored in the defined isolation window in the MS/MS scan; otherwise omitted.
        /// </summary>
        public uint? ParentScanNumber => _scanDescriptor.ParentScanNumber;

        /// <summary>
        ///   Defined target mass range (one range per spectrum).
        /// </summary>
        public ValueRange<double> DefinedSpectrumMzRange => _scanDescriptor.DefinedSpectrumMzRange;

        /// <summary>
        ///   Indicates whether the scan has a target m/z range.
        /// </summary>
        public bool HasDefinedSpectrumMzRange => _scanDescriptor.HasDefinedSpectrumMzRange;

        /// <summary>
        ///   Scan serial number in the VDP file (non-negative integer starting from 1).
        /// </summary>
        public uint ScanNumber => _scanDescriptor.ScanSerialNumber;


        /// <summary>Scan number in the original vendor file.</summary>
        public uint? OriginalScanNumber => _scanDescriptor.ScanOriginalNumber;

        /// <summary>Retention time of the scan (in minutes).</summary>
        public float RetentionTime => _scanDescriptor.RTinMinutes;

        /// <summary>Indicates whether the retention time is in minutes.</summary>
        public bool IsRetentionTimeInMinutes => true;

        /// <summary>Returns a list of spectrum peaks.</summary>
        public IEnumerable<SpectrumPeak> SpectrumPeaksCollection => _spectrum.PeaksList;
    }
}
