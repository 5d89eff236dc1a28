/*
 * Gives per-measurement access to a BRANOTOR file held by an ALROLIAMfileDataAccess, exposing the
 * section objects (FLS, FHS, RDS, VLS, PDS) of the currently selected measurement. For a
 * single-measurement file the constructor borrows the file-level sections. For a multi-measurement
 * file, Get rebuilds the header and sections from the offset stored in MMH, reads the header,
 * locates the sections and optionally reads VLS. Appending runs AppendStart, then the caller's
 * section writes, then WriteMMH, as DebugTest shows. BRANOTOR_MeasurementCollection is an indexer
 * front end that forwards to the access object the constructor registered with it.
 */
using System;
using System.Linq;

namespace Telrarel.BRANOTOR
{
    public class BRANOTOR_MeasurementAccess
    {
        /// <summary>
        /// Shared file object: every seek, read and write below moves its single stream position,
        /// so the order of calls matters.
        /// </summary>
        internal ALROLIAMfileDataAccess fileAccess;
        private BRANOTOR_Measurement measurement;
        private BRANOTOR_Header header;
        public BRANOTOR_FLS FLS;
        public BRANOTOR_FHS FHS;
        public BRANOTOR_RDS RDS;
        public BRANOTOR_VLS VLS;
        public BRANOTOR_PDS PDS;
        /// <summary>
        /// Stays -1 until a measurement is selected: 0 for single-measurement files, the requested
        /// index after Get on multi-measurement files.
        /// </summary>
        private int currentNdx;
        /// <summary>
        /// -1 means no append has been started through this object; otherwise it is where the last
        /// AppendStart began writing.
        /// </summary>
        private long appendPosition = -1;

        [Obsolete("Application Programmer no longer need to call this explicitly for read access")]
        public BRANOTOR_MeasurementAccess(ALROLIAMfileDataAccess branotor)
        {
            this.fileAccess = branotor;

            this.SetCurrentNdx(-1);
            // Registers this object with the file's collection; until this runs,
            // Measurements.Count and Measurements[n] throw.
            branotor.Measurements.SetAccess(this);

            if (!branotor.IsMultiMeasure)
            {

                this.SetCurrentNdx(0);
                this.header = branotor.header;
                FLS = branotor.FLS;
                FHS = branotor.FHS;
                RDS = branotor.RDS;
                VLS = branotor.VLS;
                PDS = branotor.PDS;
                // In create mode there is nothing to read yet, so Measurement stays null until an
                // append is made.
                if (branotor.IsCreate)
                {
                    this.SetMeasurement(null);
                }
                else
                {
                    this.SetMeasurement(new BRANOTOR_Measurement(this));
                }
            }
        }
        #region Accessors

        public BRANOTOR_Measurement Measurement
        {
            get { return this.measurement; }
        }
        private void SetMeasurement(BRANOTOR_Measurement value)
        {
            this.measurement = value;
        }

        public bool IsMultiMeasure
        {
            get { return fileAccess.IsMultiMeasure; }
        }
        [Obsolete("Should use Count")]
        public int CountMeasurements
        {
            get { return fileAccess.CountMeasurements; }
        }
        public int Count
        {
            get { return fileAccess.CountMeasurements; }
        }

        public bool IsCreate
        {
            get { return fileAccess.IsCreate; }
        }

        public int CurrentMeasurmentNdx
        {
            get { return this.currentNdx; }
        }

        private void SetCurrentNdx(int value)
        {
            this.currentNdx = value;
        }

