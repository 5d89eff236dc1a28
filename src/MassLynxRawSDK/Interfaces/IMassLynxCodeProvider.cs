/*
 * Declares native error-text lookup by code and release of that text.
 */
using System;

namespace MassLynxRawSDK.Interfaces
{
    internal interface IMassLynxCodeProvider
    {
        int GetErrorMessage(int code, ref IntPtr pErrorMessage);
        int ReleaseMemory(ref IntPtr pString);
    }
}
