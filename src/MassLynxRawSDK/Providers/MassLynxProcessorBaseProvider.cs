/*
 * Forwards processor-handle calls to MassLynxRaw.dll. They create a processor of a given type,
 * destroy it, and point it at its raw data either by an open reader handle or by a file path.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    /// <summary>
    /// Creates and destroys a native processor handle and gives it the raw data to work on.
    /// </summary>
    public class MassLynxProcessorBaseProvider : IMassLynxProcessorBaseProvider
    {
        /// <summary>
        /// callback and pCaller go to the native side as raw pointers, and the new handle comes
        /// back through mlProcessor.
        /// </summary>
        public int CreateRawProcessor(ref IntPtr mlProcessor, int nType, IntPtr callback, IntPtr pCaller)
        {
            return createRawProcessor(ref mlProcessor, nType, callback, pCaller);
        }

        public int DestroyRawProcessor(IntPtr mlProcessor)
        {
            return destroyRawProcessor(mlProcessor);
        }

        public int SetRawReader(IntPtr mlScanProcessor, IntPtr mlRawReader)
        {
            return setRawReader(mlScanProcessor, mlRawReader);
        }

        public int SetRawPath(IntPtr mlScanProcessor, string path)
        {
            return setRawPath(mlScanProcessor, path);
        }

        [DllImport("MassLynxRaw.dll")]
        private static extern int createRawProcessor(ref IntPtr mlProcessor, int nType, IntPtr callback, IntPtr pCaller);

        [DllImport("MassLynxRaw.dll")]
        private static extern int destroyRawProcessor(IntPtr mlProcessor);

        [DllImport("MassLynxRaw.dll")]
        private static extern int setRawReader(IntPtr mlScanProcessor, IntPtr mlRawReader);

        /// <summary>
        /// No CharSet is set here, so the path is marshaled with the DllImport default.
        /// </summary>
        [DllImport("MassLynxRaw.dll")]
        private static extern int setRawPath(IntPtr mlScanProcessor, string path);
    }
}
