using System;

namespace MassLynxRawSDK.Interfaces
{
    /// <summary>
    /// Every method returns a native code; values come back through ref arguments or a parameters
    /// handle.
    /// </summary>
    internal interface IMassLynxLockMassProcessorProvider : IMassLynxProcessorBaseProvider
    {
        int SetLockMassParameters(IntPtr mlLockMassProcessor, IntPtr parameters);
        int GetLockMassParameters(IntPtr mlLockMassProcessor, IntPtr parameters);

        /// <summary>
        /// bCorrected is a bool here, while IsLockMassCorrected and CanLockMassCorrect report
        /// through int.
        /// </summary>
        int LockMassCorrect(IntPtr mlLockMassProcessor, ref bool bCorrected); /* Apply Lock Mass correction */
        int RemoveLockMassCorrection(IntPtr mlLockMassProcessor); /* Remove any lock mass corrections */
        int IsLockMassCorrected(IntPtr mlLockMassProcessor, ref int bCorrected); /* Determine if scans have been lock mass corrected */
        int CanLockMassCorrect(IntPtr mlLockMassProcessor, ref int canCorrect); /* Is lock mass correction possible */
        int GetLockMassValuesParams(IntPtr mlLockMassProcessor, IntPtr parameters);
        /// <summary>
        /// Gain is looked up for one retention time, not for one scan.
        /// </summary>
        int GetLockMassCorrection(IntPtr mlLockMassProcessor, float retentionTime, ref float gain); /* Get the lock mass gain factor for the retention time provided */
        int GetLockMassCandidates(IntPtr mlLockMassProcessor, ref IntPtr pMasses, ref IntPtr pIntensities, ref int nSize);//Old redundent interface [LMC]
    }
}
