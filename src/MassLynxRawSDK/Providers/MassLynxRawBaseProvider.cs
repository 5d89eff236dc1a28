/*
 * Creates and destroys native MassLynxRaw reader handles, which the derived providers then take as
 * the first argument of their calls. A handle comes from either a file path or an existing reader,
 * with an nType value passed through unchanged. DestroyRawReader ends the handle's use.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;


namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawBaseProvider : IMassLynxRawBaseProvider
    {
        public int CreateRawReaderFromPath(String path, ref IntPtr mlReader, int nType)
        {
           return createRawReaderFromPath(path,ref mlReader, nType);
        }

        public int CreateRawReaderFromReader(IntPtr mlSourceRawReader, ref IntPtr mlRawReader, int nType)
        {
            return createRawReaderFromReader(mlSourceRawReader, ref mlRawReader, nType);
        }

        /// <summary>
        /// Returns nothing, so a failed release cannot be detected here.
        /// </summary>
        public void DestroyRawReader(IntPtr reader)
        {
            destroyRawReader(reader);
        }

        [DllImport("MassLynxRaw.dll")]
        private static extern int createRawReaderFromPath(string path, ref IntPtr mlReader, [In] int nType);

        [DllImport("MassLynxRaw.dll")]
        private static extern int createRawReaderFromReader(IntPtr mlSourceRawReader, ref IntPtr mlRawReader,
            [In] int nType);

        [DllImport("MassLynxRaw.dll")]
        private static extern void destroyRawReader(IntPtr mlReader);
    }
}
