/*
 * Answers metadata queries about an open raw file by forwarding each call to a MassLynxRaw.dll
 * export and returning its status code unchanged. Most methods address data by function index,
 * then by scan, MRM or drift index, and write results into ref parameters. The item methods
 * instead take an item array with its count and an opaque native parameters pointer. Enum values
 * cross the boundary as their integer value, and strings come back as raw native pointers.
 */
using System;
using System.Runtime.InteropServices;
using MassLynxRawSDK.Interfaces;


namespace MassLynxRawSDK.Providers
{
    public class MassLynxRawInfoReaderProvider : MassLynxRawBaseProvider, IMassLynxRawInfoReaderProvider
    {
        /// <summary>
        /// Reports how many functions the file holds; nWhichFunction in the other calls selects
        /// among them.
        /// </summary>
        public int GetFunctionCount(IntPtr mlInfoReader, ref int functions)
        {
            return getFunctionCount(mlInfoReader, ref functions);
        }

        /// <summary>
        /// Scan count is per function, so it must be requested for each function index separately.
        /// </summary>
        public int GetScanCount(IntPtr mlInfoReader, int whichFunction, ref int scans)
        {
            return getScanCount(mlInfoReader, whichFunction, ref scans);
        }

        /// <summary>
        /// A ref bool with no MarshalAs attribute is marshalled as a four-byte Win32 BOOL, so the
        /// native side writes a full int.
        /// </summary>
        public int IsContinuum(IntPtr mlInfoReader, int nWhichFunction, ref bool bContinuum)
        {
            return isContinuum(mlInfoReader, nWhichFunction, ref bContinuum);
        }

        /// <summary>
        /// Takes an MRM index alongside the function index, and a single call writes both lowMass
        /// and highMass.
        /// </summary>
        public int GetAcquisitionMassRange(IntPtr mlInfoReader, int nWhichFunction, int nWhichMRM, ref float lowMass, ref float highMass)
        {

            return getAcquisitionMassRange(mlInfoReader, nWhichFunction, nWhichMRM, ref lowMass, ref highMass);
        }

        public int GetAcquisitionTimeRange(IntPtr mlInfoReader, int nWhichFunction, ref float startTime, ref float endTime)
        {
            return getAcquisitionTimeRange(mlInfoReader, nWhichFunction,  ref startTime,  ref endTime);
        }

        /// <summary>
        /// The enum is filled with the native integer value, which C# accepts even if it matches no
        /// named member.
        /// </summary>
        public int GetFunctionType(IntPtr mlInfoReader, int nWhichFunction, ref MassLynxFunctionType functionType)
        {
            return getFunctionType(mlInfoReader, nWhichFunction, ref functionType);
        }

        /// <summary>
        /// Takes an enum value rather than a function index, and the name comes back as a native
        /// pointer that the caller must convert.
        /// </summary>
        public int GetFunctionTypeString(IntPtr mlInfoReader, MassLynxFunctionType functionType, ref IntPtr pFunctionType)
        {
            return getFunctionTypeString(mlInfoReader,functionType,  ref pFunctionType);
        }

        public int GetIonMode(IntPtr mlInfoReader, int nWhichFunction, ref  MassLynxIonMode ionMode)
        {
            return getIonMode(mlInfoReader, nWhichFunction,  ref ionMode);
        }

        /// <summary>
        /// Has no function index, so the value applies to the whole file behind the reader.
        /// </summary>
        public int GetAcquisitionType(IntPtr mlInfoReader,  ref MassLynxAcquisitionType acquisitionType)
        {
            return getAcquisitionType(mlInfoReader, ref acquisitionType);
        }

        /// <summary>
        /// Mirrors GetFunctionTypeString for ion modes: an enum value goes in and a native string
        /// pointer comes out.
        /// </summary>
        public int GetIonModeString(IntPtr mlInfoReader, MassLynxIonMode ionMode, ref IntPtr pIonMode)
        {
            return getIonModeString( mlInfoReader, ionMode, ref pIonMode);
        }

        /// <summary>
        /// Retention time of one scan within one function, written to pRT as a float.
        /// </summary>
        public int GetRetentionTime(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, ref float pRT)
        {
            return getRetentionTime(mlInfoReader, nWhichFunction,  nWhichScan, ref pRT );
        }

        /// <summary>
        /// Takes only a drift index, with no function or scan index.
        /// </summary>
        public int GetDriftTime(IntPtr mlInfoReader, int nWhichDrift, ref float fDT)
        {
            return getDriftTime(mlInfoReader, nWhichDrift, ref fDT);
        }

