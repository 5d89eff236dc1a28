/*
 * Creates a native raw-file writer and feeds it functions, scans, traces and header items through
 * MassLynxRaw.dll, returning each native status code unchanged. The handle written by
 * CreateRawWriter is the first argument of every later call. Unlike the reader providers, this
 * class has no base provider, so its handles come only from here. Scan data goes in as managed
 * float arrays with explicit sizes.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawWriterProvider : IMassLynxRawWriterProvider
    {
        /// <summary>
        /// strPath has no CharSet setting, so it is marshalled with the DllImport default of ANSI.
        /// </summary>
        public int CreateRawWriter(ref IntPtr mlRawWriter, string strPath)
        {
            return createRawWriter(ref mlRawWriter, strPath);
        }

        public int DestroyRawWriter(IntPtr mlRawWriter)
        {
            return destroyRawWriter(mlRawWriter);
        }

        public int AppendRawFunction(IntPtr mlRawWriter, IntPtr mlStats)
        {
            return appendRawFunction(mlRawWriter, mlStats);
        }

        /// <summary>
        /// pStats is passed as a pointer to its first int, so nSize must not exceed its length. The
        /// same holds for nSize against pMasses and pIntensities in the scan appends.
        /// </summary>
        public int AppendRawFunctionWithStats(IntPtr mlRawWriter, IntPtr mlStats,int[] pStats, int nSize)
        {
            return appendRawFunctionWithStats(mlRawWriter, mlStats, pStats, nSize);
        }

        public int AppendRawScan(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT)
        {
            return appendRawScan(mlRawWriter, pMasses, pIntensities, nSize, fRT);
        }

        /// <summary>
        /// Same as AppendRawScan, with an extra stats handle passed through as an opaque pointer.
        /// </summary>
        public int AppendRawScanWithStats(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT, IntPtr mlStats)
        {
            return appendRawScanWithStats(mlRawWriter, pMasses, pIntensities, nSize, fRT, mlStats);
        }

        public int SetRawHeaderItems(IntPtr mlRawWriter, IntPtr headerItems)
        {
            return setRawHeaderItems(mlRawWriter, headerItems);
        }

        /// <summary>
        /// traceDefinition is an opaque native pointer, and size is the only length the native side
        /// gets for times and intensities.
        /// </summary>
        public int AppendRawTrace(IntPtr mlRawWriter, IntPtr traceDefinition, float[] times, float[] intensities, int size)
        {
            return appendRawTrace(mlRawWriter, traceDefinition, times, intensities, size);
        }

        /// <summary>
        /// Closing and destroying are separate calls, and both take the writer handle.
        /// </summary>
        public int CloseRawWriter(IntPtr mlScanWriter)
        {
            return closeRawWriter(mlScanWriter);
        }

        /// <summary>
        /// Takes two arrays with two counts: nSize for the masses and intensities, and scansize for
        /// scans.
        /// </summary>
        public int AppendCDTScan(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, int[] scans,int scansize, float RT)
        {
            return appendCDTScan( mlRawWriter, pMasses, pIntensities, nSize, scans, scansize, RT);
        }


        [DllImport("MassLynxRaw.dll")]
        private static extern int createRawWriter(ref IntPtr mlRawWriter, string strPath);

        [DllImport("MassLynxRaw.dll")]
        private static extern int destroyRawWriter(IntPtr mlRawWriter);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendRawFunction(IntPtr mlRawWriter, IntPtr mlStats);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendRawFunctionWithStats(IntPtr mlRawWriter, IntPtr mlStats, int[] pStats, int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendRawScan(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendRawScanWithStats(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT, IntPtr mlStats);

        [DllImport("MassLynxRaw.dll")]
        private static extern int setRawHeaderItems(IntPtr mlRawWriter, IntPtr headerItems);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendRawTrace(IntPtr mlRawWriter, IntPtr traceDefinition, float[] times, float[] intensities, int size);

        [DllImport("MassLynxRaw.dll")]
        private static extern int closeRawWriter(IntPtr mlScanWriter);

        [DllImport("MassLynxRaw.dll")]
        private static extern int appendCDTScan(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, int[] scans, int scansize, float RT);
    }
}
