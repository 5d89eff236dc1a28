/*
 * Holds an optional set of filters for retrieving scan data: MS level, polarity, a precursor m/z
 * with a tolerance, retention-time and m/z limits, intensity cutoffs, range collections and a
 * per-scan callback, where a null or empty value turns that filter off. The copy constructor
 * clones a filter set. The Has... properties sort a set by which kinds of output it would affect.
 * IsPrecursorValueWithinTheCondition applies the precursor window, and the two string methods
 * render the filters that are set.
 */
using System;
using System.Text;

namespace Zenronex.Abf.V2
{
    public class DataRetrievalFilterConditions
    {
        #region "Class variables"

        /// <summary>
        /// Null means no MS-level filter; the same null-means-unset rule holds for every nullable
        /// field below.
        /// </summary>
        protected VdpMsLevel? _msLevel = null;

        protected VdpPolarity? _polarity = null;

        protected float? _precursorMz = null;

        /// <summary>
        /// Full width of the precursor window, not the half width; it is only consulted when
        /// _precursorMz has a value, so it is left out of the HasNoEffectiveCondition test.
        /// </summary>
        protected float _precursorMzTolerance = 1.0f;

        /// <summary>
        /// A missing lower or upper limit leaves that side of the range open.
        /// </summary>
        protected float? _rtLowerLimit = null;

        protected float? _rtUpperLimit = null;

        protected float? _mzLowerLimit = null;

        protected float? _mzUpperLimit = null;

        protected float? _intensityLowerLimit = null;

        protected float? _relativeIntensityCutoffRatio = null;

        [Obsolete]
        protected ValueRangesCollection<double> _rtRanges = null;

        [Obsolete]
        protected ValueRangesCollection<double> _mzRanges = null;

        /// <summary>
        /// Unlike the obsolete pair above, this one collection is tested for both chromatogram and
        /// spectrum effects in the classification properties.
        /// </summary>
        protected RtMzRanges _rtMzRanges = null;

        /// <summary>
        /// The function/method which should be called for each scan data unit.
        /// </summary>
        private System.Action<VdpScanDescriptor> _scanAssociatedActionByScanDescriptor = null;

        #endregion

        #region "Constructors"

        public DataRetrievalFilterConditions() { }

        /// <summary>
        /// Shallow copy: the range collections are copied by reference, so changing a collection
        /// through either instance also changes it for the other.
        /// </summary>
        public DataRetrievalFilterConditions(DataRetrievalFilterConditions copyBase) : this()
        {
            // A null source leaves every filter at its default, the same as the parameterless
            // constructor.
            if (copyBase == null) { return; }

            _msLevel = copyBase._msLevel;
            _polarity = copyBase._polarity;
            _precursorMz = copyBase._precursorMz;
            _precursorMzTolerance = copyBase._precursorMzTolerance;
            _rtLowerLimit = copyBase._rtLowerLimit;
            _rtUpperLimit = copyBase._rtUpperLimit;
            _mzLowerLimit = copyBase._mzLowerLimit;
            _mzUpperLimit = copyBase._mzUpperLimit;
            _intensityLowerLimit = copyBase._intensityLowerLimit;
            _relativeIntensityCutoffRatio = copyBase._relativeIntensityCutoffRatio;

            _rtRanges = copyBase._rtRanges;
            _mzRanges = copyBase._mzRanges;
            _rtMzRanges = copyBase._rtMzRanges;
            ScanAssociatedActionByScanDescriptor = copyBase.ScanAssociatedActionByScanDescriptor;
        }

        #endregion

        public VdpMsLevel? MsLevel { get => _msLevel; set => _msLevel = value; }

        public VdpPolarity? Polarity { get => _polarity; set => _polarity = value; }

        public float? PrecursorMz { get => _precursorMz; set => _precursorMz = value; }

        public float PrecursorMzTolerance { get => _precursorMzTolerance; set => _precursorMzTolerance = value; }

        /// <summary>
        /// With the default tolerance of 1.0 this gives 0.5, so the window extends 0.5 on each side
        /// of PrecursorMz.
        /// </summary>
        public float PrecursorMzToleranceHalfWidth => _precursorMzTolerance / 2.0f;

        public float? RtLowerBound { get => _rtLowerLimit; set => _rtLowerLimit = value; }

        public float? RtUpperBound { get => _rtUpperLimit; set => _rtUpperLimit = value; }

        public float? MzLowerBound { get => _mzLowerLimit; set => _mzLowerLimit = value; }

        public float? MzUpperBound { get => _mzUpperLimit; set => _mzUpperLimit = value; }

        public float? IntensityLowerBound { get => _intensityLowerLimit; set => _intensityLowerLimit = value; }

