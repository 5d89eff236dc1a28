/*
 * Wraps one scan record as a read-only mass spectrum: each property reads the wrapped scan on
 * demand, converting its values to API types through helper mappings. Nullable enum-like fields on
 * the scan are reported as an NA value instead of null, while numeric precursor and energy fields
 * pass through as nullable. The peak collection is the only value built ahead of time, in the
 * constructor.
 */
using Zenronex.Abf.V2;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// Mass spectrum equivalent as ZenronexDataAccess DataObjectTIC class
    /// </summary>
    public class Spectrum
    {
        protected VdpScan _vdpScan;
        protected PeakCollection _peakCollection;

        internal Spectrum(VdpScan vdpScan)
        {
            _vdpScan = vdpScan;
            // The peak collection is built once here and the same instance is returned on every
            // read; this dereferences the scan's Spectrum, so a scan without one fails at
            // construction rather than later.
            _peakCollection = new PeakCollection(_vdpScan.Spectrum.PeaksList);
        }

        public ScanTypes ScanType
        {
            // Scan type is derived from the MsLevel property rather than from the scan directly,
            // so a scan with no MS level passes MsLevelTypes.NA to the helper.
            get { return AbfAPIextensions.GetScanTypeFromMsLEvelType(MsLevel); }
        }
        public PolarityTypes Polarity
        {
            get
            {
                // An absent polarity is reported as PolarityTypes.NA instead of null; MsLevel and
                // MsMsAcquisitionType follow the same pattern.
                if (!_vdpScan.Polarity.HasValue)
                    return PolarityTypes.NA;

                return AbfV2toAPI.GetApiPolarityFromV2Polarity(_vdpScan.Polarity.Value);
            }
        }
        public MsLevelTypes MsLevel
        {
            get
            {
                if (!_vdpScan.MsLevel.HasValue)
                    return MsLevelTypes.NA;

                return AbfV2toAPI.GetApiMsLevelFromV2MsLevel(_vdpScan.MsLevel.Value);
            }
        }
        public uint ScanNumber
        {
            get { return _vdpScan.ScanSerialNumber; }
        }

        public uint? OriginalScanNumber
        {
            get { return _vdpScan.OriginalScanNumber; }
        }

        public uint? ParentScanNumber
        {
            get { return _vdpScan.ParentScanNumber; }
        }

        public float RetentionTime
        {
            get { return _vdpScan.RTinMinutes; }
        }

        /// <summary>
        /// MS/MSの場合は、取得モードが示されます。そうでない場合は<see cref="MsMsAcquisitionTypes.NA"/>が示されます。
        /// </summary>
        public MsMsAcquisitionTypes MsMsAcquisitionType
        {
            get
            {
                if (!_vdpScan.MsMsAcquisitionType.HasValue)
                    return MsMsAcquisitionTypes.NA;

                return AbfV2toAPI.GetApiMsMsAcquisitionTypeFromV2(_vdpScan.MsMsAcquisitionType.Value);
            }
        }

        /// <summary>
        /// Unlike the enum properties, precursor values and collision energy are returned as
        /// stored, so callers must handle null themselves.
        /// </summary>
        public float? PrecursorValue
        {
            get { return _vdpScan.PrecursorMz; }
        }

        public float? PrecursorRangeLow
        {
            get { return _vdpScan.PrecursorMzRangeLo; }
        }

        public float? PrecursorRangeHigh
        {
            get { return _vdpScan.PrecursorMzRangeHi; }
        }

        public float? CollisionEnergy
        {
            get { return _vdpScan.CollisionEnergy; }
        }

        /// <summary>
        /// LowestX and HighestX come from the spectrum's m/z range, which is a separate value from
        /// DefinedMzRange below.
        /// </summary>
        public double LowestX
        {
            get { return _vdpScan.Spectrum.MzRange.Lo; }
        }
        public double HighestX
        {
            get { return _vdpScan.Spectrum.MzRange.Hi; }
        }
        public double LowestIntensity
        {
            get { return _vdpScan.Spectrum.IntensityRange.Lo; }
        }
        public double HighestIntensity
        {
            get { return _vdpScan.Spectrum.IntensityRange.Hi; }
        }
        public PeakCollection PeakCollection
        {
            get { return _peakCollection; }
        }

        /// <summary>
        /// abfファイルにMS spectrumとして記録されているMz範囲。
        /// </summary>
        public ValueRange<double> DefinedMzRange
        {
            get
            {
                return _vdpScan.DefinedSpectrumMzRange;
            }
        }
    }
}
