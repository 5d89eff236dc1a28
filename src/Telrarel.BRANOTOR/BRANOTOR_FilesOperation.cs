using System;
using System.IO;
using Telrarel.BRANOTOR;
using System.Collections.Generic;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Class for manipulation, creation of BRANOTOR files
    /// </summary>
    public static class BRANOTOR_FilesOperation
    {
        /// <summary>
        /// Append BRANOTOR Multi Measurement file to BRANOTOR file.
        /// </summary>
        /// <param name="tgtFile">
        ///  path string of the file to be appended on.
        ///  If it does not exist, create a new file.
        /// </param>
        /// <param name="addFile">
        ///  path string of the file to be added to "tgtFile".
        ///  It must exist.
        /// </param>
        /// <param name="omitOption">
        ///  The index of the measurement to be omitted is specified with a list, for example, "List &lt;int &gt;",
        ///  from the file to be appended.Exclude the index according to the number of measurement data included
        ///  in the file.＊ In the case of n pieces, it will be the index order of each acquisition, 0~ (n-1).
        ///  If not, and all data exists in "add file", no list or null shall be given.
        /// </param>
        public static void AppendFile(string tgtFile, string addFile, List<int> omitOption)
        {
            // The source file is checked before anything is created, so a missing source never
            // leaves an empty target behind.
            if (System.IO.File.Exists(addFile) == false)
            {
                throw new ArgumentException("The file \"" + addFile +
                    "\" does not exist. First, in this case, create it with \"Measurement access Constructor.\"",
                    "addFile");
            }

            if (File.Exists(tgtFile) == false)
            {
                // A new target gets the annotation-capable layout only when the source has
                // annotations; otherwise annotations from later appends have no place to go.
                if (BRANOTOR_Annotation.HasAnnotation(addFile))
                {
                    ALROLIAMfileDataAccess.CreateMultiMesAnnotFile(tgtFile);
                }
                else
                {
                    ALROLIAMfileDataAccess.CreateMultiMeasurementFile(tgtFile);
                }
            }
            else
            {
                if (ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(tgtFile) == false)
                {
                    throw new ArgumentException("The file \"" + tgtFile +
                        "\" is not in the correct BRANOTOR file format.", "tgtFile");
                }
            }

            int i = 0;
            AnnotationImageWithName priAnnot = null;

            // Only the keys are used, so a repeated index in omitOption makes Add throw an
            // ArgumentException.
            Dictionary<int, object> omited = new Dictionary<int, object>();
            if (omitOption != null)
            {
                if (ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(addFile) == false)
                {
                    throw new ArgumentException("The file \"" + addFile +
                        "\" is not in the correct BRANOTOR Measuremnt file format.", "addFile");
                }
                // check indexes in omitOption
                // and store to omited
                using (ALROLIAMfileDataAccess fda1 = new ALROLIAMfileDataAccess(addFile, true))
                {
                    foreach (int index in omitOption)
                    {
                        // Every index is checked before anything is appended, so a bad list leaves
                        // the target unchanged.
                        if (index < 0 || index >= fda1.CountMeasurements)
                        {
                            throw new ArgumentException(
                                String.Format("The {0} measurement does not exist in the file because the maximum number of measurements is {1}", index, fda1.CountMeasurements));
                        }
                        omited.Add(index, null);
                    }
                }
            }

            // preparing for annotation
            priAnnot = null;
            // Set when the target's annotation reads as a DummyAnnotation that passes Check; in
            // that case the source annotation replaces it.
            bool to_update_empty_ann = false;
            {
                if (BRANOTOR_Annotation.HasAnnotation(tgtFile))
                {
                    using (ALROLIAMfileDataAccess tgtFda = new ALROLIAMfileDataAccess(tgtFile, false,
                        BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1,
                        BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1))
                    {
                        priAnnot = tgtFda.ReadAnnotImageWhole();
                        if (priAnnot.Image != null)
                        {
                            // An annotation that cannot be read as a DummyAnnotation is kept as it
                            // is.
                            try
                            {
                                XtraDataSerializer xt = new XtraDataSerializer();
                                DummyAnnotation dum = (DummyAnnotation)xt.Read(priAnnot.Image, typeof(DummyAnnotation));
                                if( dum.Check() == true )
                                {
                                    to_update_empty_ann = true;
                                }
                            }
                            catch
                            {
                                // skip
                            }
                        }
                    } // using
                }

                using (ALROLIAMfileDataAccess alrolia = new ALROLIAMfileDataAccess(addFile, true))
                {
                    AnnotationImageWithName secAnnot = null;
                    if (alrolia.HasXmlAnnotA)
                    {
                        secAnnot = alrolia.ReadAnnotImageWhole();
                    }
                    // The target's own annotation wins unless it is missing or was flagged as
                    // replaceable above.
                    if (priAnnot == null || priAnnot.Image == null)
                    {
                        priAnnot = secAnnot;
                    }
                    else
                    {
                        if( to_update_empty_ann == true && secAnnot != null )
                        {
                            priAnnot = secAnnot;
                        }
                    }
                
                    BRANOTOR_MeasurementAccess rma = new BRANOTOR_MeasurementAccess(alrolia);

                    // add
                    if (alrolia.CountMeasurements == 1 && omited.ContainsKey(0) == false)
                    {
                        BRANOTOR_Measurement rm = rma.Get(0);
                        AppendMeasurement(tgtFile, rm, priAnnot);
                    }
                    else
                    {
                        for (i = 0; i < alrolia.CountMeasurements; i++)
                        {
                            // Omitted indexes are skipped, and the remaining measurements keep
                            // their original order in the target.
                            if (omitOption != null && omited.ContainsKey(i) == true)
                            {
                                continue;
                            }
                            BRANOTOR_Measurement rm = rma.Get(i);
                            AppendMeasurement(tgtFile, rm, priAnnot);
                        }
                    }
                } // using alrolia
            }
        } // AppendFile(tgt, add, list)

        /// <summary>
        ///  Append all measurements of "addFile" to "tgtFile".
        /// </summary>
        /// <param name="tgtFile">
        ///  file where measurement will be appended. 
        /// </param>
        /// <param name="addFile">
        ///  file whose measurements will be appended. 
        /// </param>
        public static void AppendFile(string tgtFile, string addFile)
        {
            AppendFile(tgtFile, addFile, null);
        }

        /// <summary>
        /// Each call opens the target again, so every measurement is written and closed as a
        /// complete unit before the next one starts.
        /// </summary>
        private static void AppendMeasurement(string tgtFile, BRANOTOR_Measurement rm, AnnotationImageWithName secAnnot)
        {
            using (ALROLIAMfileDataAccess fda2 = new ALROLIAMfileDataAccess(tgtFile, false, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1))
            {
                BRANOTOR_MeasurementAccess rma2 = new BRANOTOR_MeasurementAccess(fda2);

                // The write order matters: header, then RDS start, the function elements each
                // followed by their scans, then the RDS end. The link slot and MMH are written
                // last so they hold the final block positions.
                rma2.AppendStart();
                rma2.FHS.Write(rm);
                rma2.RDS.Write_RDS_start();
                for (int f = 0; f < rm.FunctionCount; f++)
                {
                    BRANOTOR_FunctionElem rfe = (BRANOTOR_FunctionElem)(rm.GetFunction(f));
                    rma2.RDS.Write_RDS_funcElem(rfe);
                    foreach (BRANOTOR_Spectrum rs in rfe.RetrieveAllScans_Raw())
                    {
                        rma2.RDS.Write_RDS_eachRec(rs, rfe);
                    }
                }
                rma2.RDS.Write_RDS_complete();
                rma2.FLS.Write();
                rma2.WriteMMH();

                // The annotation is written only when the target file has an annotation area.
                if (fda2.HasXmlAnnotA)
                {
                    fda2.WriteAnnotImageWhole(secAnnot);
                }

            }//using fda2
        }

        /// <summary>
        ///  Delete specified measurement from the target BRANOTOR file
        /// </summary>
        /// <param name="tgtFile">path string of the BRANOTOR file</param>
        /// <param name="delList">indexes of the measurements to be deleted</param>
        public static void DeleteMeasures(string tgtFile, List<int> delList)
        {
            // The kept measurements go to a temporary file in the same directory, so the original
            // is replaced only after the copy is complete.
            string tmpFile = Path.Combine(
                System.IO.Path.GetDirectoryName(tgtFile),
                System.IO.Path.GetRandomFileName()) + ".branotor";
            // Because AppendFile is given the delete list as its omit list, invalid indexes throw
            // here, before the original file is touched.
            AppendFile(tmpFile, tgtFile, delList);
            try
            {
                // If Delete succeeds but Move fails, the data is left only in the temporary file;
                // its path is printed for that reason.
                File.Delete(tgtFile);
                File.Move(tmpFile, tgtFile);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("temp:{0},tgt:{1},err{2}\nMsg source{3}\nTrace{4}",
                    tmpFile, tgtFile, ex.Message, ex.Source, ex.StackTrace);
                throw ex;
            }

        }
    }
}
