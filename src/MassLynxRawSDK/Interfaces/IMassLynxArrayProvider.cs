using System;

namespace MassLynxRawSDK.Interfaces
{
    /// <summary>
    /// Interface for array wrapper functions provided by MassLynx SDK.
    /// </summary>
    public interface IMassLynxArrayProvider
    {
        /// <summary>
        /// Release memory allocated by the MassLynx SDK to store an array.
        /// </summary>
        /// <param name="pString">Reference pointer.</param>
        int ReleaseMemory(ref IntPtr pString);
    }
}
