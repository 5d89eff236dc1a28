/*
 * Reads spectra from an open native reader, with one thin wrapper per MassLynxRaw.dll export
 * returning the native status code. Scans are addressed by function and scan index, and drift
 * reads add a drift index. Results come back as native pointers plus element counts in ref
 * parameters. The index variants return mass indices instead of masses.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawScanReaderProvider : MassLynxRawBaseProvider, IMassLynxRawScanReaderProvider
    {

        public int ReadScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities,ref int nSize)
        {
            return readScan(mlRawScanreader, nWhichFunction,nWhichScan, ref pMasses, ref pIntensities, ref nSize);
        }

        /// <summary>
        /// Adds a third pointer for flags, while nSize is still the only count returned.
        /// </summary>
        public int ReadScanFlags(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize)
        {
            return readScanFlags(mlRawScanreader, nWhichFunction, nWhichScan, ref pMasses, ref pIntensities, ref pFlags, ref nSize);
        }

        /// <summary>
        /// Selects one drift position within the scan through nWhichDrift.
        /// </summary>
        public int ReadDriftScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize)
        {
            return readDriftScan(mlRawScanreader, nWhichFunction, nWhichScan, nWhichDrift, ref pMasses, ref pIntensities,ref nSize);
        }

        /// <summary>
        /// Returns two counts, nSize and nProductSize, because product masses come back in a buffer
        /// separate from the masses and intensities.
        /// </summary>
        public int ReadDaughterScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pProductMasses, ref int nSize, ref int nProductSize)
        {
            return readDaughterScan(mlRawScanreader, nWhichFunction, nWhichScan, ref pMasses, ref pIntensities, ref pProductMasses, ref nSize, ref nProductSize);
        }

        /// <summary>
        /// Returns mass indices rather than masses for one drift position; this pointer is the only
        /// difference from ReadDriftScan.
        /// </summary>
        public int ReadDriftScanIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref int nSize)
        {
            return readDriftScanIndex(mlRawScanreader, nWhichFunction, nWhichScan, nWhichDrift, ref pMassIndeces, ref pIntensities, ref nSize);
        }

        /// <summary>
        /// The index variant with a flags pointer added, mirroring ReadScanFlags.
        /// </summary>
        public int ReadDriftScanFlagsIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize)
        {
            return readDriftScanFlagsIndex(mlRawScanreader, nWhichFunction, nWhichScan, nWhichDrift, ref pMassIndeces, ref pIntensities, ref pFlags, ref nSize);
        }

        /// <summary>
        /// Has three outputs for one scan of one function: the mass-scale pointer, its length in
        /// nSize and a startIndex.
        /// </summary>
        public int GetDriftMassScale(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMassScale, ref int nSize, ref int startIndex)
        {

            return getDriftMassScale(mlRawScanreader, nWhichFunction, nWhichScan, ref pMassScale, ref nSize, ref startIndex);
        }

        /// <summary>
        /// A function-level size with no scan index, written to nSize.
        /// </summary>
        public int GetDriftMaxSize(IntPtr mlRawScanreader, int nWhichFunction, ref int nSize)
        {

            return getDriftMaxSize(mlRawScanreader, nWhichFunction, ref nSize);
        }


        /// <summary>
        /// All imports here use the default calling convention and marshalling, and every ref
        /// IntPtr comes back as a bare address with no length attached.
        /// </summary>
        [DllImport("MassLynxRaw.dll")]
        private static extern int readScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readScanFlags(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readDriftScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readDaughterScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pProductMasses, ref int nSize, ref int nProductSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readDriftScanIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readDriftScanFlagsIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getDriftMassScale(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMassScale, ref int nSize, ref int startIndex);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getDriftMaxSize(IntPtr mlRawScanreader, int nWhichFunction,  ref int nSize);
    }
}
