/*
 * Wraps the native acquisition calls of MassLynxRaw.dll behind IMassLynxAcquisitionProvider, and
 * most methods pass their handle and arguments straight through and return the native code. Only
 * MonitorCurrentSample adds logic: it keeps the callback in a field and tells the native side just
 * whether monitoring is on.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    /// <summary>
    /// AutoLynx acquisition status. The native side is told only whether monitoring is on; the
    /// callback stays on the managed side.
    /// </summary>
    internal class MassLynxAcquisitionProvider : IMassLynxAcquisitionProvider
    {
        /// <summary>
        /// Last callback given to MonitorCurrentSample; a call with null replaces it with null.
        /// </summary>
        private MassLynxAcquisition.CallbackDelegate _callback;

        /// <summary>
        /// The ref lets the native call hand back the new acquisition handle.
        /// </summary>
        public int CreateAcquisition(ref IntPtr mlAcquisition) => createAcquisition(ref mlAcquisition);

        public int DestroyAcquisition(IntPtr mlAcquisition) => destroyAcquisition(mlAcquisition);

        public int GetSampleListStatus(IntPtr mlAcquisition, string name, ref int status) => getSampleListStatus(mlAcquisition, name, ref status);

        public int GetAutoLynxSettings(IntPtr mlAcquisition, IntPtr parameters) => getAutoLynxSettings(mlAcquisition, parameters);

        public int MonitorCurrentSample(IntPtr mlAcquisition, MassLynxAcquisition.CallbackDelegate callbackDelegate, MassLynxAcquisition self)
        {
            _callback = callbackDelegate;
            // A non-null delegate sends 1 and null sends 0; the delegate itself is not passed to
            // the native call.
            return monitorCurrentSample(mlAcquisition, callbackDelegate != null ? 1 : 0);
        }

        public int ReadCurrentSample(IntPtr mlAcquisition, IntPtr parameters) => readCurrentSample(mlAcquisition, parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int createAcquisition(ref IntPtr mlAcquisition);

        [DllImport("MassLynxRaw.dll")]
        private static extern int destroyAcquisition(IntPtr mlAcquisition);

        /// <summary>
        /// CharSet.Ansi marshals the sample-list name as a narrow ANSI string.
        /// </summary>
        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi)]
        private static extern int getSampleListStatus(IntPtr mlAcquisition, string name, ref int status);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getAutoLynxSettings(IntPtr mlAcquisition, IntPtr parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int monitorCurrentSample(IntPtr mlAcquisition, int enable);

        [DllImport("MassLynxRaw.dll")]
        private static extern int readCurrentSample(IntPtr mlAcquisition, IntPtr parameters);
    }
}
