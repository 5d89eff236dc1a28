/*
 * Declares acquisition calls on a handle from CreateAcquisition: sample-list status lookup, reads
 * of AutoLynx settings and current-sample data into a parameters handle, and callback monitoring.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    internal interface IMassLynxAcquisitionProvider
    {
        int CreateAcquisition(ref IntPtr mlAcquisition);
        int DestroyAcquisition(IntPtr mlAcquisition);

        int GetSampleListStatus(IntPtr mlAcquisition, string name, ref int status);
        int GetAutoLynxSettings(IntPtr mlAcquisition, IntPtr parameters);

        int MonitorCurrentSample(IntPtr mlAcquisition, MassLynxAcquisition.CallbackDelegate callbackDelegate, MassLynxAcquisition self);
        int ReadCurrentSample(IntPtr mlAcquisition, IntPtr parameters);
    }
}
