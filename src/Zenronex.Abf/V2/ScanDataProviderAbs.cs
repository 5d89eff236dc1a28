/*
 * Holds the header of one mass-spectrometry scan: its scan numbers, retention time, MS level,
 * polarity, precursor and collision values, and an optional spectrum m/z range. One CopyFrom
 * overload fills every header field from a VdpScanDescriptor and the other from any
 * IScanDataProvider. Equals and GetHashCode read the same header fields, so two scans that compare
 * equal also hash alike. The peak list is abstract, so each subclass decides whether it stores
 * peaks. ReadSetMS2PrecursorUserSpecifiedValue takes no part in copying, equality or hashing.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Collections.Generic;
    using global::VersatileDataPack;

    /// <summary>
    /// ABF(Analysis Base Framework) scan data contains minimal amount of information.
    /// such as ScanNumber and RetentionTime.
    /// Any other implementations can store a detailed information such as spectrum peaks.
    /// </summary>
    public abstract class ScanDataProviderAbs : IScanDataProvider, IFunctionDataElement
    {
        #region IScanDataProvider Members

        /// <summary>
        /// Serial number used as the primary identity of the scan; it takes part in Equals and
        /// GetHashCode along with every other header field.
        /// </summary>
        /// <summary>
        /// Set while a filter's precursor values are applied to the scan.
        /// </summary>
        public bool ReadSetMS2PrecursorUserSpecifiedValue { get; set; }

        /// <summary>
        /// Filled from the descriptor's ScanSerialNumber, while OriginalScanNumber receives
        /// ScanOriginalNumber, so the two numbers can differ for the same scan.
        /// </summary>
        public uint ScanNumber
        {
            get; set;
        }

        public uint? OriginalScanNumber
        {
            get; set;
        }

        public float RetentionTime
        {
            get; set;
        }

        /// <summary>
        /// Fixed at true because the descriptor overload of CopyFrom reads RTinMinutes, so
        /// RetentionTime must always be given in minutes.
        /// </summary>
        public bool IsRetentionTimeInMinutes
        {
            get { return true; }
        }

        public VdpMsLevel? MsLevel
        {
            get; set;
        }

        public VdpPolarity ? Polarity
        {
            get; set;
        }

        public float? PrecursorMz
        {
            get; set;
        }

        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType
        { 
            get; set; 
        }

        public float? PrecursorMzRangeLo
        {
            get; set;
        }

        public float? PrecursorMzRangeHi
        {
            get; set;
        }

        public float? CollisionEnergy
        {
            get; set;
        }

        public uint? ParentScanNumber
        {
            get; set;
        }

        /// <summary>
        /// Can be null for most cases.
        /// </summary>
        public ValueRange<double> DefinedSpectrumMzRange
        {
            get; set;
        }

        /// <summary>
        /// Reports whether a range is set, so callers can check this before reading
        /// DefinedSpectrumMzRange, which may be null.
        /// </summary>
        public bool HasDefinedSpectrumMzRange
        {
            get { return this.DefinedSpectrumMzRange != null; }
        }

        #endregion

        #region ICopyFrom<IScanDataProvider> Members

        public void CopyFrom(VdpScanDescriptor scanDescriptor)
        {
            this.ScanNumber = scanDescriptor.ScanSerialNumber;
            this.OriginalScanNumber = scanDescriptor.ScanOriginalNumber;
            this.RetentionTime = scanDescriptor.RTinMinutes;
            this.MsLevel = scanDescriptor.MsLevel;
            this.Polarity = scanDescriptor.Polarity;
            this.MsMsAcquisitionType = scanDescriptor.MsMsAcquisitionType;
            this.PrecursorMz = scanDescriptor.PrecursorMz;
            this.PrecursorMzRangeLo = scanDescriptor.PrecursorMzRangeLo;
            this.PrecursorMzRangeHi = scanDescriptor.PrecursorMzRangeHi;
            this.CollisionEnergy = scanDescriptor.CollisionEnergy;
            this.ParentScanNumber = scanDescriptor.ParentScanNumber;
            // Assigns the same ValueRange instance as the descriptor, so the two objects share one
            // range object rather than separate copies.
            this.DefinedSpectrumMzRange = scanDescriptor.DefinedSpectrumMzRange;
        }

        /// <summary>
        /// Copies field for field from another provider. The peak collection is not copied, so a
        /// copy made from a peak-holding scan carries only the header.
        /// </summary>
        public void CopyFrom(IScanDataProvider copyBase)
        {
            this.ScanNumber = copyBase.ScanNumber;
            this.OriginalScanNumber = copyBase.OriginalScanNumber;
            this.RetentionTime = copyBase.RetentionTime;
            this.MsLevel = copyBase.MsLevel;
            this.Polarity = copyBase.Polarity;
            this.PrecursorMz = copyBase.PrecursorMz;
            this.MsMsAcquisitionType = copyBase.MsMsAcquisitionType;
            this.PrecursorMzRangeLo = copyBase.PrecursorMzRangeLo;
            this.PrecursorMzRangeHi = copyBase.PrecursorMzRangeHi;
            this.CollisionEnergy = copyBase.CollisionEnergy;
            this.ParentScanNumber = copyBase.ParentScanNumber;
            this.DefinedSpectrumMzRange = copyBase.DefinedSpectrumMzRange;
        }

        #endregion

        #region IFunctionDataElement Members

        /// <summary>
        /// Gets the collection of spectrum peaks.
        /// </summary>
        public abstract IEnumerable<SpectrumPeak> SpectrumPeaksCollection { get; set; }
        #endregion

        #region IEq<IScanDataProvider> Members
        /// <summary>
        /// Returns true if that is identical to this.
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Equals(IScanDataProvider that)
        {
            // Lifted == on the nullable fields is true when both sides are null and false when
            // only one side is. RetentionTime and the other float fields must match exactly, so
            // 1.5 and 1.5000001 are different. The range is equal when both sides are null;
            // otherwise the decision is left to ValueRange.Equals.
            return that != null
                && this.ScanNumber == that.ScanNumber
                && this.OriginalScanNumber == that.OriginalScanNumber
                && this.RetentionTime == that.RetentionTime
                && this.MsLevel == that.MsLevel
                && this.Polarity == that.Polarity
                && this.MsMsAcquisitionType == that.MsMsAcquisitionType
                && this.PrecursorMz == that.PrecursorMz
                && this.PrecursorMzRangeLo == that.PrecursorMzRangeLo
                && this.PrecursorMzRangeHi == that.PrecursorMzRangeHi
                && this.CollisionEnergy == that.CollisionEnergy
                && this.ParentScanNumber == that.ParentScanNumber
                && (this.DefinedSpectrumMzRange?.Equals(that.DefinedSpectrumMzRange) ?? that.DefinedSpectrumMzRange == null)
                ;
        }

        public override bool Equals(object obj)
        {
            // An object that does not implement IScanDataProvider gives false. Any other
            // implementation with the same header values counts as equal.
            var that = obj as IScanDataProvider;
            return that != null && Equals(that);
        }

        public override int GetHashCode()
        {
            // XORs the hash of every field that Equals compares, and a null nullable adds 0. For
            // example, two scans that differ only in ReadSetMS2PrecursorUserSpecifiedValue get the
            // same hash and also compare equal.
            return
                this.ScanNumber.GetHashCode()
                ^ (this.OriginalScanNumber == null ? 0 : this.OriginalScanNumber.GetHashCode())
                ^ this.RetentionTime.GetHashCode()
                ^ (this.MsLevel == null ? 0 : this.MsLevel.GetHashCode())
                ^ (this.Polarity == null ? 0 : this.Polarity.GetHashCode())
                ^ (this.MsMsAcquisitionType == null ? 0 : this.MsMsAcquisitionType.GetHashCode())
                ^ (this.PrecursorMz == null ? 0 : this.PrecursorMz.GetHashCode())
                ^ (this.PrecursorMzRangeLo == null ? 0 : this.PrecursorMzRangeLo.GetHashCode())
                ^ (this.PrecursorMzRangeHi == null ? 0 : this.PrecursorMzRangeHi.GetHashCode())
                ^ (this.CollisionEnergy == null ? 0 : this.CollisionEnergy.GetHashCode())
                ^ (this.ParentScanNumber == null ? 0 : this.ParentScanNumber.GetHashCode())
                ^ (this.DefinedSpectrumMzRange?.GetHashCode() ?? 0)
                ;
        }

        #endregion
    }
}
