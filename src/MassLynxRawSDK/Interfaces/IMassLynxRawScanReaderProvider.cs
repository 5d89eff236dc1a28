using System;

namespace MassLynxRawSDK.Interfaces
{
    /// <summary>
    /// Returned arrays are native memory, and every array from one call has the length in nSize.
    /// </summary>
    public interface IMassLynxRawScanReaderProvider : IMassLynxRawBaseProvider
    {
        int ReadScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize); /* Returns pointer to array of masses, array of intensities and the size of the retrieved array */
        int ReadScanFlags(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize); /* Returns pointer to array of masses, array of intensities, array of flags and the size of the retrieved array */
        int ReadDriftScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize); /* Returns pointer to array of masses, array of intensities and the size of the retrieved array */
        /// <summary>
        /// Product masses have their own count, nProductSize, apart from nSize.
        /// </summary>
        int ReadDaughterScan(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMasses, ref IntPtr pIntensities, ref IntPtr pProductMasses, ref int nSize, ref int nProductSize);

        /// <summary>
        /// Returns indices into the drift mass scale instead of masses.
        /// </summary>
        int ReadDriftScanIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref int nSize);
        int ReadDriftScanFlagsIndex(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, int nWhichDrift, ref IntPtr pMassIndeces, ref IntPtr pIntensities, ref IntPtr pFlags, ref int nSize);

        /// <summary>
        /// startIndex is the offset of the scale that the indices refer to.
        /// </summary>
        int GetDriftMassScale(IntPtr mlRawScanreader, int nWhichFunction, int nWhichScan, ref IntPtr pMassScale, ref int nSize, ref int startIndex);
        /// <summary>
        /// Gives the largest drift scan size in a function, so one buffer can be sized for all of
        /// its scans.
        /// </summary>
        int GetDriftMaxSize(IntPtr mlRawScanreader, int nWhichFunction, ref int nSize);
    }
}
