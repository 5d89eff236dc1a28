/*
 * Declares native raw-file writing on a handle from CreateRawWriter. It covers adding functions,
 * optionally with statistics, and appending scans with or without scan statistics. It also covers
 * setting header items, appending traces, and closing and destroying the writer.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxRawWriterProvider
    {
        int CreateRawWriter(ref IntPtr mlRawWriter, string strPath);
        int DestroyRawWriter(IntPtr mlRawWriter);
        int AppendRawFunction(IntPtr mlRawWriter, IntPtr mlStats);
        int AppendRawFunctionWithStats(IntPtr mlRawWriter, IntPtr mlStats, int[] pStats, int nSize);
        int AppendRawScan(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT); /* Append the current scan to the open function */
        int AppendRawScanWithStats(IntPtr mlRawWriter, float[] pMasses, float[] pIntensities, int nSize, float fRT, IntPtr mlStats);
        int SetRawHeaderItems(IntPtr mlRawWriter, IntPtr headerItems);
        int AppendRawTrace(IntPtr mlRawWriter, IntPtr traceDefinition, float[] times, float[] intensities, int size);

        int CloseRawWriter(IntPtr mlScanWriter); /* Close the Scan Writer */
        /// <summary>
        /// Like AppendRawScan, but also takes an integer scan array with its own count.
        /// </summary>
        int AppendCDTScan(IntPtr mlRawWriter, Single[] pMasses, Single[] pIntensities, int nSize, int[] scans, int scansize, float RT); /* Append the current scan to the open function */

    }
}
