/*
 * Builds a native sample list through MassLynxRaw.dll, returning each native status code
 * unchanged. The handle written by CreateSampleList is the first argument to the other calls,
 * which add rows, render the list as a string and destroy it.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    public class MassLynxSampleListProvider : IMassLynxSampleListProvider
    {
        public int CreateSampleList(ref IntPtr mlSampleList)
        {
            return createSampleList(ref mlSampleList);
        }

        public int DestroySampleList(IntPtr mlSampleList)
        {
            return destroySampleList(mlSampleList);
        }

        /// <summary>
        /// mlParameters is an opaque native pointer, and the row's values come from whatever object
        /// it refers to.
        /// </summary>
        public int AddSampleListRow(IntPtr mlSampleList, IntPtr mlParameters)
        {
            return addSampleListRow(mlSampleList, mlParameters);
        }

        /// <summary>
        /// Writes a native string pointer into value rather than returning a managed string.
        /// </summary>
        public int SampleListToString(IntPtr mlSampleList, ref IntPtr value)
        {
            return sampleListToString(mlSampleList,ref value);
        }


        [DllImport("MassLynxRaw.dll")]
        private static extern int createSampleList(ref IntPtr mlSampleList);

        [DllImport("MassLynxRaw.dll")]
        private static extern int destroySampleList(IntPtr mlSampleList);

        [DllImport("MassLynxRaw.dll")]
        private static extern int addSampleListRow(IntPtr mlSampleList, IntPtr mlParameters);

        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int sampleListToString(IntPtr mlSampleList,ref IntPtr value);
    }
}
