/*
 * Passes parameter-set calls straight through to MassLynxRaw.dll. These create an empty set or one
 * from another set, destroy a set, set or get the string value of an integer key, and list a set's
 * keys. Every method returns the native code unchanged for the caller to check.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Providers
{
    /// <summary>
    /// A native parameter set maps integer keys to string values.
    /// </summary>
    public class MassLynxParametersProvider : IMassLynxParametersProvider
    {
        public int CreateParameters(ref IntPtr mlParameters) => createParameters(ref mlParameters);

        /// <summary>
        /// The source handle is read, and the new handle comes back through mlParameters.
        /// </summary>
        public int CreateParametersFromParameters(IntPtr mlSourceParameters, ref IntPtr mlParameters) => createParametersFromParameters(mlSourceParameters, ref mlParameters);

        public int DestroyParameters(IntPtr mlParameters) => destroyParameters(mlParameters);

        public int SetParameterValue(IntPtr mlParameters, int key, string value) => setParameterValue(mlParameters, key, value);

        /// <summary>
        /// The value comes back as a raw pointer in pValue rather than as a managed string.
        /// </summary>
        public int GetParameterValue(IntPtr mlParameters, int key, ref IntPtr pValue) => getParameterValue(mlParameters, key, ref pValue);

        /// <summary>
        /// The native call hands back a pointer to the keys in pKeys and their count in size.
        /// </summary>
        public int GetParameterKeys(IntPtr mlInfoReader, ref IntPtr pKeys, ref int size) => getParameterKeys(mlInfoReader, ref pKeys, ref size);

        [DllImport("MassLynxRaw.dll")]
        private static extern int createParameters(ref IntPtr mlParameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int createParametersFromParameters(IntPtr mlSourceParameters, ref IntPtr mlParameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int destroyParameters(IntPtr mlParameters);

        /// <summary>
        /// Ansi marshaling sends value as a narrow string.
        /// </summary>
        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi)]
        private static extern int setParameterValue(IntPtr mlParameters, int key, string value);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getParameterValue(IntPtr mlParameters, int key, ref IntPtr pValue);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getParameterKeys(IntPtr mlParameters, ref IntPtr pKeys, ref int size);
    }
}
