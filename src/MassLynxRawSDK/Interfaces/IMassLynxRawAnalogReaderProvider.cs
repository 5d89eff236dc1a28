/*
 * Declares analog channel access on a raw reader: the channel count, each channel's description
 * and units as native strings, and one channel's times and intensities with their count.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxRawAnalogReaderProvider : IMassLynxRawBaseProvider
    {
        int GetChannelCount(IntPtr mlRawReader, ref int channels);
        int GetChannelDesciption(IntPtr mlRawReader, int nWhichChannal, ref IntPtr pDescription);
        int GetChannelUnits(IntPtr mlRawReader, int nWhichChannal, ref IntPtr pUnits);
        int ReadChannel(IntPtr mlRawreader, int nWhichChannel, ref IntPtr pTimes, ref IntPtr pIntensities, ref int nSize);
    }

}
