/*
 * Adds drift-aware reads to the base scan reader: a per-scan mass scale with its start index, and
 * drift scans whose masses come back as integers, optionally with per-point flags. Each method
 * passes the native reader from GetReader() to a provider call and checks the returned code with
 * CheckReturnCode. It then copies the native buffers into managed arrays with ToArray, using the
 * size the provider reported.
 */
using System;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Extended
{
    public class MassLynxRawScanReader : MassLynxRawSDK.MassLynxRawScanReader
    {
        public MassLynxRawScanReader(String path) : base(path) { }
        public MassLynxRawScanReader(MassLynxRawBase mlRawReader) : base(mlRawReader) { }

        public void GetMassScale(int nWhichFunction, int nWhichScan, out float[] masses, out int startIndex)
        {
            var nSize = 0;
            startIndex = 0;
            var pMass = IntPtr.Zero;
            CheckReturnCode(Provider.GetDriftMassScale(GetReader(), nWhichFunction, nWhichScan, ref pMass, ref nSize, ref startIndex));
            ToArray(ref pMass, out masses, nSize);
        }
        public void ReadScan(int nWhichFunction, int nWhichScan, int nWhichDrift, out int[] masses, out float[] intensities)
        {
            var nSize = 0;
            var pMasses = IntPtr.Zero;
            var pIntensities = IntPtr.Zero;
            CheckReturnCode(Provider.ReadDriftScanIndex(GetReader(), nWhichFunction, nWhichScan, nWhichDrift, ref pMasses, ref pIntensities, ref nSize));
            ToArray(ref pMasses, out masses, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }
        /// <summary>
        /// Unlike the other overload, the caller's nScanSize goes into the provider call as it is.
        /// Its value after the call sets the length of all three arrays.
        /// </summary>
        public void ReadScan(int nWhichFunction, int nWhichScan, int nWhichDrift, out int[] masses, out float[] intensities, out byte[] flags, ref int nScanSize)
        {
            var pMasses = IntPtr.Zero;
            var pIntensities = IntPtr.Zero;
            var pFlags = IntPtr.Zero;
            CheckReturnCode(Provider.ReadDriftScanFlagsIndex(GetReader(), nWhichFunction, nWhichScan, nWhichDrift, ref pMasses, ref pIntensities, ref pFlags, ref nScanSize));
            ToArray(ref pMasses, out masses, nScanSize);
            ToArray(ref pIntensities, out intensities, nScanSize);
            ToArray(ref pFlags, out flags, nScanSize);
        }
    }
}
