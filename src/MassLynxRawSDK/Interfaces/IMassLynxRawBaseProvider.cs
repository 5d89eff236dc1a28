/*
 * Declares creating a typed native raw reader from a path or from another reader, and destroying
 * it.
 */
using System;
namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxRawBaseProvider
    {
        int CreateRawReaderFromPath(String path, ref IntPtr mlReader, int nType);
        int CreateRawReaderFromReader(IntPtr mlSourceRawReader, ref IntPtr mlRawReader, int nType);
        void DestroyRawReader(IntPtr mlReader);
    }
}