        public float? RelativeIntensityCutoffRatio { get => _relativeIntensityCutoffRatio; set => _relativeIntensityCutoffRatio = value; }

        [Obsolete]
        public ValueRangesCollection<double> RtRanges { get => _rtRanges; set => _rtRanges = value; }

        [Obsolete]
        public ValueRangesCollection<double> MzRanges { get => _mzRanges; set => _mzRanges = value; }

        public RtMzRanges RtMzRanges { get => _rtMzRanges; set => _rtMzRanges = value; }

        public bool HasNoEffectiveCondition
        {
            get
            {
                // True only when every nullable filter is unset, every range collection is null or
                // empty, and no scan callback is attached.
                return (!_msLevel.HasValue && !_polarity.HasValue && !_precursorMz.HasValue &&
                    !_rtLowerLimit.HasValue && !_rtUpperLimit.HasValue &&
                    !_mzLowerLimit.HasValue && !_mzUpperLimit.HasValue &&
                    !_intensityLowerLimit.HasValue && !_relativeIntensityCutoffRatio.HasValue &&
                    (_rtRanges == null || _rtRanges.Count == 0) &&
                    (_mzRanges == null || _mzRanges.Count == 0) &&
                    (_rtMzRanges == null || _rtMzRanges.Count == 0) &&
                    _scanAssociatedActionByScanDescriptor == null);
            }
        }

        /// <summary>
        /// Whether effective conditions, which obviously take effect on constructing one chromatogram, is set.
        /// </summary>
        public bool HasEffectiveConditionForChromatogram
        {
            get
            {
                // MS level, polarity, precursor and the m/z limits and m/z ranges do not count
                // here; only retention-time, intensity, RT/m/z ranges and the scan callback do.
                return (_rtLowerLimit.HasValue || _rtUpperLimit.HasValue ||
                    _intensityLowerLimit.HasValue || _relativeIntensityCutoffRatio.HasValue ||
                    (_rtRanges != null && 0 < _rtRanges.Count) ||
                    (_rtMzRanges != null && 0 < _rtMzRanges.Count) ||
                    _scanAssociatedActionByScanDescriptor != null);
            }
        }

        /// <summary>
        /// The limiting conditions specified by this reference
        /// have no effect on other functions except constructing one chromatogram.
        /// </summary>
        public bool HasEffectOnlyForChromatogram
        {
            get
            {
                // Requires at least one retention-time bound or a non-empty RtRanges, and rules
                // out every m/z, MS-level, polarity, precursor and intensity filter. RtMzRanges
                // may be null, or must report an effect on chromatograms and none on spectra. The
                // scan callback is not part of this test, so setting it does not change the
                // result.
                return (!_msLevel.HasValue && !_polarity.HasValue && !_precursorMz.HasValue &&
                    (_rtLowerLimit.HasValue || _rtUpperLimit.HasValue ||
                    (_rtRanges != null && 0 < _rtRanges.Count)) &&
                    !_mzLowerLimit.HasValue && !_mzUpperLimit.HasValue &&
                    (_mzRanges == null || _mzRanges.Count == 0) &&
                    !_intensityLowerLimit.HasValue && !_relativeIntensityCutoffRatio.HasValue &&
                    (_rtMzRanges == null || (_rtMzRanges.HasEffectForChromatogram && !_rtMzRanges.HasEffectForSpectrum)));
            }
        }

        /// <summary>
        /// The limiting conditions specified by this reference
        /// have no effect on other functions except constructing one spectrum.
        /// </summary>
        public bool HasEffectOnlyForSpectrum
        {
            get
            {
                // Mirror of HasEffectOnlyForChromatogram: it needs an m/z bound or non-empty
                // MzRanges, and no retention-time filter. Unlike that property, an attached scan
                // callback makes this false.
                return (!_msLevel.HasValue && !_polarity.HasValue && !_precursorMz.HasValue &&
                    !_rtLowerLimit.HasValue && !_rtUpperLimit.HasValue &&
                    (_rtRanges == null || _rtRanges.Count == 0) &&
                    (_mzLowerLimit.HasValue || _mzUpperLimit.HasValue ||
                    (_mzRanges != null && 0 < _mzRanges.Count)) &&
                    !_intensityLowerLimit.HasValue && !_relativeIntensityCutoffRatio.HasValue &&
                    (_rtMzRanges == null || (!_rtMzRanges.HasEffectForChromatogram && _rtMzRanges.HasEffectForSpectrum)) &&
                    _scanAssociatedActionByScanDescriptor == null);
            }
        }

        public System.Action<VdpScanDescriptor> ScanAssociatedActionByScanDescriptor { get => _scanAssociatedActionByScanDescriptor; set => _scanAssociatedActionByScanDescriptor = value; }