        /// <summary>
        /// method: Get_BRANOTOR_Data
        ///   IN: already set next mesments position (ref_mesure)
        /// </summary>
        [Obsolete()]
        public BRANOTOR_Measurement Get(int mesNdx, bool skip_VLS)
        {
            if (this.IsMultiMeasure)
            {
                // Valid indexes are 0 to Count-1, e.g. 0..2 for three measurements; Get() passes
                // -1, so it always throws on a multi-measurement file.
                if ((mesNdx < 0) || (mesNdx >= this.CountMeasurements))
                {
                    throw new ArgumentException(string.Format(Strings.MeasurementAccess_Msg02, mesNdx, this.CountMeasurements));
                }
                this.SetCurrentNdx(mesNdx);
                // The header is read from the offset recorded for this index in the MMH index.
                long ref_mesure = this.fileAccess.MMH.GetMeasurementOffset(mesNdx);     // RP format file only : Contains measuerment offset.

                // Sections are built in dependency order: FLS needs the header, FHS needs FLS, RDS
                // needs FHS and VLS, PDS needs VLS.
                this.header = new BRANOTOR_Header(ref_mesure, this.fileAccess, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1);

                FLS = new BRANOTOR_FLS(this.fileAccess, this.header);
                FHS = new BRANOTOR_FHS(this.fileAccess, this.FLS);
                VLS = new BRANOTOR_VLS(this.fileAccess);
                RDS = new BRANOTOR_RDS(this.fileAccess, this.FHS, this.VLS);

                //Is it DEDITALED VLS in MESSUREMENT file?
                PDS = new BRANOTOR_PDS(this.fileAccess, VLS);

                // The compatibility check comes after the header block is read, so a non-RP_V1
                // header throws before any section is located.
                this.header.ReadBlock();

                if (this.header.GetCompat() != BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1)
                    throw new System.IO.InvalidDataException(string.Format(Strings.MeasurementAccess_Msg01, this.header.GetCompat()));

                FLS.LocateSections(RDS, VLS, PDS);

                // skip_VLS is true when the collection is indexed with a negative number, leaving
                // the VLS block unread.
                if (!skip_VLS)
                {
                    VLS.ReadBlock();
                }

                // Each call replaces the held measurement with a new one built over the sections
                // just set up.
                this.SetMeasurement(new BRANOTOR_Measurement(this));
                return this.Measurement;
            }
            else
            {
                // Single-measurement files ignore mesNdx and return the measurement made by the
                // constructor, which is null in create mode.
                return this.Measurement;
            }
        }
        [Obsolete("Should use BRANOTOR_FileDataAccess.Measurements[]")]
        public BRANOTOR_Measurement Get(int mesNdx)
        {
            return Get(mesNdx, false);
        }
        [Obsolete()]
        public BRANOTOR_Measurement Get()
        {
            return Get(-1);
        }
        [Obsolete()]
        public BRANOTOR_Measurement GetLast()
        {
            // With no measurements this passes -1, which throws on a multi-measurement file.
            return Get(this.CountMeasurements - 1);
        }
        #endregion


        /// <summary>
        /// Method:  Append_BRANOTOR_Data
        /// </summary>
        public void AppendStart()
        {
            bool existemeasurement = false;

            // A second AppendStart on the same object seeks back to where the previous one
            // started, so the new data is written over that attempt.
            if (this.appendPosition != -1)
            {
                // Multiple Append access, the same object is reused,

                fileAccess.Seek(this.appendPosition, System.IO.SeekOrigin.Begin);
                existemeasurement = true;
                if (ALROLIAMfileDataAccess.DEBUG)
                {
                    System.Console.WriteLine(Strings.MeasurementAccess_Msg03, this.appendPosition);
                }
            }
            else
            {
                // First Append access
                fileAccess.Seek(0, System.IO.SeekOrigin.End);
            }
            // Remembered so that a repeated AppendStart restarts here; ClearRollbackInfo drops it.
            this.appendPosition = this.fileAccess.Position;
            if (ALROLIAMfileDataAccess.DEBUG)
            {
                System.Console.WriteLine(Strings.MeasurementAccess_Msg04, this.fileAccess.Position);
            }

            // The end-of-section marker comes first; the new measurement's header starts right
            // after it, at newpos.
            fileAccess.WriteEOS();

            long newpos = this.fileAccess.Position;


            // PrepareFirstAppend runs only on the first append through this object. Repeated
            // appends skip it.
            if (!existemeasurement)
            {
                //   First Measurement
                this.fileAccess.MMH.PrepareFirstAppend();
            }

            // Registers the new measurement's header offset in the multi-measurement index, the
            // same offset Get later reads back through GetMeasurementOffset.
            this.fileAccess.MMH.AddMeasurementOffset(newpos);

            // Sections are rebuilt in the same order as in Get, but anchored at the new header
            // offset.
            this.header = new BRANOTOR_Header(newpos, this.fileAccess, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1);

            FLS = new BRANOTOR_FLS(this.fileAccess, this.header);
            FHS = new BRANOTOR_FHS(this.fileAccess, this.FLS);
            VLS = new BRANOTOR_VLS(this.fileAccess);
            RDS = new BRANOTOR_RDS(this.fileAccess, this.FHS, this.VLS);
            PDS = new BRANOTOR_PDS(this.fileAccess, this.VLS);


            // Header and FLS are written now; DebugTest writes FLS again after the data sections
            // are complete.
            this.header.Write();
            this.FLS.Write();
        }

        /// <summary>
        /// method: Add_BRANOTOR_Mesure
        ///   if multi-measurement, the measurement info is added to the list
        ///    partial
        ///      IO: branotor ( Multi-Measurement strucuture is placed right after the current Measurment End of Setciton Char
        ///           branotor file offset is moved at the end of the EOS char.
        /// </summary>
        public void WriteMMH()
        {
            // Call after the measurement's sections are written, as DebugTest does last, so the
            // index includes the offset that AppendStart added.
            this.fileAccess.MMH.Write();
        }

