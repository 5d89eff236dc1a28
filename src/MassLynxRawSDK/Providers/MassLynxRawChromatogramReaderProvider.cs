/*
 * Reads chromatograms from an open native reader, with one wrapper per MassLynxRaw.dll export,
 * each returning the native status code as is. Results come back through ref parameters as a times
 * pointer, an intensities pointer and a point count. Inputs such as mass lists travel as managed
 * arrays that the marshaller passes to native code.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawChromatogramReaderProvider : MassLynxRawBaseProvider, IMassLynxRawChromatogramReaderProvider
    {

        /// <summary>
        /// Selects one function by index and reports the length in nScanSize, the same out-pointer
        /// pattern as the BPI read below.
        /// </summary>
        public int ReadTICChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize)
        {
            return readTICChromatogram(mlRawReader, nWhichFunction, ref pTimes, ref pIntensities, ref nScanSize);
        }

        public int ReadBPIChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize)
        {
            return readBPIChromatogram(mlRawReader, nWhichFunction, ref pTimes, ref pIntensities, ref nScanSize);
        }

        /// <summary>
        /// whichMasses is passed as a pointer to its first float, so numberOfMasses is the only
        /// length the native side sees and must not exceed the array's length. A bool with no
        /// MarshalAs attribute is marshalled as a four-byte Win32 BOOL.
        /// </summary>
        public int ReadMassChromatograms(IntPtr mlReader, int nWhichFunction, float[] whichMasses, int numberOfMasses, ref IntPtr pTimes, ref IntPtr pIntensities, float massWindow, bool bDaughters, ref int nScans)
        {
            return readMassChromatograms(mlReader,nWhichFunction, whichMasses, numberOfMasses, ref pTimes, ref pIntensities, massWindow, bDaughters,ref nScans);
        }

        /// <summary>
        /// Works like the mass read, but selects by integer index from whichMRMs, with numberOfMRMs
        /// as the count the native side uses.
        /// </summary>
        public int ReadMRMChromatograms(IntPtr mlReader, int nWhichFunction, int[] whichMRMs, int numberOfMRMs, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScans)
        {
            return readMRMChromatograms(mlReader,nWhichFunction,whichMRMs, numberOfMRMs, ref pTimes, ref pIntensities, ref nScans);
        }

        /// <summary>
        /// Takes a single precursor and mass pair, each with its own tolerance, instead of an
        /// array.
        /// </summary>
        public int ReadSonarMassChromatogram(IntPtr mlReader, int nWhichFunction, float fPrecursorMass, float fMass, ref IntPtr pTimes, ref IntPtr pIntensities, float fPrecursorTolerance, float fMassTolerance, ref int nScans)
        {
            return readSonarMassChromatogram(mlReader, nWhichFunction, fPrecursorMass, fMass, ref pTimes, ref pIntensities, fPrecursorTolerance, fMassTolerance, ref nScans);
        }


        [DllImport("MassLynxRaw.dll")]
        private static extern int readTICChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readBPIChromatogram(IntPtr mlRawReader, int nWhichFunction, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScanSize);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readMassChromatograms(IntPtr mlReader, int nWhichFunction, float[] whichMasses, int numberOfMasses, ref IntPtr pTimes, ref IntPtr pIntensities, float massWindow, bool bDaughters, ref int nScans);


        [DllImport("MassLynxRaw.dll")]
        private static extern int readMRMChromatograms(IntPtr mlReader, int nWhichFunction, int[] whichMRMs, int numberOfMRMs, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nScans);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readSonarMassChromatogram(IntPtr mlReader, int nWhichFunction, float fPrecursorMass, float fMass, ref IntPtr pTimes, ref IntPtr pIntensities, float fPrecursorTolerance, float fMassTolerance, ref int nScans);


    }
}
