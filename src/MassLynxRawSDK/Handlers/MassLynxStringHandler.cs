using System;
using System.Runtime.InteropServices;

namespace MassLynxRawSDK.Handlers
{
    /// <summary>
    /// Copies native ANSI strings into managed strings; the native side keeps ownership.
    /// </summary>
    internal class MassLynxStringHandler
    {
        public string ToString(ref IntPtr pString)
        {
            return pString == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(pString);
        }
    }
}
