/*
 * Checks and runs conversion of mass-spectrometry raw data files into output files, passing each
 * source through an ABFCvtClientProc. The public wrappers each pick a set of
 * BRANOTOR_OUTFILE_OPTIONS flags and call Convert. Convert records the options and destination,
 * validates every source and the destination through CheckConfiguration and CheckFiles, then
 * converts the sources one at a time and folds each result into one CONVERTER_STATUS_RETVAL. Read
 * options must be placed in OptionParameters before Convert is called. The BackgroundWorker and
 * status object given to the constructor are handed to every client it creates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using Telrarel.ABFCvt;
using ConverterStatusCode = Telrarel.ABFCvt.ABFConverterResult.STATUS;

namespace Telrarel.BRANOTOR
{
    //  MS data file Converter
    public class BRANOTORConvert
    {
        public static int ConversionRetryLimitCount = 3;
        public static bool DEBUG = false;

        private BackgroundWorker mBW;
        private BRANOTOR_CONVERT_PROCESS_STATUS mState;
        private bool isAdministrator;

        /// <summary>
        /// Either argument may be null here; both are passed unchanged to every ABFCvtClientProc
        /// that Convert creates. The administrator check runs once, at construction.
        /// </summary>
        public BRANOTORConvert(BackgroundWorker bw, BRANOTOR_CONVERT_PROCESS_STATUS status)
        {
            this.mBW = bw;
            this.mState = status;

            this.OptionParameters = new Dictionary<string, object>();
            this.RetryCount = 0;

            this.isAdministrator = HasAdministratorPrivileges();
        }
        /// <summary>
        /// Builds a converter with no BackgroundWorker and a status object made from an empty
        /// string.
        /// </summary>
        public BRANOTORConvert() : this(null, new BRANOTOR_CONVERT_PROCESS_STATUS(string.Empty))
        {
        }

        //  Destination Options
        public BRANOTOR_OUTFILE_OPTIONS OutOptions { get; private set; }
        public string DestinationPath { get; private set; }

        //  for Read Options
        public Dictionary<string, object> OptionParameters { get; private set; }
        /// <summary>
        /// Sorts source paths into raw file types in CheckFiles, and supplies the list of raw
        /// extensions that a destination must not use.
        /// </summary>
        private RawFileTypeDict  rawFileTypes      = new RawFileTypeDict(true);

        public int RetryCount { get; private set; }
        /// <summary>
        /// Asks whether the current Windows identity is in the built-in Administrators role. Under
        /// UAC, a process that is not elevated normally gets false.
        /// </summary>
        public static bool HasAdministratorPrivileges()
        {
            var p = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
            return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Sets only SeparateFiles. Convert still switches on annotation and multi-measure output
        /// for this mode, because the separate-files branch forces them.
        /// </summary>
        public CONVERTER_STATUS_RETVAL ConvertSeparateFile(string srcPath, string destPath, bool overwrite)
        {
            var branotorOut = BRANOTOR_OUTFILE_OPTIONS.SeparateFiles;
            if (overwrite) { branotorOut |= BRANOTOR_OUTFILE_OPTIONS.Overwrite; }

            return this.Convert(srcPath, destPath, branotorOut);
        }
        /// <summary>
        /// Writes one output file per source and turns on annotation and multi-measure output. When
        /// overwrite is false, CheckFiles refuses a destination that already exists.
        /// </summary>
        public CONVERTER_STATUS_RETVAL ConvertOneToOne(string srcPath, string destPath, bool overwrite)
        {
            var branotorOut = BRANOTOR_OUTFILE_OPTIONS.MultiMeasure
                        | BRANOTOR_OUTFILE_OPTIONS.Annotated;
            if (overwrite) { branotorOut |= BRANOTOR_OUTFILE_OPTIONS.Overwrite; }

            return this.Convert(srcPath, destPath, branotorOut);
        }
        /// <summary>
        /// Append has no overwrite flag. CheckFiles therefore accepts an existing destination only
        /// when that file is already multi-measure output.
        /// </summary>
        public CONVERTER_STATUS_RETVAL ConvertOnetoAppend(string srcPath, string destPath)
        {
            var branotorOut = BRANOTOR_OUTFILE_OPTIONS.MultiMeasure
                        | BRANOTOR_OUTFILE_OPTIONS.Annotated
                        | BRANOTOR_OUTFILE_OPTIONS.Append
                        | BRANOTOR_OUTFILE_OPTIONS.DigitizeTofSegment;
            return this.Convert(srcPath, destPath, branotorOut);
        }
        /// <summary>
        /// Sends every source to the same destination. Overwrite also sets BackupDest, which
        /// reaches the client as TakeBackup.
        /// </summary>
        public CONVERTER_STATUS_RETVAL ConvertManyToOne(string[] srcPaths, string destPath, bool overwrite)
        {
            var branotorOut = BRANOTOR_OUTFILE_OPTIONS.MultiMeasure
                        | BRANOTOR_OUTFILE_OPTIONS.Annotated;
            if (overwrite)
            {
                branotorOut |= BRANOTOR_OUTFILE_OPTIONS.Overwrite
                        |  BRANOTOR_OUTFILE_OPTIONS.BackupDest;
            }

            return this.Convert(srcPaths, destPath, branotorOut);
        }
        /// <summary>
        /// The many-source form of ConvertOnetoAppend, with the same flags. Each source is appended
        /// to the destination in array order.
        /// </summary>
        public CONVERTER_STATUS_RETVAL ConvertManyToAppend(string[] srcPaths, string destPath)
        {
            var branotorOut = BRANOTOR_OUTFILE_OPTIONS.MultiMeasure
                          | BRANOTOR_OUTFILE_OPTIONS.Annotated
                          | BRANOTOR_OUTFILE_OPTIONS.Append
                          | BRANOTOR_OUTFILE_OPTIONS.DigitizeTofSegment;

            return this.Convert(srcPaths, destPath, branotorOut);
        }

        /// <summary>
        /// Wraps the single path in a one-element array so that both forms share one code path.
        /// </summary>
        internal CONVERTER_STATUS_RETVAL Convert(string srcPath, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            return this.Convert(new string[] { srcPath }, destPath, outOpt);
        }

        internal CONVERTER_STATUS_RETVAL Convert(string[] srcPaths, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            // A null array is rejected here, but an empty array is not. CheckConfiguration reads
            // srcPaths[0], so an empty array raises IndexOutOfRangeException, and none of the
            // catch blocks below handle it.
            if (srcPaths == null)
            {
                throw new ArgumentException(StringLookup.GetString(-859930809));
            }
            if (destPath == null || destPath == string.Empty)
            {
                throw new ArgumentException(StringLookup.GetString(-859930777));
            }

            // Stored before validation, so these properties show the options of the last call even
            // when that call fails.
            this.OutOptions = outOpt;
            this.DestinationPath = destPath;

            var clientProc = default(ABFCvtClientProc);
            var result = default(ABFConverterResult);

            // Starting result: no severity, Ok status and an empty message. Each file's conversion
            // result is merged into it later.
            var retVal = default(CONVERTER_STATUS_RETVAL);
            retVal.Severity = CONVERTER_STATUS_SEVERITY.None;
            retVal.Status = CONVERTER_STATUS_VALUES.Ok;
            retVal.Message = string.Empty;

            try
            {
                // Any validation error ends the call here, before any file is converted. A result
                // that carries only warnings is kept as the starting value for the conversion
                // loop.
                retVal = this.CheckConfiguration(srcPaths, destPath, outOpt);
            }
            catch (System.NotSupportedException nsE)
            {
                // A NotSupportedException from validation, for example from Path.GetFullPath on a
                // path format it cannot handle, is reported as an invalid source file.
                retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                retVal.Status |= CONVERTER_STATUS_VALUES.InvalidSrcFile;
                if (0 < retVal.Message.Length) { retVal.Message += StringLookup.GetString(-859931001); }
                retVal.Message  += nsE.Message;

                return retVal;
            }
            catch(BRANOTORCheckFileException exE)
            {
                // Returns the merged validation result unchanged, with all its status flags and
                // messages.
                return exE.RetVal;
            }
            catch (System.ApplicationException appE)
            {
                retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                retVal.Status |= CONVERTER_STATUS_VALUES.InvalidSrcFile;
                retVal.Message += appE.Message;
                return retVal;
            }

            foreach (var srcFile in srcPaths)
            {
                // Runs CheckFiles again in source-only mode, just to get the file's raw type for
                // the new client. Each source gets a fresh client, so settings never carry over
                // from one file to the next.
                clientProc = new ABFCvtClientProc(this.CheckFiles(srcFile, destPath, outOpt, false, true).RawType,
                                            this.mBW, this.mState);
                
                // Each option is keyed by a looked-up string and applies only if that key is
                // present. Each value must be boxed as the type cast below, here a float or
                // float?. A value of any other type throws InvalidCastException, which nothing in
                // Convert catches.
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859930946)))
                {
                    clientProc.PercentIntensityCutoff = (float?)this.OptionParameters[StringLookup.GetString(-859930946)];
                }

                // For the Boolean options, a key that is present with the value false leaves the
                // client property at its default.
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859930975)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859930975)])
                    {
                        clientProc.All_ShouldTakeOnlyFirstMeasurementFirstMS1Function = true;
                    }
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859930900)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859930900)])
                    {
                        clientProc.ABWiff_ForceToSeparateMsFunctons = true;
                    }
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931118)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859931118)])
                    {
                        clientProc.Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring = true;
                    }
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931078)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859931078)])
                    {
                        clientProc.Waters_ForceToSeparatePosNegMsFunctions = true;
                    }
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931104)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859931104)])
                    {
                        clientProc.Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions = true;
                    }
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931017)))
                {
                    if ((bool)this.OptionParameters[StringLookup.GetString(-859931017)])
                    {
                        clientProc.Waters_ForceTentativelyAssignPolarityToDualMsFunctions = true;
                    }
                }

                // The && stops evaluation early, so the cast runs only when the key exists. The
                // effect is the same as the nested ifs above.
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931244)) && (bool)this.OptionParameters[StringLookup.GetString(-859931244)])
                {
                    clientProc.Waters_ShouldTakeOnlyFirstFunctionAsMS1 = true;
                }


                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931219)) && (bool)this.OptionParameters[StringLookup.GetString(-859931219)])
                {
                    clientProc.Waters_DoNotEliminateReferenceMsFunctionForMSE = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931137)) && (bool)this.OptionParameters[StringLookup.GetString(-859931137)])
                {
                    clientProc.Waters_SkipGeneratingObviousReferenceMS = true;
                }


                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931368)) && (bool)this.OptionParameters[StringLookup.GetString(-859931368)])
                {   //  the value is true
                    clientProc.IsOutputFileSeparateByMeasurementFunction = true;
                }


                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931339)) && (bool)this.OptionParameters[StringLookup.GetString(-859931339)])
                {   //  the value is true
                    clientProc.UseSampleFileNameForSeparateMeasurement = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931321)) && (bool)this.OptionParameters[StringLookup.GetString(-859931321)])
                {   //  the value is true
                    clientProc.ShimadzuQGD_ShouldAlwaysTakeScanFunction = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931292)) && (bool)this.OptionParameters[StringLookup.GetString(-859931292)])
                {   //  the value is true
                    clientProc.ShimadzuIoModule_ForceToTakeCompoundChromatogramsOnly = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931463)) && (bool)this.OptionParameters[StringLookup.GetString(-859931463)])
                {   //  the value is true
                    clientProc.ShimadzuIoModule_ForceToTakeCentroidSpectrumPeaks = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931438)) && (bool)this.OptionParameters[StringLookup.GetString(-859931438)])
                {   //  the value is true
                    clientProc.ShimadzuIoModule_ShouldAlwaysTakeScanFunction = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931412)) && (bool)this.OptionParameters[StringLookup.GetString(-859931412)])
                {   //  the value is true
                    clientProc.ShimadzuIoModule_ShouldTreatQ3ScanAsMS1 = true;
                }

                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931636)) && (bool)this.OptionParameters[StringLookup.GetString(-859931636)])
                {   //  the value is true
                    clientProc.ShimadzuIoModule_ForceToSeparateQualFuncForEachEvent = true;
                }


                // The order option is applied unless it is Undef, so Undef keeps the client's own
                // default.
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931553)) &&
                    (ShimadzuIoModule.QgdChromatogramsOrderOptions)this.OptionParameters[StringLookup.GetString(-859931553)] !=
                    ShimadzuIoModule.QgdChromatogramsOrderOptions.Undef)
                {   //  the value is not Undef
                    clientProc.ShimadzuIoModule_QgdChromatogramOrderOption = (ShimadzuIoModule.QgdChromatogramsOrderOptions)this.OptionParameters[StringLookup.GetString(-859931553)];
                }

                // The encoding name is applied only if it is not null, empty or whitespace.
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859931525)) &&
                    !string.IsNullOrWhiteSpace((string)this.OptionParameters[StringLookup.GetString(-859931525)]))
                {
                    clientProc.ShimadzuIoModule_ForceQgdStringEncodingName = (string)this.OptionParameters[StringLookup.GetString(-859931525)];
                }



                //  RequiredFunctionType
                if (this.OptionParameters.ContainsKey(StringLookup.GetString(-859937897)) &&
                    (BRANOTORConvert_RequiredFunctoinTypes)this.OptionParameters[StringLookup.GetString(-859937897)] !=
                    BRANOTORConvert_RequiredFunctoinTypes.NA)
                {   //  the value is not Undef
                    clientProc.All_RequiredFunctionType = (BRANOTORConvert_RequiredFunctoinTypes)this.OptionParameters[StringLookup.GetString(-859937897)];
                }



                // Uses |= so that separation, or use of the sample file name, can be turned on
                // either by OptionParameters or by the out-file flags. Neither source can switch
                // it off once the other has switched it on.
                clientProc.IsOutputFileSeparateByMeasurementFunction |= outOpt.IsSeparateFiles();
                clientProc.UseSampleFileNameForSeparateMeasurement |= outOpt.ShouldUseSampleFileName();

                clientProc.HasMultiMeasure = outOpt.IsMultiMeasure();
                clientProc.HasAnnot = outOpt.IsAnnotated();
                clientProc.TakeBackup = outOpt.IsBackupDest();

                // Separate-file output takes priority over Append: it always goes through
                // ConvertOneToOne and honours only the overwrite flag.
                if (clientProc.IsOutputFileSeparateByMeasurementFunction)
                {   //  separete files
                    // In this mode, annotation and multi-measure output are forced on and backup
                    // is forced off, whatever outOpt says.
                    clientProc.HasAnnot = true;
                    clientProc.HasMultiMeasure = true;
                    clientProc.TakeBackup = false;

                    result = clientProc.ConvertOneToOne(srcFile, destPath, outOpt.IsOverwrite());
                }
                else if (outOpt.IsAppend())
                {   //  append existing
                    result = clientProc.ConvertOneToAppend(srcFile, destPath);
                }
                else
                {   //  normal
                    result = clientProc.ConvertOneToOne(srcFile, destPath, outOpt.IsOverwrite());
                }

                // Severity only rises across files. One error marks the whole batch as an error,
                // and a warning is recorded only if nothing worse has been seen yet.
                if (result.IsError)
                {
                    retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                }
                else if (result.IsWarning && retVal.Severity == CONVERTER_STATUS_SEVERITY.None)
                {
                    retVal.Severity = CONVERTER_STATUS_SEVERITY.Waring;
                }

                //  change value
                if (result.Status != ConverterStatusCode.Ok)
                {
                    retVal.Status |= CONVERTER_STATUS_VALUES.InvalidOption;
                }

                // Messages from successive files are joined with a looked-up separator, which goes
                // only between two non-empty parts.
                if (result.Message != null && result.Message != string.Empty)
                {
                    if (retVal.Message != string.Empty)
                    {
                        retVal.Message += StringLookup.GetString(-859934365);
                    }
                    retVal.Message += result.Message;
                }

            }

            return retVal;
        }


        /// <summary>
        /// Builds the destination from the source name and calls Convert. The returned status is
        /// not passed back, so only the argument checks surface, as exceptions. Example: source
        /// C:\data\run1.raw with no folder given gives C:\data\run1 followed by the extension.
        /// </summary>
        internal void Convert(string srcFilePath, string fileDirName, string IsBranotorFileExtension, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            if(srcFilePath == null || srcFilePath == string.Empty)
            {
                throw new ArgumentException(StringLookup.GetString(-859937860));
            }

            // An empty extension is replaced by a default. An extension that does not start with a
            // dot gets a looked-up prefix in front of it.
            if(IsBranotorFileExtension == null || IsBranotorFileExtension == string.Empty)
            {   //  default
                IsBranotorFileExtension = StringLookup.GetString(-859933723);
            }
            else if(IsBranotorFileExtension[0] != '.')
            {   //  add .
                IsBranotorFileExtension = StringLookup.GetString(-859933654) + IsBranotorFileExtension;
            }

            if(fileDirName == null || fileDirName == string.Empty)
            {   //  default
                // If no folder is given, the output goes next to the source file.
                fileDirName = Path.GetDirectoryName(srcFilePath);
            }



            var destPath = Path.Combine(fileDirName, Path.GetFileNameWithoutExtension(srcFilePath)) + IsBranotorFileExtension;

            Convert(srcFilePath, destPath, outOpt);
        }

        private CONVERTER_STATUS_RETVAL CheckConfiguration(string srcPath, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            var retVal = this.CheckFiles(srcPath, destPath, outOpt);
            if (retVal.Severity.IsError())
            {
                throw new BRANOTORCheckFileException(retVal);
            }
            return retVal;
        }

        //  check configuration between srcFilePath, destFilePath & outOpt
        private CONVERTER_STATUS_RETVAL CheckConfiguration(string[] srcPaths, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            // Destination-only mode, but the check that source and destination are the same path
            // still runs for srcPaths[0].
            var retVal = this.CheckFiles(srcPaths[0], destPath, outOpt, true, false);

            for (int i = 0; i < srcPaths.Length; i++)
            {
                var fileRetVal  = this.CheckFiles(srcPaths[i], destPath, outOpt, false, true);
                if (fileRetVal.Severity.IsError())
                {
                    retVal += fileRetVal;
                }
            }
            if (retVal.Severity.IsError())
            {
                // Throwing hands the whole merged result to Convert, which returns it as is
                // through the BRANOTORCheckFileException handler.
                throw new BRANOTORCheckFileException(retVal);
            }

            return retVal;
        }

        public CONVERTER_STATUS_RETVAL CheckFiles(string srcPath, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt)
        {
            return this.CheckFiles(srcPath, destPath, outOpt, false, false);
        }
        /// <summary>
        /// Two switches select what is checked. With both false, everything is checked. With
        /// checkDestOnly alone, source existence and type checks are skipped. With checkSrcOnly
        /// set, the destination checks are skipped. Status flags accumulate with OR, and every
        /// error line is added to Message.
        /// </summary>
        public CONVERTER_STATUS_RETVAL CheckFiles(string srcPath, string destPath, BRANOTOR_OUTFILE_OPTIONS outOpt
                                                , bool checkDestOnly, bool checkSrcOnly)
        {
            var ret = default(CONVERTER_STATUS_RETVAL);
            var sb = new StringBuilder();

            ret.Status = CONVERTER_STATUS_VALUES.Ok;
            ret.Severity = CONVERTER_STATUS_SEVERITY.None;
            ret.RawType = RawFileType.Undef;

            // This condition is true unless the call asks for the destination only.
            if (!checkDestOnly || checkSrcOnly)
            {
                // A source may be a directory as well as a file. A missing source leaves RawType
                // as Undef.
                if (File.Exists(srcPath) == false && Directory.Exists(srcPath) == false)
                {
                    ret.Status |= CONVERTER_STATUS_VALUES.SrcFileNotFound;
                    ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                    sb.AppendLine(StringLookup.GetString(-859937827));
                }
                else
                {
                    var fileInfo = this.rawFileTypes.GetEntry(srcPath, false);
                    ret.RawType = fileInfo.rawType;

                    // Unknown, Unsupported and Undef all count as "cannot convert". RawType is
                    // still returned, and Convert passes it to the client.
                    if (ret.RawType == RawFileType.Unknown || ret.RawType == RawFileType.Unsupported || ret.RawType == RawFileType.Undef)
                    {
                        ret.Status |= CONVERTER_STATUS_VALUES.UnknownSrcFileType;
                        ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        sb.AppendLine(StringLookup.GetString(-859937855));
                    }

                    // Splitting output into separate files requires a source that holds more than
                    // one measurement.
                    if (outOpt.IsSeparateFiles())
                    {
                        if (fileInfo.multiMeasure == false)
                        {   //  when multiple function is not included into a file
                            ret.Status |= CONVERTER_STATUS_VALUES.InvalidDestFile;
                            ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                            sb.AppendLine(StringLookup.GetString(-859937822));
                        }
                    }
                }
            }



            // Compares full paths in lower case, so that two spellings of the same file that
            // differ only in case are both caught. This check runs in every mode.
            if (Path.GetFullPath(srcPath).ToLower() == Path.GetFullPath(destPath).ToLower())
            {
                ret.Status |= CONVERTER_STATUS_VALUES.SrcDestSamePath;
                ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                sb.AppendLine(StringLookup.GetString(-859938000));
            }



            if (checkDestOnly || !checkSrcOnly)
            {
                var ext = Path.GetExtension(destPath);
                // The extension check is skipped only when there is no extension and the path
                // matches the looked-up pattern. Otherwise, an empty extension, one equal to the
                // looked-up string, or any raw-data extension makes the destination invalid.
                if (ext != string.Empty || Regex.IsMatch(destPath, StringLookup.GetString(-859934139)) == false)
                {   //  check ext
                    if (ext == string.Empty || ext == StringLookup.GetString(-859933654)
                        || this.rawFileTypes.IsRawExtension(ext))
                    {
                        ret.Status |= CONVERTER_STATUS_VALUES.InvalidDestFile;
                        ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        sb.AppendLine(StringLookup.GetString(-859937983));
                    }
                }


                // A missing destination folder is only a warning. The severity is raised only from
                // None, so it never lowers an error.
                if (!Directory.Exists(Path.GetDirectoryName(destPath)))
                {   //  check directory exist
                    ret.Status |= CONVERTER_STATUS_VALUES.DestDirNotExists;
                    if (ret.Severity == CONVERTER_STATUS_SEVERITY.None)
                    {
                        ret.Severity = CONVERTER_STATUS_SEVERITY.Waring;
                    }
                }

                if (File.Exists(destPath))
                {   //  file already exists
                    // An existing destination is an error unless Append or Overwrite is set.
                    if (outOpt.IsAppend() == false && outOpt.IsOverwrite() == false)
                    {
                        ret.Status |= CONVERTER_STATUS_VALUES.DestFileAlreadyExists;
                        ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        sb.AppendLine(StringLookup.GetString(-859938152));
                    }
                    // Without Overwrite, an existing destination must already be multi-measure
                    // output. This is the test an Append target must pass. Both errors can be
                    // reported together.
                    if (outOpt.IsOverwrite() == false && ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(destPath) == false)
                    {
                        ret.Status |= CONVERTER_STATUS_VALUES.InvalidDestFile;
                        ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        sb.AppendLine(StringLookup.GetString(-859938090));
                    }
                }



                // Annotated output is valid only together with MultiMeasure.
                if (outOpt.IsAnnotated() && outOpt.IsMultiMeasure() == false)
                {
                    ret.Status |= CONVERTER_STATUS_VALUES.InvalidOption;
                    ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                    sb.AppendLine(StringLookup.GetString(-859938074));
                }
            }

            // An empty string when no error line was added. A missing destination folder adds a
            // flag but no line.
            ret.Message = sb.ToString();

            return ret;
        }
    }
}
