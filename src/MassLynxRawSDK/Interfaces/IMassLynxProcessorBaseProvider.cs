/*
 * Declares creating a typed native processor with callback and caller pointers, and feeding it a
 * raw reader or path.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxProcessorBaseProvider
    {
        int CreateRawProcessor(ref IntPtr mlProcessor, int nType, IntPtr callback, IntPtr pCaller);
        int DestroyRawProcessor(IntPtr mlProcessor);

        int SetRawReader(IntPtr mlScanProcessor, IntPtr mlRawReader);
        int SetRawPath(IntPtr mlScanProcessor, string path);
    }
}