        /// <summary>
        /// pItems and nItems name the header items wanted; with no ref outputs, values can only
        /// come back through the parameters pointer, which must refer to a native object the caller
        /// already holds.
        /// </summary>
        public int GetHeaderItemValue(IntPtr mlInfoReader, MassLynxHeaderItem[] pItems, int nItems, IntPtr parameters)
        {
            return getHeaderItemValue(mlInfoReader, pItems, nItems, parameters);
        }

        /// <summary>
        /// Same item-array pattern as the header read, but limited to one scan of one function.
        /// </summary>
        public int GetScanItemValue(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, MassLynxScanItem[] pItems, int nItems, IntPtr parameters)
        {
            return getScanItemValue(mlInfoReader, nWhichFunction, nWhichScan, pItems, nItems, parameters);
        }

        /// <summary>
        /// Takes no function or scan index, only the items themselves.
        /// </summary>
        public int GetScanItemName(IntPtr mlInfoReader, MassLynxScanItem[] pItems, int nItems, IntPtr parameters)
        {
            return getScanItemName(mlInfoReader,pItems, nItems, parameters);
        }

        /// <summary>
        /// Has no item array: only the function index and the parameters pointer go in.
        /// </summary>
        public int GetScanItemsInFunction(IntPtr mlInfoReader, int nWhichFunction, IntPtr parameters)
        {
            return getScanItemsInFunction(mlInfoReader, nWhichFunction, parameters);
        }

        /// <summary>
        /// Like the scan count, the MRM and drift-scan counts below are per function.
        /// </summary>
        public int GetMRMCount(IntPtr mlReader, int nWhichFunction, ref int nMRMs)
        {
            return getMRMCount(mlReader, nWhichFunction, ref nMRMs);
        }

        public int GetDriftScanCount(IntPtr mlReader, int nWhichFunction, ref int nScans)
        {
            return getDriftScanCount(mlReader, nWhichFunction, ref nScans);
        }


        /// <summary>
        /// Imports without a CallingConvention use the platform default, which is StdCall on
        /// Windows, the same as the string imports that state it.
        /// </summary>
        [DllImport("MassLynxRaw.dll")]
        private static extern int getFunctionCount(IntPtr mlInfoReader, ref int nFunction);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getScanCount(IntPtr mlInfoReader, int nWhichFunction, ref int nScans);

        [DllImport("MassLynxRaw.dll")]
        private static extern int isContinuum(IntPtr mlInfoReader, int nWhichFunction, ref bool bContinuum);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getAcquisitionMassRange(IntPtr mlInfoReader, int nWhichFunction, int nWhichMRM, ref float lowMass, ref float highMass);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getAcquisitionTimeRange(IntPtr mlInfoReader, int nWhichFunction, ref float startTime, ref float endTime);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getFunctionType(IntPtr mlInfoReader, int nWhichFunction, ref MassLynxFunctionType functionType);

        [DllImport("MassLynxRaw.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getFunctionTypeString(IntPtr mlInfoReader, MassLynxFunctionType functionType, ref IntPtr pFunctionType);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getIonMode(IntPtr mlInfoReader, int nWhichFunction, ref  MassLynxIonMode ionMode);


        [DllImport("MassLynxRaw.dll")]
        private static extern int getAcquisitionType(IntPtr mlInfoReader,  ref MassLynxAcquisitionType acquisitionType);


        [DllImport("MassLynxRaw.dll",CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getIonModeString(IntPtr mlInfoReader, MassLynxIonMode ionMode, ref IntPtr pIonMode);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getRetentionTime(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, ref float pRT);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getDriftTime(IntPtr mlInfoReader, int nWhichDrift, ref float fDT);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getHeaderItemValue(IntPtr mlInfoReader,  MassLynxHeaderItem[] pItems, int nItems, IntPtr parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getScanItemValue(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, MassLynxScanItem[] pItems, int nItems, IntPtr parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getScanItemName(IntPtr mlInfoReader, MassLynxScanItem[] pItems, int nItems, IntPtr parameters);


        [DllImport("MassLynxRaw.dll")]
        private static extern int getScanItemsInFunction(IntPtr mlInfoReader, int nWhichFunction, IntPtr parameters);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getMRMCount(IntPtr mlReader, int nWhichFunction, ref int nMRMs);

        [DllImport("MassLynxRaw.dll")]
        private static extern int getDriftScanCount(IntPtr mlReader, int nWhichFunction, ref int nScans);
    }
}
