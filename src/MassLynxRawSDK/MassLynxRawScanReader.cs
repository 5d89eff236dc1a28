/*
 * Reads the peaks of one scan from a raw file through a native scan-reader provider. Each ReadScan
 * overload starts with zero pointers and a zero count and lets the provider fill them for the
 * handle from GetReader. It then passes the return code to CheckReturnCode and turns each pointer
 * into a managed array with ToArray.
 */
using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Reads the scans of a raw file.
    /// </summary>
    public class MassLynxRawScanReader : MassLynxRawBase
    {
        public MassLynxRawScanReader(string path) : base(path, MassLynxBaseType.scan, new MassLynxRawScanReaderProvider()) { }

        public MassLynxRawScanReader(MassLynxRawBase mlRawReader) : base(mlRawReader, MassLynxBaseType.scan, new MassLynxRawScanReaderProvider()) { }

        /// <summary>
        /// Casts the base's stored provider to the scan-reader interface; both constructors hand
        /// the base a MassLynxRawScanReaderProvider.
        /// </summary>
        protected IMassLynxRawScanReaderProvider Provider => (IMassLynxRawScanReaderProvider)_massLynxRawBaseProvider;

        public void ReadScan(int nWhichFunction, int nWhichScan, out float[] masses, out float[] intensities)
        {
            IntPtr pMasses = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            // The code goes through CheckReturnCode before any pointer is converted, and the one
            // count nSize sizes both arrays.
            CheckReturnCode(Provider.ReadScan(GetReader(), nWhichFunction, nWhichScan, ref pMasses, ref pIntensities, ref nSize));
            ToArray(ref pMasses, out masses, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }

        public void ReadScan(int nWhichFunction, int nWhichScan, out float[] masses, out float[] intensities, out byte[] flags)
        {
            IntPtr pMasses = IntPtr.Zero, pIntensities = IntPtr.Zero, pFlags = IntPtr.Zero;
            var nSize = 0;
            // Flags come back as bytes, sized by the same nSize as masses and intensities.
            CheckReturnCode(Provider.ReadScanFlags(GetReader(), nWhichFunction, nWhichScan, ref pMasses, ref pIntensities, ref pFlags, ref nSize));
            ToArray(ref pMasses, out masses, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
            ToArray(ref pFlags, out flags, nSize);
        }

        /// <summary>
        /// Daughter scan: the product masses have their own count.
        /// </summary>
        public void ReadScan(int nWhichFunction, int nWhichScan, out float[] masses, out float[] intensities, out float[] productMasses)
        {
            IntPtr pMasses = IntPtr.Zero, pIntensities = IntPtr.Zero, pProducts = IntPtr.Zero;
            int nSize = 0, nProducts = 0;
            // Two counts come back: nSize for masses and intensities, and nProducts for the
            // product masses, so productMasses can differ in length from the other two.
            CheckReturnCode(Provider.ReadDaughterScan(GetReader(), nWhichFunction, nWhichScan, ref pMasses, ref pIntensities, ref pProducts, ref nSize, ref nProducts));
            ToArray(ref pMasses, out masses, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
            ToArray(ref pProducts, out productMasses, nProducts);
        }
    }
}
