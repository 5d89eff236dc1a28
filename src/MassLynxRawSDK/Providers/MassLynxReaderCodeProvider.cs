/*
 * Turns a native status code into a message string pointer and frees native strings, both through
 * MassLynxRaw.dll.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxReaderCodeProvider : IMassLynxCodeProvider
    {
        public int GetErrorMessage(int code, ref IntPtr pErrorMessage)
        {
           return getErrorMessage(code, ref pErrorMessage);
        }

        /// <summary>
        /// pString goes to the native call by value, so the caller's variable keeps the released
        /// address.
        /// </summary>
        public int ReleaseMemory(ref IntPtr pString)
        {
            return releaseMemory(pString);
        }

        [DllImport("MassLynxRaw.dll")]
        private static extern int getErrorMessage( [In] int nCode, ref IntPtr pErrorMessage);

        [DllImport("MassLynxRaw.dll")]
        private static extern int releaseMemory([In] IntPtr pString);
    }
}
