/*
 * Queries file-level and per-function metadata of a raw file. This covers function and scan
 * counts, MRM counts, function type and ion mode with their text names, acquisition type, mass and
 * time ranges, per-scan item values and retention times. Each getter seeds a local with a default
 * (0, false or an UNINITIALISED enum value) and passes it by ref to the provider with the handle
 * from GetReader. It then checks the return code and returns what the provider wrote.
 */
using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Reads file and function information of a raw file.
    /// </summary>
    public class MassLynxRawInfoReader : MassLynxRawBase
    {
        public MassLynxRawInfoReader(string path) : base(path, MassLynxBaseType.info, new MassLynxRawInfoReaderProvider()) { }

        public MassLynxRawInfoReader(MassLynxRawBase mlRawReader) : base(mlRawReader, MassLynxBaseType.info, new MassLynxRawInfoReaderProvider()) { }

        private IMassLynxRawInfoReaderProvider Provider => (IMassLynxRawInfoReaderProvider)_massLynxRawBaseProvider;

        public int GetFunctionCount()
        {
            var n = 0;
            CheckReturnCode(Provider.GetFunctionCount(GetReader(), ref n));
            return n;
        }

        public int GetScansInFunction(int nWhichFunction)
        {
            var n = 0;
            CheckReturnCode(Provider.GetScanCount(GetReader(), nWhichFunction, ref n));
            return n;
        }

        public int GetMRMCount(int nWhichFunction)
        {
            var n = 0;
            CheckReturnCode(Provider.GetMRMCount(GetReader(), nWhichFunction, ref n));
            return n;
        }

        public bool IsContinuum(int nWhichFunction)
        {
            var b = false;
            CheckReturnCode(Provider.IsContinuum(GetReader(), nWhichFunction, ref b));
            return b;
        }

        public MassLynxFunctionType GetFunctionType(int nWhichFunction)
        {
            var t = MassLynxFunctionType.UNINITIALISED;
            CheckReturnCode(Provider.GetFunctionType(GetReader(), nWhichFunction, ref t));
            return t;
        }

        /// <summary>
        /// Takes an enum value, not a function index, so pass it the result of GetFunctionType.
        /// </summary>
        public string GetFunctionTypeString(MassLynxFunctionType functionType)
        {
            var p = IntPtr.Zero;
            CheckReturnCode(Provider.GetFunctionTypeString(GetReader(), functionType, ref p));
            return ToString(ref p);
        }

        public MassLynxIonMode GetIonMode(int nWhichFunction)
        {
            var m = MassLynxIonMode.UNINITIALISED;
            CheckReturnCode(Provider.GetIonMode(GetReader(), nWhichFunction, ref m));
            return m;
        }

        /// <summary>
        /// Like GetFunctionTypeString, this names an ion mode value such as one from GetIonMode.
        /// </summary>
        public string GetIonModeString(MassLynxIonMode ionMode)
        {
            var p = IntPtr.Zero;
            CheckReturnCode(Provider.GetIonModeString(GetReader(), ionMode, ref p));
            return ToString(ref p);
        }

        public MassLynxAcquisitionType GetAcquisitionType()
        {
            var t = MassLynxAcquisitionType.UNINITIALISED;
            CheckReturnCode(Provider.GetAcquisitionType(GetReader(), ref t));
            return t;
        }

        /// <summary>
        /// The third provider argument is fixed at 0. lowMass and highMass are written straight
        /// into the caller's variables rather than returned.
        /// </summary>
        public void GetAcquisitionMassRange(int nWhichFunction, ref float lowMass, ref float highMass)
        {
            CheckReturnCode(Provider.GetAcquisitionMassRange(GetReader(), nWhichFunction, 0, ref lowMass, ref highMass));
        }

        public void GetAcquisitionTimeRange(int nWhichFunction, ref float startTime, ref float endTime)
        {
            CheckReturnCode(Provider.GetAcquisitionTimeRange(GetReader(), nWhichFunction, ref startTime, ref endTime));
        }

        /// <summary>
        /// items.Length is sent as the count, so items must not be null. The provider fills the
        /// store from parameters.GetParameters(), and the MassLynxParameters object holding that
        /// store is returned.
        /// </summary>
        public MassLynxParameters GetScanItemValue(int nWhichFunction, int nWhichScan, MassLynxScanItem[] items)
        {
            var parameters = new MassLynxParameters();
            CheckReturnCode(Provider.GetScanItemValue(GetReader(), nWhichFunction, nWhichScan, items, items.Length, parameters.GetParameters()));
            return parameters;
        }

        public float GetRetentionTime(int nWhichFunction, int nWhichScan)
        {
            var rt = 0f;
            CheckReturnCode(Provider.GetRetentionTime(GetReader(), nWhichFunction, nWhichScan, ref rt));
            return rt;
        }
    }
}
