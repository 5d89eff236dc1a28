using System;

namespace MassLynxRawSDK.Interfaces
{
    /// <summary>
    /// Every method returns a native code; strings come back as native pointers that must be
    /// released.
    /// </summary>
    public interface IMassLynxRawInfoReaderProvider : IMassLynxRawBaseProvider
    {

        int GetFunctionCount(IntPtr mlInfoReader, ref int nFunction); /* Caclulates number of functions in raw data file */
        int GetScanCount(IntPtr mlInfoReader, int whichFunction, ref int scans); /* Calculates number of scans in function in raw data file */
        /// <summary>
        /// bContinuum is a Boolean, whereas other flags in these interfaces are passed as int.
        /// </summary>
        int IsContinuum(IntPtr mlInfoReader, int nWhichFunction, ref Boolean bContinuum); /* Determines if function data is in continuum */
        /// <summary>
        /// nWhichMRM picks one MRM transition within the function.
        /// </summary>
        int GetAcquisitionMassRange(IntPtr mlInfoReader, int nWhichFunction, int nWhichMRM, ref float lowMass, ref float highMass); /* Function acquisition mass range */
        int GetAcquisitionTimeRange(IntPtr mlInfoReader, int nWhichFunction, ref float startTime, ref float endTime);  /* Function acquisition retention time range */

        int GetFunctionType(IntPtr mlInfoReader, int nWhichFunction, ref MassLynxFunctionType functionType); /* Function acquisition type (MS, TOF, PSD, etc) */
        /// <summary>
        /// Takes a function type value rather than an index and returns its display text.
        /// </summary>
        int GetFunctionTypeString(IntPtr mlInfoReader, MassLynxFunctionType functionType, ref IntPtr pFunctionType); /* Human readable function acquisition type (MS, TOF, PSD, etc) */

        int GetIonMode(IntPtr mlInfoReader, int nWhichFunction, ref MassLynxIonMode ionMode); /* Method Ion Mode */
        int GetAcquisitionType(IntPtr mlInfoReader, ref MassLynxAcquisitionType acquisitionType);
        int GetIonModeString(IntPtr mlInfoReader, MassLynxIonMode ionMode, ref IntPtr pIonMode); /* Human readable ion mode */

        int GetRetentionTime(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, ref float pRT);  /* Scan retention time for function (index) and scan index */
        /// <summary>
        /// Drift time is looked up by drift index only, with no function or scan argument.
        /// </summary>
        int GetDriftTime(IntPtr mlInfoReader, int nWhichDrift, ref float fDT);

        /// <summary>
        /// pItems and nItems must agree, and the results are written into the parameters handle.
        /// </summary>
        int GetHeaderItemValue(IntPtr mlInfoReader, MassLynxHeaderItem[] pItems, int nItems, IntPtr parameters);
        /// <summary>
        /// Values are read for one scan of one function and written into the parameters handle.
        /// </summary>
        int GetScanItemValue(IntPtr mlInfoReader, int nWhichFunction, int nWhichScan, MassLynxScanItem[] pItems, int nItems, IntPtr parameters);
        int GetScanItemName(IntPtr mlInfoReader, MassLynxScanItem[] pItems, int nItems, IntPtr parameters);
        int GetScanItemsInFunction(IntPtr mlInfoReader, int nWhichFunction, IntPtr parameters);
        int GetMRMCount(IntPtr mlReader, int nWhichFunction, ref int nMRMs);
        int GetDriftScanCount(IntPtr mlReader, int nWhichFunction, ref int nScans);
    }
}
