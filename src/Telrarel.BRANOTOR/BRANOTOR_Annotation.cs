using System;
using System.IO;
using System.IO.Compression;

namespace Telrarel.BRANOTOR
{
    public class BRANOTOR_Annotation
    {
        #region Constructors
        public BRANOTOR_Annotation()
        {
        }
        #endregion

        /// <summary>
        /// Returns true when the specified file has Annotation
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool HasAnnotation(string file)
        {
            bool ret;
            // The accessor is opened only to read the annotation flag and is disposed before
            // returning.
            using (ALROLIAMfileDataAccess alrolia = new ALROLIAMfileDataAccess(file, true))
            {
                ret = alrolia.HasXmlAnnotA;
            }

            return ret;
        }

        /// <summary>
        /// To be able to write out data part with Annotation together and quickly
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="destFile"></param>
        /// <param name="annotData"></param>
        /// <exception cref="ArgumentException">srcFile does not exist</exception>
        /// <exception cref="NotSupportedException">srcFile is not in a supported format</exception>
        public static void AppendAnnotation(string srcFile, string destFile, object annotData)
        {
            if (!File.Exists(srcFile))
            {
                throw new ArgumentException(Properties.strFileNotFound + srcFile + Properties.strFilePathPostfix, nameof(srcFile));
            }
            using(ALROLIAMfileDataAccess srcAcc = new ALROLIAMfileDataAccess(srcFile, true))
            {
                BRANOTOR_FILE_COMPAT srcComp = srcAcc.ALROLIAMcompat;
                // Only MR_V1 sources are accepted; every other compatibility value throws
                // NotSupportedException.
                switch(srcComp)
                {
                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1:
                        AppendMultiToAnnotated(srcAcc, destFile, annotData);
                        break;

                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1:
                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1:
                    default:
                        throw new NotSupportedException(Properties.strTalkAboutBRANOTOROriginalCompat_1 + srcComp.ToString() + Properties.strTalkAboutBRANOTOROriginalCompat_2);
                }
            }
        }

        /// <summary>
        /// Rebuilds the destination as a new annotated multi-measurement file, copies every
        /// measurement in order, then writes the annotation once at the end.
        /// </summary>
        static void AppendMultiToAnnotated(ALROLIAMfileDataAccess srcAcc, string destFile, object annotData)
        {
            // Create destination in MMAnnot format.
            ALROLIAMfileDataAccess.CreateMultiMesAnnotFile(destFile);
            BRANOTOR_MeasurementAccess srcMeasAcc = new BRANOTOR_MeasurementAccess(srcAcc);

            for (int i = 0; i < srcAcc.CountMeasurements; i++)
            {
                if(ALROLIAMfileDataAccess.DEBUG) { Console.WriteLine("Copying {0}...", i); }

                // use stream here
                BRANOTOR_Measurement rdMes = srcMeasAcc.Get(i);
                // Each measurement is copied in its own open and close of the destination file.
                AppendSingleToAnnot(destFile, rdMes, true);     // all the writing method switch to stream version
            }

            // Write Annotation at end
            using (ALROLIAMfileDataAccess dest = new ALROLIAMfileDataAccess(destFile, false,
                BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1))
            {
                dest.WriteAnnotation(annotData);
            }
        }

