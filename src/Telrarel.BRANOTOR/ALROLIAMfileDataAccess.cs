using System;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// The BRANOTOR file ("M-file"): a run of VL_Data records. A single-measurement (RP) file holds
    /// one header (BRANOTOR_Header), FLS, FHS, RDS, VLS and PDS; a multi-measurement file (MR, AL, or XA with an
    /// annotation area) starts with its own header and holds measurements appended one after the
    /// other, found through the multi-measurement header (MMH) at the end.
    /// </summary>
    public class ALROLIAMfileDataAccess : VLdata_File
    {
        public static bool DEBUG = false;

        // Sections of a single-measurement file, and the MMH of a multi-measurement file.
        internal BRANOTOR_Header header;
        internal BRANOTOR_FLS FLS;
        internal BRANOTOR_FHS FHS;
        internal BRANOTOR_RDS RDS;
        internal BRANOTOR_VLS VLS;
        internal BRANOTOR_PDS PDS;
        internal BRANOTOR_MMH MMH;

        /// <summary>
        /// End of the data written last (set by the PDS and the annotation); the MMH goes there.
        /// </summary>
        internal long DataEnd = -1;

        BRANOTOR_FILE_COMPAT fileCompat;
        readonly BRANOTOR_MeasurementCollection measurements = new BRANOTOR_MeasurementCollection();

        /// <summary>
        /// Opens an existing file.
        /// </summary>
        public ALROLIAMfileDataAccess(string path, bool readOnly) : base(path, FileMode.Open, readOnly)
        {
            Open();
        }

        public ALROLIAMfileDataAccess(string path, bool readOnly, BRANOTOR_FILE_COMPAT compat) : this(path, readOnly) { }

        public ALROLIAMfileDataAccess(string path, bool readOnly, BRANOTOR_FILE_COMPAT compat, BRANOTOR_FILE_COMPAT compat2) : this(path, readOnly) { }

        /// <summary>
        /// Opens or creates a file. An empty file is created as a multi-measurement file when
        /// compatRead is a multi-measurement level, else as a single-measurement (RP) file.
        /// </summary>
        public ALROLIAMfileDataAccess(string path, FileMode fileMode, BRANOTOR_FILE_COMPAT compatRead, BRANOTOR_FILE_COMPAT compatWrite)
            : base(path, fileMode, false)
        {
            if (Length != 0)
            {
                Open();
                return;
            }
            IsCreate = true;
            fileCompat = IsMultiCompat(compatRead) ? compatRead : BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1;
            header = new BRANOTOR_Header(0, this, fileCompat);
            header.Write();
            if (IsMultiCompat(fileCompat))
            {
                MMH = new BRANOTOR_MMH(this);
                DataEnd = Position;
                MMH.Write();
            }
            else
            {
                SetSections();
            }
            new BRANOTOR_MeasurementAccess(this);
        }

        static bool IsMultiCompat(BRANOTOR_FILE_COMPAT c) =>
            c == BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1 || c == BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1 || c == BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1;

        void SetSections()
        {
            FLS = new BRANOTOR_FLS(this, header);
            FHS = new BRANOTOR_FHS(this, FLS);
            VLS = new BRANOTOR_VLS(this);
            RDS = new BRANOTOR_RDS(this, FHS, VLS);
            PDS = new BRANOTOR_PDS(this, VLS);
        }

        void Open()
        {
            header = new BRANOTOR_Header(0, this, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK);
            header.ReadBlock();
            fileCompat = header.GetCompat();
            if (IsMultiCompat(fileCompat))
            {
                MMH = new BRANOTOR_MMH(this);
                MMH.load();
            }
            else
            {
                SetSections();
                FLS.LocateSections(RDS, VLS, PDS);
                VLS.ReadBlock();
            }
            new BRANOTOR_MeasurementAccess(this);
        }

        public BRANOTOR_MeasurementCollection Measurements => measurements;
        public bool IsCreate { get; private set; }
        public bool IsMultiMeasure => MMH != null;
        public int CountMeasurements => MMH != null ? MMH.Count : 1;

        /// <summary>
        /// Compatibility of the measurement container; an annotated file holds MR measurements.
        /// </summary>
        public BRANOTOR_FILE_COMPAT ALROLIAMcompat =>
            fileCompat == BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1 ? BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1 : fileCompat;

        public bool HasXmlAnnotA => fileCompat == BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1;

        public static void CreateMultiMeasurementFile(string path)
        {
            new ALROLIAMfileDataAccess(path, FileMode.Create, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK).Dispose();
        }

        public static void CreateMultiMesAnnotFile(string path)
        {
            new ALROLIAMfileDataAccess(path, FileMode.Create, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK).Dispose();
        }

        public static bool IsBRANOTOR_MultiMeasure(string path)
        {
            try
            {
                using (var f = new ALROLIAMfileDataAccess(path, true))
                {
                    return f.IsMultiMeasure;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The annotation record (header text and image), or an empty one when none is written.
        /// </summary>
        public AnnotationImageWithName ReadAnnotImageWhole()
        {
            var ret = new AnnotationImageWithName();
            if (MMH != null && MMH.annotPos >= 0)
            {
                Seek(MMH.annotPos, SeekOrigin.Begin);
                ResetRead();
                VL_Data d = Read();
                d.UnpackData();
                string header;
                byte[] data;
                d.UnpackData(out header);
                d.UnpackData(out data);
                ret.SetHeader(header);
                ret.SetImage(data);
            }
            return ret;
        }

        /// <summary>
        /// Writes the annotation in place of the MMH and writes the MMH again after it.
        /// </summary>
        public void WriteAnnotImageWhole(AnnotationImageWithName annot)
        {
            if (MMH == null || annot == null || annot.Image == null) return;
            string header = annot.Header ?? string.Empty;
            var d = new VL_Data((uint)(2 + System.Text.Encoding.UTF8.GetByteCount(header) + 4 + annot.Image.Length));
            d.PackData(header);
            d.PackData(annot.Image, annot.Image.Length);
            Seek(MMH.fpos, SeekOrigin.Begin);
            long pos = Position;
            Write(d);
            WriteEOS();
            MMH.annotPos = pos;
            DataEnd = Position;
            MMH.Write();
        }

        public void WriteAnnotation(object annotation)
        {
            WriteAnnotation(Properties.strDefaultAnnotationHeader, annotation);
        }

        public void WriteAnnotation(string annotationTypeHeader, object annotation)
        {
            byte[] data;
            new XtraDataSerializer().Write(out data, annotation);
            var a = new AnnotationImageWithName();
            a.SetHeader(annotationTypeHeader);
            a.SetImage(data);
            WriteAnnotImageWhole(a);
        }
    }
}
