/*
 * Declares building a native sample list row by row from parameter handles and reading it out as a
 * native string.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxSampleListProvider
    {
        int CreateSampleList(ref IntPtr mlSampleList);
        int DestroySampleList(IntPtr mlSampleList);

        int AddSampleListRow(IntPtr mlSampleList, IntPtr mlParameters);
        int SampleListToString(IntPtr mlSampleList, ref IntPtr value);
    }
}