        /// <summary>
        /// method: rollback
        ///   Clears the append position kept for reuse of this object
        /// </summary>
        public void ClearRollbackInfo()
        {
            // The next AppendStart then seeks to the end of the file and runs PrepareFirstAppend
            // again.
            this.appendPosition = -1;
        }
        #region internal structure

        public object GetInternalData(string block, string key)
        {
            // This console output is not gated by the DEBUG flag, unlike the messages in
            // AppendStart.
            System.Console.WriteLine(Strings.MeasurementAccess_Msg07, block, key);
            if (block != null)
            {
                // A null block or an unrecognised block name returns null, as does "MMH" when the
                // file has no MMH.
                switch (block)
                {
                    case "FLS": return header.GetInternalData(key);
                    case "FHS": return this.FLS.GetInternalData(key);
                    case "FDS": return this.FHS.GetInternalData(key);
                    case "VLS": return this.VLS.GetInternalData(key);
                    case "RDS": return this.RDS.GetInternalData(key);
                    case "PDS": return this.PDS.GetInternalData(key);
                    case "MMH":
                        if (this.fileAccess.MMH != null) return this.fileAccess.MMH.GetInternalData(key);
                        else return null;
                }
            }

            return null;
        }
        #endregion


        /// <summary>
        /// Copies the raw scans of function 1 of inMes into a new measurement appended to rdOut,
        /// following the full append sequence.
        /// </summary>
        public static void DebugTest(ALROLIAMfileDataAccess rdOut, BRANOTOR_Measurement inMes)
        {
            BRANOTOR_MeasurementAccess tst_branotor = new BRANOTOR_MeasurementAccess(rdOut);
            tst_branotor.AppendStart();

            tst_branotor.FHS.Write(inMes);

            tst_branotor.RDS.Write_RDS_start();
            BRANOTOR_Measurement tstmes = new BRANOTOR_Measurement();
            tstmes.SetHeader(new BRANOTOR_MesHeader(tstmes, inMes.Header));
            // The copy declares a single function, matching the one raw function element written
            // below.
            tstmes.Header.setNumFunc(1); // single scan does not need centroier

            BRANOTOR_FunctionElem fe = new BRANOTOR_FunctionElem(tstmes, 1, BRANOTOR_FunctionElem.FE_TYPE_RAW, string.Empty);

            tstmes.AddFunction(fe);

            tst_branotor.RDS.Write_RDS_funcElem(fe);

            // Each retrieved scan becomes one RDS record under the function element fe, between
            // Write_RDS_start and Write_RDS_complete.
            foreach (BRANOTOR_Spectrum scan in inMes.RetrieveRange_Raw(1, null, 0d, false).Scan)
            {
                tst_branotor.RDS.Write_RDS_eachRec(scan, fe);
            }
            tst_branotor.RDS.Write_RDS_complete();

            // The fixed header is updated only after all records exist, then FLS is rewritten and
            // the MMH index is written last.
            tst_branotor.FHS.Update_FixedHeader(tstmes);
            tst_branotor.FLS.Write();
            tst_branotor.WriteMMH();
        }
    }

    /// <summary>
    /// Delegation from FileDataAccessClass
    /// </summary>
    public class BRANOTOR_MeasurementCollection
    {
        /// <summary>
        /// Set by the BRANOTOR_MeasurementAccess constructor; constructing another access object
        /// for the same file replaces it.
        /// </summary>
        private BRANOTOR_MeasurementAccess access;
        internal BRANOTOR_MeasurementCollection() { }
        internal BRANOTOR_MeasurementAccess GetAccess()
        {
            return this.access;
        }
        internal void SetAccess(BRANOTOR_MeasurementAccess value)
        {
            this.access = value;
        }
        /// <summary>
        /// May be slow: Count strictly and always refelects number of measurments within BRANOTOR masterfile based on the file content
        /// </summary>
        public int Count
        {
            get
            {
                // Access registers itself through the BRANOTOR_MeasurementAccess constructor. Until
                // then, Count and the indexer throw.
                if (this.access == null) throw new System.ApplicationException(Strings.MeasurementAccess_Msg05);
                return this.access.Count;
            }
        }
        /// <summary>
        /// Get method with index, index starts from 0
        /// , EX. 0: first measurement, -n: measurement n read without VLS
        /// </summary>
        /// <param name="n">0: first measurement, -n: measurement n read without VLS</param>
        /// <returns></returns>
        public BRANOTOR_Measurement this[int n]
        {
            get
            {
                if (this.access == null) throw new System.ApplicationException(Strings.MeasurementAccess_Msg05);
                // A negative n selects measurement -n without reading VLS, e.g. this[-2] calls
                // Get(2, true); index 0 always reads VLS, since -0 is 0.
                if (n < 0)
                {
                    return this.access.Get(-n, true);
                }
                else
                {
                    return this.access.Get(n);
                }
            }
        }
    }
}
