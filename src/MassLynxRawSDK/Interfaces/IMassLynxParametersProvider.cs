/*
 * Declares handle-based parameter sets: create, copy from another set, destroy, set string values
 * by integer key, read values back as native pointers and list the keys.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    public interface IMassLynxParametersProvider
    {
        int CreateParameters(ref IntPtr mlParameters);
        int CreateParametersFromParameters(IntPtr mlSourceParameters, ref IntPtr mlParameters);
        int DestroyParameters(IntPtr mlParameters);

        int SetParameterValue(IntPtr mlParameters, int key, string value);
        int GetParameterValue(IntPtr mlParameters, int key, ref IntPtr pValue);
        int GetParameterKeys(IntPtr mlInfoReader, ref IntPtr pKeys, ref int size);
    }
}
