/*
 * Processes a scan held by a native scan processor through MassLynxRaw.dll, returning each native
 * status code unchanged. SetScan takes mass and intensity arrays, and CombineScan takes scan
 * indices from one function. CentroidScan and SmoothScan take only the handle, so they act on
 * state held behind it. GetScan reads the current result back as native pointers. Centroid and
 * smoothing settings travel as opaque parameter pointers.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxScanProcessorProvider : MassLynxProcessorBaseProvider, IMassLynxScanProcessorProvider
    {
        public int GetScan(IntPtr mlScanProcessor, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize)
        {
            return getScan(mlScanProcessor, ref pMasses, ref pIntensities, ref nSize);
        }

        /// <summary>
        /// pScans is passed as a pointer to its first int, so nScans is the only length the native
        /// side sees.
        /// </summary>
        public int CombineScan(IntPtr mlScanProcessor, int nWhichFunction, int[] pScans, int nScans)
        {
            return combineScan(mlScanProcessor, nWhichFunction, pScans, nScans);
        }

        /// <summary>
        /// Takes no data, only the handle, so it acts on whatever the processor already holds.
        /// </summary>
        public int CentroidScan(IntPtr mlScanProcessor)
        {
            return centroidScan(mlScanProcessor);
        }

        /// <summary>
        /// With no ref output, the parameters come back only through the object behind pParameters;
        /// the set calls take the same kind of pointer.
        /// </summary>
        public int GetCentroidParameter(IntPtr mlScanProcessor, IntPtr pParameters)
        {
            return getCentroidParameter(mlScanProcessor, pParameters);
        }

        public int SmoothScan(IntPtr mlScanProcessor)
        {
            return smoothScan(mlScanProcessor);
        }

        public int SetSmoothParameter(IntPtr mlScanProcessor, IntPtr parameters)
        {
            return setSmoothParameter(mlScanProcessor,parameters);
        }

        public int GetSmoothParameter(IntPtr mlScanProcessor, IntPtr pParameters)
        {
            return getSmoothParameter(mlScanProcessor,pParameters);
        }

        /// <summary>
        /// Mass and intensity lengths are passed separately, and each must not exceed its own
        /// array's length.
        /// </summary>
        public int SetScan(IntPtr mlScanProcessor, float[] masses, float[] intensities, int massSize, int intensitySize)
        {
            return setScan(mlScanProcessor, masses, intensities, massSize, intensitySize);
        }

        public int SetCentroidParameter(IntPtr mlScanProcessor, IntPtr parameters)
        {
            return setCentroidParameter(mlScanProcessor,parameters);
        }


        [DllImport("MassLynxRaw.dll")]
        private static extern int getScan(IntPtr mlScanProcessor, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int combineScan(IntPtr mlScanProcessor, int nWhichFunction, int[] pScans, int nScans);

        [DllImport("MassLynxRaw.dll")]
        private static extern int centroidScan(IntPtr mlScanProcessor);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getCentroidParameter(IntPtr mlScanProcessor, IntPtr pParameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int smoothScan(IntPtr mlScanProcessor);

        [DllImport("MassLynxRaw.dll")]
        private static extern int setSmoothParameter(IntPtr mlScanProcessor,IntPtr parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getSmoothParameter(IntPtr mlScanProcessor,IntPtr pParameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int setScan(IntPtr mlScanProcessor, float[] masses, float[] intensities, int massSize, int intensitySize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int setCentroidParameter(IntPtr mlScanProcessor,IntPtr parameters);
    }
}
