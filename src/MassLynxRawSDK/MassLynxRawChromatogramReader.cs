/*
 * Reads chromatograms of one function: total ion current, base peak, a single mass and a single
 * MRM transition. Every method takes the same steps. It calls the native provider with the handle
 * from GetReader and passes the return code to CheckReturnCode. It then copies the time and
 * intensity buffers into managed arrays of the size the provider reported.
 */
using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Reads TIC, BPI, mass and MRM chromatograms of one function.
    /// </summary>
    public class MassLynxRawChromatogramReader : MassLynxRawBase
    {
        public MassLynxRawChromatogramReader(string path) : base(path, MassLynxBaseType.chrom, new MassLynxRawChromatogramReaderProvider()) { }

        public MassLynxRawChromatogramReader(MassLynxRawBase mlRawReader) : base(mlRawReader, MassLynxBaseType.chrom, new MassLynxRawChromatogramReaderProvider()) { }

        /// <summary>
        /// Casts the base's provider field to the chromatogram provider that both constructors
        /// supply.
        /// </summary>
        private IMassLynxRawChromatogramReaderProvider Provider => (IMassLynxRawChromatogramReaderProvider)_massLynxRawBaseProvider;

        public void ReadTICChromatogram(int nWhichFunction, ref float[] times, ref float[] intensities)
        {
            IntPtr pTimes = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            // nSize starts at 0 and is set by the native call. Both arrays are copied with it, so
            // they come back the same length.
            CheckReturnCode(Provider.ReadTICChromatogram(GetReader(), nWhichFunction, ref pTimes, ref pIntensities, ref nSize));
            ToArray(ref pTimes, out times, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }

        public void ReadBPIChromatogram(int nWhichFunction, ref float[] times, ref float[] intensities)
        {
            IntPtr pTimes = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            CheckReturnCode(Provider.ReadBPIChromatogram(GetReader(), nWhichFunction, ref pTimes, ref pIntensities, ref nSize));
            ToArray(ref pTimes, out times, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }

        /// <summary>
        /// The provider takes a list of masses, so the single mass goes in as a one-element array
        /// with count 1. massWindow and bDaughters are passed through unchanged.
        /// </summary>
        public void ReadMassChromatogram(int nWhichFunction, float mass, ref float[] times, ref float[] intensities, float massWindow, bool bDaughters)
        {
            IntPtr pTimes = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            CheckReturnCode(Provider.ReadMassChromatograms(GetReader(), nWhichFunction, new[] { mass }, 1, ref pTimes, ref pIntensities, massWindow, bDaughters, ref nSize));
            ToArray(ref pTimes, out times, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }

        /// <summary>
        /// As with the mass case, the one MRM index is sent as a one-element array with count 1,
        /// giving one time and intensity trace back.
        /// </summary>
        public void ReadMRMChromatogram(int nWhichFunction, int nWhichMRM, ref float[] times, ref float[] intensities)
        {
            IntPtr pTimes = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            CheckReturnCode(Provider.ReadMRMChromatograms(GetReader(), nWhichFunction, new[] { nWhichMRM }, 1, ref pTimes, ref pIntensities, ref nSize));
            ToArray(ref pTimes, out times, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }
    }
}
