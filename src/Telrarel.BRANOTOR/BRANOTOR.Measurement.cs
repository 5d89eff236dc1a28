using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Manages a measurement: its fixed header and its functions. A measurement read from a file
    /// reads its data through the measurement access it came from (DataStore).
    /// </summary>
    public partial class BRANOTOR_Measurement
    {
        internal BRANOTOR_MeasurementAccess branotor;
        BRANOTOR_MesHeader header;
        readonly BRANOTOR_FunctionSet funcSet;

        /// <summary>
        /// A new, empty measurement to be written.
        /// </summary>
        public BRANOTOR_Measurement()
        {
            header = new BRANOTOR_MesHeader(this);
            funcSet = new BRANOTOR_FunctionSet(this);
        }

        /// <summary>
        /// The measurement the access is placed on: its header from the FHS and its functions from
        /// the function records the VLS points at.
        /// </summary>
        internal BRANOTOR_Measurement(BRANOTOR_MeasurementAccess access) : this()
        {
            branotor = access;
            access.FHS.checkWrite(this);
            var facc = access.fileAccess;
            foreach (long pos in access.VLS.getExternalScan())
            {
                facc.Seek(pos, SeekOrigin.Begin);
                facc.ResetRead();
                AddFunction(new BRANOTOR_FunctionElem(this, facc.Read(), FunctionCount));
            }
        }

        public BRANOTOR_MesHeader Header => header;
        internal void SetHeader(BRANOTOR_MesHeader value) { header = value; }

        public BRANOTOR_MeasurementAccess DataStore => branotor;

        public int FunctionCount => funcSet.Count;
        public BRANOTOR_FunctionCollection Functions => new BRANOTOR_FunctionCollection(funcSet);

        public void AddFunction(BRANOTOR_FunctionElem fe)
        {
            fe.measurement = this;
            fe.funcSet = funcSet;
            funcSet.m_qFuncEnts.Add(fe);
        }

        public BRANOTOR_Function GetFunction(int n) => funcSet.GetByIndex(n);

        /// <summary>
        /// Q1 and Q3 of the function at index n, or null when there is none or it is no MRM.
        /// </summary>
        public double[] GetTransition(int n)
        {
            if (n < 0 || n >= FunctionCount) return null;
            var fe = funcSet.GetByIndex(n);
            double q1, q3;
            if (!fe.IsMRM || !double.TryParse(fe.MRMTransitionQ1, NumberStyles.Float, CultureInfo.InvariantCulture, out q1)
                || !double.TryParse(fe.MRMTransitionQ3, NumberStyles.Float, CultureInfo.InvariantCulture, out q3)) return null;
            return new[] { q1, q3 };
        }

        public string GetCompound(int n) => n < 0 || n >= FunctionCount ? null : funcSet.GetByIndex(n).MRMCompoundID;

        /// <summary>
        /// Raw spectra of function number funcNo.
        /// </summary>
        public BRANOTOR_Scan RetrieveRange_Raw(int funcNo, MZ_RANGE mzRng, double minInt, bool summaryOnly)
        {
            foreach (var fe in funcSet.m_qFuncEnts)
            {
                if (fe.FuncNo == funcNo) return fe.RetrieveRange_Raw(mzRng, minInt, summaryOnly);
            }
            return null;
        }

        // The parsed header fields.
        public string DataFileName => header.DataFileName;
        public string SampleID => header.SampleID;
        public string SampleName => header.SampleName;
        public string VialPosition => header.VialPosition;
        public string PlatePosition => header.PlatePosition;
        public string PlateCode => header.PlateCode;
        public string RackPosition => header.RackPosition;
        public string RackCode => header.RackCode;
        public string AcquisitionMethod => header.AcquisitionMethod;
        public string ProcessMethod => header.ProcessMethod;
        public string TrayName => header.TrayName;
        public string InstrumentName => header.InstrumentName;
        public string InstrumentMaker => header.InstrumentMaker;
        public string MeasurementOperator => header.MeasurementOperator;
        public string MeasurementDate => header.MeasurementDate;
        public string MeasurementCreatedOperator => header.MeasurementCreatedOperator;
        public string MeasurementCreatedDate => header.MeasurementCreatedDate;
        public string MeasurementModifiedOperator => header.MeasurementModifiedOperator;
        public string MeasurementModifiedDate => header.MeasurementModifiedDate;
    }

    /// <summary>
    /// Set of the functions of a measurement; while enumerating it stands for the current one.
    /// </summary>
    public partial class BRANOTOR_FunctionSet : BRANOTOR_Function
    {
        internal readonly List<BRANOTOR_FunctionElem> m_qFuncEnts = new List<BRANOTOR_FunctionElem>();
        internal int functionNo = -1;

        internal BRANOTOR_FunctionSet(BRANOTOR_Measurement mes) { rMes = mes; }

        public override int Count => m_qFuncEnts.Count;
        public override int FuncNo => functionNo < 0 ? FuncNo_NotExist : m_qFuncEnts[functionNo].FuncNo;
        public override BRANOTOR_FUNC_TYPE FuncType => functionNo < 0 ? BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_UNDEF : m_qFuncEnts[functionNo].FuncType;
        public override BRANOTOR_Function GetCurrent() => functionNo < 0 ? null : m_qFuncEnts[functionNo];

        internal BRANOTOR_FunctionElem GetByIndex(int n) => m_qFuncEnts[n];
    }

    public partial class BRANOTOR_FunctionElem
    {
        /// <summary>
        /// Function type of a function made of raw spectra.
        /// </summary>
        public const BRANOTOR_FUNC_TYPE FE_TYPE_RAW = BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS;
    }

    public partial class BRANOTOR_VLS
    {
        /// <summary>The entry of a scan of a function, or null.</summary>
        internal VLS_Ent GetEnt(int funcNo, uint scanNum) => get(funcNo, scanNum);

        /// <summary>The first entry at or after rt with the MS level and polarity asked for.</summary>
        internal VLS_Ent GetFirstEnt(int funcNo, System.TimeSpan rt, uint msLevel, char polarity) => nextGetMS(funcNo, rt, msLevel, polarity);

        /// <summary>The spectrum entries (function entries left out), sorted.</summary>
        internal IEnumerable<VLS_Ent> GetVLS()
        {
            foreach (var e in list)
            {
                if (!(e.ScanNum == 0 && e.MsLevel == 0 && e.Polarity == 0)) yield return e;
            }
        }
    }
}
