/*
 * Forwards analog-channel queries to native MassLynxRaw.dll exports and returns each native status
 * code unchanged. Every method takes a reader handle, which the inherited base-provider create
 * calls produce. Results come back through ref parameters rather than return values.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;


namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawAnalogReaderProvider : MassLynxRawBaseProvider, IMassLynxRawAnalogReaderProvider
    {
        public int GetChannelCount(IntPtr mlRawReader, ref int channels)
        {
            return getChannelCount( mlRawReader,  ref channels);
        }

        /// <summary>
        /// The description arrives as a native pointer rather than a managed string, so the caller
        /// must convert it itself.
        /// </summary>
        public int GetChannelDesciption(IntPtr mlRawReader, int nWhichChannal, ref IntPtr pDescription)
        {
            return getChannelDesciption( mlRawReader, nWhichChannal, ref pDescription);
        }

        public int GetChannelUnits(IntPtr mlRawReader, int nWhichChannal, ref IntPtr pUnits)
        {
            return getChannelUnits( mlRawReader, nWhichChannal,  ref pUnits);
        }

        /// <summary>
        /// Times and intensities come back as two separate native pointers, with nSize carrying the
        /// length the native call reports.
        /// </summary>
        public int ReadChannel(IntPtr mlRawreader, int nWhichChannel, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nSize)
        {
            return readChannel(mlRawreader, nWhichChannel,  ref pTimes,  ref pIntensities, ref nSize);
        }


        [DllImport("MassLynxRaw.dll")]
        private static extern int getChannelCount(IntPtr mlRawReader, ref int nChannels);

        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getChannelDesciption(IntPtr mlRawReader, int nWhichChannal,  ref IntPtr pDescription);

        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getChannelUnits(IntPtr mlRawReader, int nWhichChannal, ref IntPtr pUnits);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readChannel(IntPtr mlRawreader, int nWhichChannel, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nSize);



    }
}