        /// <returns>True when the condition is clear or precusorMz is included in present condition.</returns>
        public bool IsPrecursorValueWithinTheCondition(float precursorMz)
        {
            // With no precursor filter set, every precursor value is accepted.
            if (!_precursorMz.HasValue) { return true; }

            // Both ends are inclusive. Example: PrecursorMz 500 and tolerance 1.0 give [499.5,
            // 500.5], so 500.5 passes and 500.6 does not.
            return ((_precursorMz.Value - PrecursorMzToleranceHalfWidth <= precursorMz) && (precursorMz <= _precursorMz.Value + PrecursorMzToleranceHalfWidth));
        }

        public string ToStringAsSimCondition()
        {
            StringBuilder strBld = new StringBuilder();
            // A polarity of Ignored is treated like an unset one and is not written out.
            if (Polarity.HasValue && Polarity.Value != VdpPolarity.Ignored)
            {
                strBld.Append(string.Format("Polarity={0}", Polarity.Value));
            }
            // A missing side is left blank, so only a lower bound of 1.5 renders as "RtRange=[1.5
            // - ]". The number format follows the current culture.
            if (RtLowerBound.HasValue || RtUpperBound.HasValue)
            {
                if (0 < strBld.Length) { strBld.Append(' '); }
                strBld.Append("RtRange=[");
                if (RtLowerBound.HasValue) { strBld.Append(RtLowerBound.Value.ToString()); }
                strBld.Append(" - ");
                if (RtUpperBound.HasValue) { strBld.Append(RtUpperBound.Value.ToString()); }
                strBld.Append(']');
            }
            return strBld.ToString();
        }

        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder("[ConditionsForRetrieval");
            if (MsLevel.HasValue) { strBld.AppendFormat(" MsLevel: {0}", MsLevel.Value); }
            if (Polarity.HasValue) { strBld.AppendFormat(" Polarity: {0}", Polarity.Value); }
            if (PrecursorMz.HasValue) { strBld.AppendFormat(" PrecursorValue: {0}+-{1}", PrecursorMz.Value, PrecursorMzToleranceHalfWidth); }
            // A non-empty RtMzRanges replaces all retention-time and m/z output; the else branch
            // prints those parts only when it is null or empty.
            if (0 < (this.RtMzRanges?.Count ?? 0)) { strBld.AppendLine(); strBld.AppendLine(this.RtMzRanges.ToString()); }
            else
            {
                // The obsolete range collection takes priority over the single lower/upper bounds,
                // so the bounds are printed only when the collection is null or empty.
                if (RtRanges != null && 0 < RtRanges.Count) { strBld.AppendLine(); strBld.AppendLine("RtRanges: " + RtRanges.ToString()); }
                else if (RtLowerBound.HasValue || RtUpperBound.HasValue)
                {
                    strBld.Append(" RtRange: (");
                    // A missing side prints as "-", so only an upper bound of 5 renders as "
                    // RtRange: (- - 5)".
                    if (RtLowerBound.HasValue) { strBld.AppendFormat("{0}", RtLowerBound.Value); }
                    else { strBld.Append("-"); }
                    strBld.Append(" - ");
                    if (RtUpperBound.HasValue) { strBld.AppendFormat("{0}", RtUpperBound.Value); }
                    else { strBld.Append("-"); }
                    strBld.Append(")");
                }
                // The same priority as for retention time applies: non-empty MzRanges hides the
                // m/z bounds.
                if (MzRanges != null && 0 < MzRanges.Count) { strBld.AppendLine(); strBld.AppendLine("MzRanges: " + MzRanges.ToString()); }
                else if (MzLowerBound.HasValue || MzUpperBound.HasValue)
                {
                    strBld.Append(" MzRange: (");
                    if (MzLowerBound.HasValue) { strBld.AppendFormat("{0}", MzLowerBound.Value); }
                    else { strBld.Append("-"); }
                    strBld.Append(" - ");
                    if (MzUpperBound.HasValue) { strBld.AppendFormat("{0}", MzUpperBound.Value); }
                    else { strBld.Append("-"); }
                    strBld.Append(")");
                }
            }
            // Only one intensity filter is printed; an absolute lower bound hides the relative
            // cutoff ratio.
            if (IntensityLowerBound.HasValue) { strBld.AppendFormat(" Int: {0}", IntensityLowerBound.Value); }
            else if (RelativeIntensityCutoffRatio.HasValue) { strBld.AppendFormat(" RelInt: {0}", RelativeIntensityCutoffRatio.Value); }

            return strBld.ToString();
        }
    }
}
