using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Writer manager class
    /// </summary>
    public class BRANOTORConvert_Writer : IDisposable
    {
        /// <summary>
        /// Optional "destination" file name and/or a path
        /// <br />--> used in Separate File mode
        /// </summary>
        string _branotorFilePath;
        public static bool DEBUG = false;

        #region Constructors & Destructor
        /// <summary>
        /// In the case there is no BRANOTOR file at the specified path, new one will be created.<br />
        /// <br />
        /// When same name file exists...
        /// 1. No file option is set, and then operation aborts, 
        /// 2. When BRANOTOR_OUTFILE_OPTIONS_EXT.Overwrite is selected it deletes corresponding file under the name,<br />
        /// 3. When it's BRANOTOR_OUTFILE_OPTIONS_EXT.Append, it appends to the file if the file is in MultiMeasure mode.
        ///  if not, it aborts
        /// <br />
        /// Directory behavior
        /// 
        /// 1. for BRANOTOR_OUTFILE_OPTIONS_EXT.SeparateFiles, the files in the directory are deleted in Overwrite mode, otherwise it aborts
        /// </summary>
        /// <param name="destPath">
        /// can specify either file name + path. When it's separate file option, it's treated as directory path name
        /// </param>
        /// <param name="opt">
        /// Default set is BRANOTOR_OUTFILE_OPTIONS.RP_Comp_Normal|BRANOTOR_OUTFILE_OPTIONS.SeparateFiles|BRANOTOR_OUTFILE_OPTIONS.Overwrite
        /// </param>
        /// <exception cref="System.ApplicationException"></exception>
        public BRANOTORConvert_Writer(string destPath, BRANOTOR_OUTFILE_OPTIONS opt)
        {
            _branotorFilePath = destPath;
            OutFileOptions = opt;
            OptionParameters = null;

            MeasurementCount = 0;
            FunctionCount = 0;
            SeparateBRANOTORFileName = null;

            if (BRANOTORConvert.DEBUG) { DEBUG = true; }

            #region Check file options
            // In SeparateFiles mode the destination is a directory and each measurement gets its
            // own file, so MultiMeasure, JeolMsFile and Append are cleared here because they
            // cannot apply.
            if(BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions))
            {
                // Discard all the invalid settings for Separate File mode
                OutFileOptions &= ~(BRANOTOR_OUTFILE_OPTIONS.MultiMeasure | BRANOTOR_OUTFILE_OPTIONS.JeolMsFile | BRANOTOR_OUTFILE_OPTIONS.Append);

                // A plain file sitting at the directory path would block CreateDirectory below, so
                // it is deleted only under Overwrite; otherwise the constructor throws before
                // anything is touched.
                if (File.Exists(BRANOTORFilePath))
                {
                    // if same name file exists and in Overwrite mode, delete it now
                    if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))
                    {
                        File.Delete(BRANOTORFilePath);
                        if (DEBUG) { Console.WriteLine("Deleted an existing file for overwwrite"); }
                    }
                    else
                    {
                        if (DEBUG) { Console.WriteLine("Output branotor file: {0}", BRANOTORFilePath); }
                        throw new ApplicationException("BRANOTOR_ERROR OutputMode: result file already exist. " + BRANOTORFilePath + "  Please specify a Directory to write under or overwrite the file .");
                    }
                }

                // Overwrite deletes only the top-level files of an existing directory;
                // subdirectories and their contents are kept.
                if (Directory.Exists(BRANOTORFilePath))
                {
                    // delete all the files under this directory for overwrite mode
                    if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))
                    {
                        string[] files = Directory.GetFiles(BRANOTORFilePath, "*.*", SearchOption.TopDirectoryOnly);
                        for (int i = 0; i < files.Length; i++)
                        {
                            File.Delete(files[i]);
                        }

                        if (DEBUG) { Console.WriteLine("Delete all *.* files in this directory for Overwrite mode."); }
                    }
                    else
                    {
                        throw new ApplicationException("BRANOTOR_ERROR OutputMode: Directory already exist. " + BRANOTORFilePath + " Please specify a non existent Directory to write under or overwrite.");
                    }
                }
                else
                {
                    // Create Directory now
                    Directory.CreateDirectory(BRANOTORFilePath);
                }

                /* not much to do here now */
                branotor = null;
                // No file is opened yet in SeparateFiles mode; branotor stays null until
                // StartMeasurementHeader opens the first per-measurement file.
                rdMesAcc = null;
                rdMes = null;
                rdFnc = null;
            }
            else
            {
                // Stays true unless an existing MultiMeasure file is being appended to, in which
                // case the file is opened as it is and not recreated.
                bool isCreateNew = true;        // if true, create new file
                if (File.Exists(BRANOTORFilePath))
                {
                    if (DEBUG) { Console.WriteLine("Output branotor file: {0}", BRANOTORFilePath); }

                    // an existing file can only be appended to or overwritten
                    if (false == BRANOTOR_OUTFILE_OPTIONS_EXT.IsAppend(OutFileOptions) && false == BRANOTOR_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))
                    {
                        // this is error
                        throw new ApplicationException("BRANOTOR_ERROR OutputMode: result file already exist. " + BRANOTORFilePath + " Please specify Append or Overwrite option.");
                    }

                    if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))
                    {
                        File.Delete(BRANOTORFilePath); // overwrite the existing file
                        if (DEBUG) { Console.WriteLine("Deleted an existing file for overwwrite"); }
                    }
                    else
                    {
                        // Append is only allowed onto a MultiMeasure file; any other existing file
                        // makes the constructor throw before anything is changed.
                        if (false == ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(BRANOTORFilePath))
                        {
                            // if the existing BRANOTOR file is not in MultiMeasure mode then cannot append
                            throw new ApplicationException("BRANOTOR_ERROR OutputMode: Cannot append to SingleMeasurementMode branotor file. " + BRANOTORFilePath + " has been already written once by this library. Please double check your progrma to start writing or specify File or SeparateFiles mode.");
                        }

                        //  otherwise system will simply append to the file later
                        isCreateNew = false;
                        OutFileOptions |= BRANOTOR_OUTFILE_OPTIONS.MultiMeasure;
                    }
                }

                // A directory at the target path cannot be opened as a file, so Overwrite removes
                // it recursively with all its contents; without Overwrite the constructor throws.
                if (Directory.Exists(BRANOTORFilePath))
                {
                    if (DEBUG) { Console.WriteLine("Target path is directory: {0}", BRANOTORFilePath); }

                    if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))
                    {
                        Directory.Delete(BRANOTORFilePath, true);       // delete a directory with contents in it.
                        if (DEBUG) { Console.WriteLine("Deleted an existing directory overwwrite"); }
                    }
                    else
                    {
                        throw new ApplicationException("BRANOTOR_ERROR OutputMode: Directory already exist. " + BRANOTORFilePath + " Please specify a non existent Directory to write under or overwrite.");
                    }
                }

                // The single output file is opened once here and stays open until Dispose.
                branotor = CreateNewALROLIAMfileDA(BRANOTORFilePath, isCreateNew);
            }
            #endregion
        }
        #endregion

        #region Properties
        public string BRANOTORFilePath { get => _branotorFilePath; }
        public BRANOTOR_OUTFILE_OPTIONS OutFileOptions { get; set; }

        /// <summary>
        /// File Base reader
        /// </summary>
        public ALROLIAMfileDataAccess branotor { get; private set; }

        /// <summary>
        /// Data accessor for current measurement
        /// </summary>
        public BRANOTOR_MeasurementAccess rdMesAcc { get; private set; }

        /// <summary>
        /// Object for current Measurement
        /// </summary>
        public BRANOTOR_Measurement rdMes { get; private set; }

        /// <summary>
        /// alias to rdMes.Header
        /// </summary>
        public BRANOTOR_MesHeader rdMesHeader
        {
            get
            {
                if (rdMes == null)
                {
                    throw new ApplicationException(Properties.strErrMeasurementInit);
                }
                return rdMes.Header;
            }
        }

        /// <summary>
        /// Measurement Object for current Function --- added in version 1.0.7
        /// </summary>
        public BRANOTOR_FunctionElem rdFnc { get; private set; }
        /// <summary>
        /// Counts measurements started by this writer; StartMeasurementHeader increments it first,
        /// so the first measurement is number 1.
        /// </summary>
        public int MeasurementCount { get; set; }
        /// <summary>
        /// Holds the last functionNo passed to StartNewFunction and is reset to 0 for every new
        /// measurement.
        /// </summary>
        public int FunctionCount { get; private set; }
        public string SeparateBRANOTORFileName { get; private set; }

        /// <summary>
        /// passed options to the converter. you can store write option extension (e.g.  Annotation OUtput settings) here.
        /// </summary>
        public Dictionary<string, object> OptionParameters { get; set; }

        /// <summary>
        /// Optinaly used for SeparateFiles option from MsConvert.
        /// </summary>
        public Dictionary<int, string> MeasurementNumberToFileNameDict { get; set; }
        #endregion

        #region Functions
        /// <summary>
        /// Creates ALROLIAMfileDataAccess for
        ///  1. Create new file and constructor
        ///  2. construct Accessor for existing file (append mode would fall in this case too)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isCreateNew">
        /// When true, the MultiMeasure file is created before opening it
        /// </param>
        /// <returns></returns>
        ALROLIAMfileDataAccess CreateNewALROLIAMfileDA(string path, bool isCreateNew)
        {
            // Only MultiMeasure output is created up front with its container layout;
            // single-measurement output is created by FileMode.Create below.
            if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions))
            {
                if (isCreateNew)
                {
                    // create MM version file separately
                    if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions))
                    {
                        // annotated version
                        ALROLIAMfileDataAccess.CreateMultiMesAnnotFile(path);
                    }
                    else
                    {
                        // MM version
                        ALROLIAMfileDataAccess.CreateMultiMeasurementFile(path);
                    }
                }
            
            }

            // Read compatibility is XA_V1 when annotated, otherwise AL_V1 for MultiMeasure and
            // RP_V1 for a single file. Write compatibility is AL_V1 or RP_V1 only when annotated,
            // otherwise NON.
            return new ALROLIAMfileDataAccess(
                path: path,
                fileMode: BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ?
                    System.IO.FileMode.OpenOrCreate : System.IO.FileMode.Create,
                compatRead: BRANOTOR_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions) ?
                    BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1 : BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ?
                        BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1 : BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1,
                compatWrite: BRANOTOR_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions) ?
                (BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ? BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1 : BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1)
                 : BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK);
        }
        #endregion


        #region Writer Methods
        /// <summary>
        /// Disposes the file accessor
        /// </summary>
        public void Dispose()
        {
            if (branotor != null)
                branotor.Dispose();
        }

        /// <summary>
        /// Must be called after construction and before the first StartMeasurementHeader. In
        /// single-file modes it creates the one measurement accessor that every later measurement
        /// reuses.
        /// </summary>
        public void StartWriter()
        {
            if (DEBUG) { Console.WriteLine($"BRANOTORConvert_Writer.StartWriter()....SeparateFiles:{BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)}"); } 

            // 1.4.3 : SeparateFiles readability improvement--> initialize all pointers in SeqStart
            if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions))
            {
                rdMesAcc = null;
                rdMes = null;
                rdFnc = null;
            }
            else
            {
                // for non SeparateFile mode, opening file is only once at SeqStart
                rdMesAcc = new BRANOTOR_MeasurementAccess(branotor);
            }

            if (DEBUG) { Console.WriteLine("BRANOTORConvert_Writer.StartWriter()....SeqStart End"); }
        }

        /// <summary>
        /// Start a new Measurement header writising process.<br />
        /// if current write option is Separate File, all the file pointers wil be re-written to point to a new file.<br />
        /// The name follows the Measurement number, or MeasurementNumberToFileNameDict when it is set<br />
        /// 
        /// <see cref="BRANOTOR_OUTFILE_OPTIONS.SeparateFiles"/>
        /// </summary>
        /// <returns>Header of the new Measurement</returns>
        public BRANOTOR_MesHeader StartMeasurementHeader()
        {
            if (DEBUG) { Console.WriteLine($"BRANOTOR_BRANOTORDataAccess.StartMeasurement....SeparateFiles:{BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)}"); }

            // In SeparateFiles mode this count also picks the output file name, so it must be
            // incremented before the name is built.
            MeasurementCount++;         // initial index is 0, so it's +1
            FunctionCount = 0;

            // 1.7.0 : Added to write file under the name specified in the convert parameter
            if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions))
            {
                // In SeparateFiles mode the previous measurement's file is closed before the next
                // is opened. The last one is closed only by Dispose.
                if (branotor != null)
                    branotor.Close();       // close previously opened file automatically

                // With MeasurementNumberToFileNameDict set, every measurement number from 1 upward
                // must be a key; a missing key makes the dictionary indexer throw.
                SeparateBRANOTORFileName = Path.Combine(BRANOTORFilePath,
                    MeasurementNumberToFileNameDict != null ?
                        MeasurementNumberToFileNameDict[MeasurementCount] + BRANOTORStrings.BRANOTOR_FILE_EXT
                        : string.Format(Properties.strCreateSeparateFileRN, MeasurementCount));
                
                // new file name picked up
                branotor = CreateNewALROLIAMfileDA(SeparateBRANOTORFileName, true);
                rdMesAcc = new BRANOTOR_MeasurementAccess(branotor);
            }

            // Null here means StartWriter was not called in a single-file mode.
            if (rdMesAcc == null)
            {
                throw new ApplicationException(Properties.strErrMessFailStart);
            }

            // create a new Measurement object.
            rdMes = new BRANOTOR_Measurement();
            if (DEBUG) { Console.WriteLine("BRANOTORConvert_Writer.StartMeasurement End...."); }

            return rdMes.Header;
        }

        /// <summary>
        /// Write Measurement started to output file<br />
        /// writing part
        /// </summary>
        public void StartMeasurementBody()
        {
            if (DEBUG) { Console.WriteLine($"BRANOTOR_BRANOTORDataAccess.StartMeasurementBody....SeparateFiles:{BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)}"); }
            if(rdMes == null)
            {
                throw new ApplicationException(Properties.strErrMeasurementInit);
            }

            // For MultiMeasure output, AppendStart runs before the fixed header is written so the
            // new measurement goes in after the ones already in the file.
            if(BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions))
            {
                // clear previous data
                rdMesAcc.AppendStart();
            }

            // Write Fixed Header
            rdMesAcc.FHS.Write(rdMes);

            // Write Telrarel Data Start
            rdMesAcc.RDS.Write_RDS_start();
            if (DEBUG) { Console.WriteLine("BRANOTORConvert_Writer.StartMeasurementBody End...."); }
        }

        /// <summary>
        /// Start a Function in BRANOTOR, it can be called as many as the function number<br />
        /// </summary>
        /// <param name="functionNo"></param>
        /// <param name="functionType"></param>
        /// <param name="functionDescription"></param>
        public void StartNewFunction(int functionNo, BRANOTOR_FUNC_TYPE functionType, string functionDescription)
        {
            if (DEBUG) { Console.WriteLine($"BRANOTOR_BRANOTORDataAccess.StartFunction....{functionNo}: {functionType}: {functionDescription}  SeparateFiles:{BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)}"); }
            // FunctionCount takes the caller's functionNo as given, not a count of calls.
            FunctionCount = functionNo;

            /* Ver1.1.4 : changed to write to disk initially */
            // this write timing improves overall performance
            rdFnc = new BRANOTOR_FunctionElem(rdMes, functionNo, functionType, functionDescription);

            rdMes.AddFunction(rdFnc);

            // Write Each function element in the watermark area
            rdMesAcc.RDS.Write_RDS_funcElem(rdFnc);

            if (DEBUG) { Console.WriteLine("BRANOTOR_BRANOTORDataAccess.StartFunction End...."); }
        }

        /// <summary>
        /// Writes to the function set by the latest StartNewFunction; calling it before any
        /// function exists passes a null rdFnc.
        /// </summary>
        public void AddSpectrumData(BRANOTOR_Spectrum spectrum)
        {
            rdMesAcc.RDS.Write_RDS_eachRec(spectrum, rdFnc);
        }

        /// <summary>
        /// Finishes writing the current measurement
        /// </summary>
        /// <param name="annotationTypeHeader">Annotation Type defined in the case of used as MsConvert library</param>
        public void CompleteWriter(string annotationTypeHeader, object annotation)
        {
            if (DEBUG) { Console.WriteLine($"BRANOTOR_BRANOTORDataAccess.SeqComplete....Sep:{BRANOTOR_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)} | MM: {BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions)} | Annot: {BRANOTOR_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions)} | {annotationTypeHeader}"); }

            /* write finalizing ingredients for each file */
            rdMesAcc.RDS.Write_RDS_complete();

            // Update File Header
            rdMesAcc.FHS.Update_FixedHeader(rdMes);
            
            // Write FLS
            rdMesAcc.FLS.Write();

            if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions))
            {
                // update the end of file to finalize the file.
                rdMesAcc.WriteMMH();
                // Clears the rollback information only after the multi-measurement header has been
                // written, so the measurement counts as finished from here on.
                rdMesAcc.ClearRollbackInfo();
            }
            
            if (BRANOTOR_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions))
            {
                branotor.WriteAnnotation(annotationTypeHeader, annotation);
            }

            if (DEBUG) { Console.WriteLine("BRANOTOR_BRANOTORDataAccess.SeqComplete End...."); }
        }

        public void CompleteWriter()
        {
            // Used when no annotation is supplied; a DummyAnnotation is written under the default
            // header only if annotated output is on.
            this.CompleteWriter(Properties.strDefaultAnnotationHeader, new DummyAnnotation());
        }
        #endregion
    }
}
