/*
 * Declares chromatogram reads on a raw reader. Each returns native time and intensity arrays and
 * the point count through ref parameters.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxRawChromatogramReaderProvider : IMassLynxRawBaseProvider
    {
        int ReadTICChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize);
        int ReadBPIChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize);
        /// <summary>
        /// Takes a mass list with its count, a mass window and a daughters switch.
        /// </summary>
        int ReadMassChromatograms(IntPtr mlReader, int nWhichFunction, float[] whichMasses, int numberOfMasses, ref IntPtr pTimes, ref IntPtr pIntensities, float massWindow, bool bDaughters, ref int nScans);
        int ReadMRMChromatograms(IntPtr mlReader, int nWhichFunction, int[] whichMRMs, int numberOfMRMs, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScans);
        /// <summary>
        /// Reads one trace for a precursor and product mass pair, each with its own tolerance.
        /// </summary>
        int ReadSonarMassChromatogram(IntPtr mlReader, int nWhichFunction, float fPrecursorMass, float fMass, ref IntPtr pTimes, ref IntPtr pIntensities, float fPrecursorTolerance, float fMassTolerance, ref int nScans);
    }
}
