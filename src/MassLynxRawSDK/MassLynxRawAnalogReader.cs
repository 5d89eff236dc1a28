/*
 * Reads the analog channels of a raw file: how many there are, each channel's description and
 * units, and a channel's time and intensity trace. Each call passes the handle from GetReader to
 * the native provider and hands the return code to CheckReturnCode. It then converts the native
 * outputs with ToString or ToArray.
 */
using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Reads the analog channels (traces) of a raw file.
    /// </summary>
    public class MassLynxRawAnalogReader : MassLynxRawBase
    {
        public MassLynxRawAnalogReader(string path) : base(path, MassLynxBaseType.analog, new MassLynxRawAnalogReaderProvider()) { }

        /// <summary>
        /// Takes an existing reader instead of a path. The analog provider is created new in both
        /// constructors.
        /// </summary>
        public MassLynxRawAnalogReader(MassLynxRawBase mlRawReader) : base(mlRawReader, MassLynxBaseType.analog, new MassLynxRawAnalogReaderProvider()) { }

        /// <summary>
        /// Casts the base's provider field, which holds the analog provider that each constructor
        /// passes in.
        /// </summary>
        private IMassLynxRawAnalogReaderProvider Provider => (IMassLynxRawAnalogReaderProvider)_massLynxRawBaseProvider;

        public int GetChannelCount()
        {
            var n = 0;
            CheckReturnCode(Provider.GetChannelCount(GetReader(), ref n));
            return n;
        }

        public string GetChannelDescription(int nWhichChannel)
        {
            var p = IntPtr.Zero;
            CheckReturnCode(Provider.GetChannelDesciption(GetReader(), nWhichChannel, ref p));
            return ToString(ref p);
        }

        public string GetChannelUnits(int nWhichChannel)
        {
            var p = IntPtr.Zero;
            CheckReturnCode(Provider.GetChannelUnits(GetReader(), nWhichChannel, ref p));
            return ToString(ref p);
        }

        /// <summary>
        /// times and intensities are replaced, not filled in place. Both copies use the one nSize
        /// set by the native call, so index i of times pairs with index i of intensities.
        /// </summary>
        public void ReadChannel(int nWhichChannel, ref float[] times, ref float[] intensities)
        {
            IntPtr pTimes = IntPtr.Zero, pIntensities = IntPtr.Zero;
            var nSize = 0;
            CheckReturnCode(Provider.ReadChannel(GetReader(), nWhichChannel, ref pTimes, ref pIntensities, ref nSize));
            ToArray(ref pTimes, out times, nSize);
            ToArray(ref pIntensities, out intensities, nSize);
        }
    }
}
