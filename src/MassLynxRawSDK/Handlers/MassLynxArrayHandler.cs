/*
 * Copies a counted block of native floats, ints or bytes into a new managed array, then, if asked,
 * hands the native pointer to the array provider to be freed. All three overloads share one
 * release step.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Handlers
{
    /// <summary>
    /// Copies native arrays into managed arrays, and on request releases the native array through
    /// the array provider.
    /// </summary>
    internal class MassLynxArrayHandler
    {
        /// <summary>
        /// May be null, in which case Release never frees anything.
        /// </summary>
        private readonly IMassLynxArrayProvider _arrayProvider;

        public MassLynxArrayHandler(IMassLynxArrayProvider arrayProvider)
        {
            _arrayProvider = arrayProvider;
        }

        /// <summary>
        /// Returns nSize whether or not memory was freed. When nSize is 0 the copy is skipped, so a
        /// zero pointer still yields an empty array. A negative nSize fails at the allocation with
        /// an overflow exception.
        /// </summary>
        public int ToArray(ref IntPtr pArray, out float[] array, int nSize, bool bRelease = false)
        {
            array = new float[nSize];
            if (nSize > 0) Marshal.Copy(pArray, array, 0, nSize);
            return Release(ref pArray, nSize, bRelease);
        }

        public int ToArray(ref IntPtr pArray, out int[] array, int nSize, bool bRelease = false)
        {
            array = new int[nSize];
            if (nSize > 0) Marshal.Copy(pArray, array, 0, nSize);
            return Release(ref pArray, nSize, bRelease);
        }

        public int ToArray(ref IntPtr pArray, out byte[] array, int nSize, bool bRelease = false)
        {
            array = new byte[nSize];
            if (nSize > 0) Marshal.Copy(pArray, array, 0, nSize);
            return Release(ref pArray, nSize, bRelease);
        }

        /// <summary>
        /// pArray is passed by ref so the provider can update the caller's pointer. Example: nSize
        /// 3 with bRelease false copies three values and returns 3.
        /// </summary>
        private int Release(ref IntPtr pArray, int nSize, bool bRelease)
        {
            if (bRelease && _arrayProvider != null) _arrayProvider.ReleaseMemory(ref pArray);
            return nSize;
        }
    }
}
