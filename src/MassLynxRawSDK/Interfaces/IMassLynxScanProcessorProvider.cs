/*
 * Declares scan processing on a processor handle. A scan is loaded from arrays or combined from a
 * function's scans, then centroided or smoothed with parameters set through handles, and read back
 * as native arrays.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxScanProcessorProvider : IMassLynxProcessorBaseProvider
    {
        int GetScan(IntPtr mlScanProcessor, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize);
        int CombineScan(IntPtr mlScanProcessor, int nWhichFunction, int[] pScans, int nScans);

        int CentroidScan(IntPtr mlScanProcessor);
        int GetCentroidParameter(IntPtr mlScanProcessor, IntPtr pParameters);

        int SmoothScan(IntPtr mlScanProcessor);
        int SetSmoothParameter(IntPtr mlScanProcessor, IntPtr parameters);
        int GetSmoothParameter(IntPtr mlScanProcessor, IntPtr pParameters);

        /// <summary>
        /// The mass count and the intensity count are passed separately.
        /// </summary>
        int SetScan(IntPtr mlScanProcessor, float[] masses, float[] intensities, int massSize, int intensitySize);
        int SetCentroidParameter(IntPtr mlScanProcessor, IntPtr parameters);
    }
}
