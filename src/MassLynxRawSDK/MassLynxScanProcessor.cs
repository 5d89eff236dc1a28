/*
 * Drives a native scan processor. Load or Combine puts scans of one function into the processor,
 * Centroid and Smooth then work on that current scan, and GetScan turns the result into mass and
 * intensity arrays. Each step passes its return code to CheckReturnCode. Load, Combine, Centroid
 * and Smooth return the processor itself, so those calls chain. MassLynxLockMassProcessor only
 * builds a processor base of the lockmass type.
 */
using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Loads (combines) scans of the raw data set with SetRawData, then centroids or smooths the
    /// current scan in place.
    /// </summary>
    public class MassLynxScanProcessor : MassLynxProcessorBase
    {
        public MassLynxScanProcessor() : base(MassLynxBaseType.scan, new MassLynxScanProcessorProvider()) { }

        protected IMassLynxScanProcessorProvider Provider => (IMassLynxScanProcessorProvider)_provider;

        public MassLynxScanProcessor Load(int nWhichFunction, int nWhichScan)
        {
            // Loading one scan is Combine with a one-element array.
            return Combine(nWhichFunction, new[] { nWhichScan });
        }

        public MassLynxScanProcessor Combine(int nWhichFunction, int[] scans)
        {
            // scans.Length is sent as the count, so a null array throws here before the native
            // call.
            CheckReturnCode(Provider.CombineScan(GetProcessor(), nWhichFunction, scans, scans.Length));
            return this;
        }

        public MassLynxScanProcessor Centroid()
        {
            CheckReturnCode(Provider.CentroidScan(GetProcessor()));
            return this;
        }

        public MassLynxScanProcessor Smooth()
        {
            CheckReturnCode(Provider.SmoothScan(GetProcessor()));
            return this;
        }

        public void GetScan(ref float[] masses, ref float[] intensities)
        {
            IntPtr pMasses = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            CheckReturnCode(Provider.GetScan(GetProcessor(), ref pMasses, ref pIntensities, ref nSize));
            // Unlike the scan reader, the arrays are passed by ref; both take the single nSize
            // from GetScan.
            ToArray(ref pMasses, ref masses, nSize);
            ToArray(ref pIntensities, ref intensities, nSize);
        }
    }

    /// <summary>
    /// Lock-mass processor; named by the processor's progress callback.
    /// </summary>
    public class MassLynxLockMassProcessor : MassLynxProcessorBase
    {
        public MassLynxLockMassProcessor() : base(MassLynxBaseType.lockmass, new MassLynxProcessorBaseProvider()) { }
    }
}
