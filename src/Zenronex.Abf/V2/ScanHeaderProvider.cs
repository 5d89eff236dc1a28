namespace Zenronex.Abf.V2
{
    using System.Collections.Generic;
    using global::VersatileDataPack;

    /// <summary>
    /// ABF(Analysis Base Framework) minimal scan data implementation.
    /// such as ScanNumber and RetentionTime.
    /// </summary>
    public class ScanHeaderProvider : ScanDataProviderAbs
    {
        #region Constructor

        public ScanHeaderProvider()
            : base()
        { }

        /// <summary>
        /// Fills every header field from the descriptor after the default constructor runs.
        /// </summary>
        public ScanHeaderProvider(VdpScanDescriptor scanDescriptor)
            : this()
        {
             this.CopyFrom(scanDescriptor);
        }

        /// <summary>
        /// Copies the header only; any spectrum peaks held by copyBase are not carried over.
        /// </summary>
        public ScanHeaderProvider(IScanDataProvider copyBase)
        {
             this.CopyFrom(copyBase);
        }
        #endregion

        #region IFunctionDataElement Members

        /// <summary>
        /// Get the collection of spectrum peaks.
        /// This minimal implementation holds no spectrum peaks and always returns null.
        /// </summary>
        public override IEnumerable<SpectrumPeak> SpectrumPeaksCollection
        {
            // The setter discards its value, so assigning peaks here has no effect.
            get { return null; } set { }
        }

        #endregion
    }
}