        /// <summary>
        /// isAnnot picks the read compatibility used to open destFile: XA_V1 with MR_V1 when
        /// annotated, MR_V1 alone otherwise. destFile must already exist in the matching format.
        /// </summary>
        static void AppendSingleToAnnot(string destFile, BRANOTOR_Measurement sourceMes, bool isAnnot)
        {
            BRANOTOR_MeasurementAccess mesAcc;

            using (ALROLIAMfileDataAccess dest = isAnnot ? new ALROLIAMfileDataAccess(destFile, false,
                 BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1, BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1)
                 : new ALROLIAMfileDataAccess(destFile, false,
                 BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1))
            {
                mesAcc = new BRANOTOR_MeasurementAccess(dest);

                if (ALROLIAMfileDataAccess.DEBUG) { Console.WriteLine("Current number of measurements in dest file: {0}. current oa: {1}", mesAcc.CountMeasurements, mesAcc.fileAccess); }

                // AppendStart runs before anything is written so the new measurement is placed
                // after the ones already in destFile.
                mesAcc.AppendStart();

                // write up the entire data at one pass
                // Write Fixed Header
                mesAcc.FHS.Write(sourceMes);

                // Write Telrarel Data Start
                mesAcc.RDS.Write_RDS_start();

                // write out RDS_FuncElem --- this is the order that strctre frames appear in the file
                // write functionelement one by one withd name
                for (int f = 0; f < sourceMes.FunctionCount; f++)
                {
                    BRANOTOR_FunctionElem rfo = (BRANOTOR_FunctionElem)sourceMes.GetFunction(f);
                    mesAcc.RDS.Write_RDS_funcElem(rfo);

                    foreach (var spc in rfo.RetrieveAllScans_Raw())
                    {
                        // 1.1.6 : specify destination stream as the target . because spc is only in memory here.
                        mesAcc.RDS.Write_RDS_eachRec(spc, rfo);
                    }
                }

                // Write RDS_complete
                mesAcc.RDS.Write_RDS_complete();

                // Write FLS
                mesAcc.FLS.Write();

                // update the end of file to finalize the file.
                mesAcc.WriteMMH();

                if (ALROLIAMfileDataAccess.DEBUG) { Console.WriteLine("end of writing ops at position {0}", dest.Position); }
            }
        }

        /// <summary>
        /// Remove Annotation part from the specified Annotation included file
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="destFile"></param>
        /// <exception cref="ArgumentException">srcFile does not exist</exception>
        /// <exception cref="NotSupportedException">srcFile is not in a supported format</exception>
        /// <returns>True: the file has annotation innside. / False: the file does not have any annotation inside</returns>
        public static bool RemoveAnnotation(string srcFile, string destFile)
        {
            if (!File.Exists(srcFile))
            {
                throw new ArgumentException(Properties.strFileNotFound + srcFile + Properties.strFilePathPostfix, nameof(srcFile));
            }
            // Returns false without touching destFile when the source has no annotation.
            if (!HasAnnotation(srcFile)) return false;

            using (ALROLIAMfileDataAccess srcAcc = new ALROLIAMfileDataAccess(srcFile, true))
            {
                BRANOTOR_FILE_COMPAT srcComp = srcAcc.ALROLIAMcompat;
                switch (srcComp)
                {
                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1:
                        TerminateAnnotation(srcAcc, destFile);
                        break;

                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1:
                    case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1:
                    default:
                        throw new NotSupportedException(Properties.strTalkAboutBRANOTOROriginalCompat_1 + srcComp.ToString() + Properties.strTalkAboutBRANOTOROriginalCompat_2);
                }
            }

            return true;
        }

        /// <summary>
        /// Copies every measurement into a new plain multi-measurement file; the annotation is
        /// simply never copied.
        /// </summary>
        static void TerminateAnnotation(ALROLIAMfileDataAccess srcAcc, string destFile)
        {
            // Create destination in MultiMeasure format.
            ALROLIAMfileDataAccess.CreateMultiMeasurementFile(destFile);

            BRANOTOR_MeasurementAccess srcMeasAcc = new BRANOTOR_MeasurementAccess(srcAcc);

            for (int i = 0; i < srcAcc.CountMeasurements; i++)
            {
                BRANOTOR_Measurement rdMes = srcMeasAcc.Get(i);
                // use stream here
                AppendSingleToAnnot(destFile, rdMes, false);     // all the writing method switch to stream version
            }
            // No need to write annotation. This method remove annotation from MMAnnot version
        }
    }
}
