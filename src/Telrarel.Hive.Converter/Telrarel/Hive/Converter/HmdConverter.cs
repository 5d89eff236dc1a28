/*
 * Converts one or more raw instrument data files or directories into HMD output files. A caller
 * first picks inputs with one of the SetFiles overloads. These trim and normalize the paths, check
 * that sources exist and that the destinations can be written, and build a list of
 * ConversionStatus entries. Convert or ConvertAsync then validates state and runs ConvertInternal.
 * When several sources share one destination, the first source is converted into it and the others
 * are appended through MeasurementFile; otherwise each source is copied or converted on its own by
 * a converter chosen from its detected file kind. The flags isConverting, isConverted and isEnded
 * control whether SetFiles and Convert may run and which conversion path is taken.
 */
#pragma warning disable IDE0063
#pragma warning disable IDE0090
#pragma warning disable IDE1006

using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Exceptions;
using Telrarel.ALROLIA.Common;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Defines methods to convert raw data to HMD format.
    /// </summary>
    public class HmdConverter
    {
        #region Private members

        /// <summary>
        /// True while ConvertInternal runs, and set early by ConvertAsync; SetFilesInternal rejects
        /// SetFiles and BeforeConvert while it is true.
        /// </summary>
        bool isConverting;
        /// <summary>
        /// Merge-mode flag: set only by the list-of-sources SetFiles overload when it receives two
        /// or more sources. ConvertInternal then appends every source into one destination, and on
        /// failure deletes that shared destination.
        /// </summary>
        bool isConverted;
        /// <summary>
        /// Set only after ConvertInternal finishes without throwing; BeforeConvert then refuses to
        /// run again until a SetFiles call resets it to false.
        /// </summary>
        bool isEnded;

        /// <summary>
        /// Restarted at the start of each run and stopped in ConvertInternal's finally block, so it
        /// times failed runs too.
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Reset to null by every SetFiles call and filled when a run ends, whether it succeeded or
        /// failed.
        /// </summary>
        TimeSpan? elapsedTime;
        /// <summary>
        /// Null until the first SetFiles call; each SetFiles call replaces it with a new list
        /// instead of adding to it.
        /// </summary>
        List<ConversionStatus> conversionStatuses;
        Action<float> totalProgressReportCallback;
        /// <summary>
        /// Passed to every converter created in ConvertWithResultMessage; the default token is
        /// never cancelled.
        /// </summary>
        CancellationToken cancellationToken;
        /// <summary>
        /// Read by BeforeConvert, which requires DesiredAnalysisType to be set, by
        /// IsSupportedFormat and by every converter factory in GetConverter.
        /// </summary>
        ConvertOptions convertOptions = new ConvertOptions();

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per process, before the first instance is created, so loader setup and removal
        /// of old temp files happen before any conversion.
        /// </summary>
        static HmdConverter()
        {
            ConverterAssemblyLoader.Initialize();
            TempFiles.DeleteOldFiles();
        }

        /// <summary>
        /// Initializes an instance of the <see cref="HmdConverter"/> class.
        /// </summary>
        /// <exception cref="HmdConverterException"><c>HmdConverter</c> cannot run in a 32-bit process.</exception>
        /// <exception cref="HmdConverterException"><c>HmdConverter</c> requires .NET 8 to run.</exception>
        public HmdConverter()
        {
            // Runs before the bitness and runtime checks, so any failure it raises surfaces first.
            ConverterAssemblyLoader.EnsureInstalled();

            if (!Environment.Is64BitProcess)
            {
                throw new HmdConverterException("HmdConverter cannot run in a 32-bit process.");
            }

            // Only a description that starts with ".NET 8", such as ".NET 8.0.x", passes; ".NET
            // 7.0.x" or ".NET Framework 4.8" throws.
            var framework = RuntimeInformation.FrameworkDescription;

            if (!framework.StartsWith(".NET 8"))
            {
                throw new HmdConverterException("HmdConverter requires .NET 8" + " to run.\r\nCurrent version is '" + framework + "'.");
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the conversion statuses of the <see cref="HmdConverter"/> instance.
        /// </summary>
        /// <value>
        /// <c>IReadOnlyList&lt;ConversionStatus&gt;</c>
        /// </value>
        public IReadOnlyList<ConversionStatus> ConversionStatuses
        {
            get
            {
                // Returns the internal list itself, so callers see ProgressReportCallback and
                // result-message changes as they happen; it is null before SetFiles.
                return this.conversionStatuses;
            }
        }

        /// <summary>
        /// Gets or sets the callback which receives the total progress change during the conversion execution.
        /// </summary>
        /// <value>
        /// <c>System.Action&lt;float&gt;</c>
        /// </value>
        /// <remarks>
        /// If multiple conversion statuses are set, the progress of all conversion statuses is notified.
        /// </remarks>
        public Action<float> TotalProgressReportCallback
        {
            get
            {
                return this.totalProgressReportCallback;
            }
            set
            {
                // Invoked on whichever thread runs ConvertInternal; with ConvertAsync that is a
                // thread-pool thread.
                this.totalProgressReportCallback = value;
            }
        }

        /// <summary>
        /// Gets the total processing time of the last conversion.
        /// </summary>
        /// <value>
        /// <c>TimeSpan?</c>
        /// </value>
        /// <remarks>
        /// The processing time is updated at the end of the process.
        /// </remarks>
        public TimeSpan? TotalElapsedTime
        {
            get
            {
                // Stays null after SetFiles until the next run ends.
                return this.elapsedTime;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CancellationToken"/> used for the conversion execution.
        /// </summary>
        /// <value>
        /// <c>CancellationToken</c>
        /// </value>
        public CancellationToken CancellationToken
        {
            get
            {
                return this.cancellationToken;
            }
            set
            {
                // Copied into each converter when that converter is created, so it must be set
                // before Convert or ConvertAsync is called.
                this.cancellationToken = value;
            }
        }

        /// <summary>
        /// Gets or sets the option used for conversion.
        /// </summary>
        /// <value>
        /// <c>ConvertOptions</c>
        /// </value>
        public ConvertOptions ConvertOptions
        {
            get
            {
                return this.convertOptions;
            }
            set
            {
                // Each converter factory receives this object when GetConverter builds a converter
                // for a source.
                this.convertOptions = value;
            }
        }

        /// <summary>
        /// Reads the merge-mode flag isConverted.
        /// </summary>
        internal bool GetIsMultiFile()
        {
            return this.isConverted;
        }

        /// <summary>
        /// Changes which path ConvertInternal takes; any later SetFiles call overwrites the value.
        /// </summary>
        internal void SetIsMultiFile(bool value)
        {
            this.isConverted = value;
        }

        internal bool GetIsRunning()
        {
            return this.isConverting;
        }

        /// <summary>
        /// Passing true makes SetFiles, Convert and ConvertAsync throw "Converter is converting
        /// now."
        /// </summary>
        internal void SetIsRunning(bool value)
        {
            this.isConverting = value;
        }

        internal bool GetIsCompleted()
        {
            return this.isEnded;
        }

        /// <summary>
        /// Passing true makes BeforeConvert throw until SetFiles is called again.
        /// </summary>
        internal void SetIsCompleted(bool value)
        {
            this.isEnded = value;
        }

        /// <summary>
        /// Sets the raw data/directory which you want to convert, and sets the file
        /// which you want to output.
        /// </summary>
        /// <param name="sourceFilePath">File path for source raw data or path for source directory.</param>
        /// <param name="destinationFilePath">File path for output HMD file.</param>
        /// <param name="overwrite">Overwrite or not when destination file/directory exists.</param>
        public void SetFiles(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            // The running check comes before the list is replaced, so a conversion already in
            // progress keeps its statuses.
            this.SetFilesInternal();
            // The list is reset before validation, so if validation throws, the list stays empty
            // and a later Convert fails with "File information has not been set."
            this.conversionStatuses = new List<ConversionStatus>();

            // Trailing separators are trimmed first, so "C:\data\run.d\" and "C:\data\run.d"
            // compare equal in the same-path check.
            sourceFilePath = this.ConcatWithoutDirectorySeparator(sourceFilePath);
            destinationFilePath = this.ConcatWithoutDirectorySeparator(destinationFilePath);

            // Throws when source and destination are identical, when the source is missing, when
            // the output directory is missing, when the destination file exists and overwrite is
            // false, or when the destination is a directory.
            this.CheckFilePath(sourceFilePath, destinationFilePath, overwrite);
            this.conversionStatuses.Add(new ConversionStatus(sourceFilePath, destinationFilePath));

            this.elapsedTime = null;
            // This overload never merges, because it only ever has one status.
            this.isConverted = false;
            this.isEnded = false;
        }

        /// <summary>
        /// Sets the series of raw data/directory which you want to convert and merges it to
        /// one HMD file, and sets the file which you want to output.
        /// </summary>
        /// <param name="sourceFilePaths">List of file paths for source raw data or directory paths for source directory.</param>
        /// <param name="destinationFilePath">File path for output HMD file.</param>
        /// <param name="overwrite">Overwrite or not when destination file/directory exists.</param>
        public void SetFiles(IReadOnlyList<string> sourceFilePaths, string destinationFilePath, bool overwrite)
        {
            // sourceFilePath_ holds the destination path, and every status built below shares it.
            string sourceFilePath_ = destinationFilePath;
            this.SetFilesInternal();
            this.conversionStatuses = new List<ConversionStatus>();
            
            sourceFilePaths = sourceFilePaths.Select(n => this.ConcatWithoutDirectorySeparator(n)).ToList();
            sourceFilePath_ = this.ConcatWithoutDirectorySeparator(sourceFilePath_);
            
            // Also rejects a list in which any normalized source equals the destination.
            CheckFilesPath(sourceFilePaths, sourceFilePath_, overwrite);
            this.conversionStatuses = sourceFilePaths.Select(n => new ConversionStatus(n, sourceFilePath_)).ToList();

            this.elapsedTime = null;
            // One source behaves like a single conversion; two or more switch ConvertInternal into
            // merge mode, with the first source as the base file.
            this.isConverted = this.conversionStatuses.Count > 1;
            this.isEnded = false;
        }

        /// <summary>
        /// Sets the pairs of raw data/directory which you want to convert and output HMD file.
        /// </summary>
        /// <param name="filePathPairs">List of file path pairs for source raw data/directory and output HMD file.</param>
        /// <param name="overwrite">Overwrite or not when destination file/directory exists.</param>
        public void SetFiles(IReadOnlyList<(string SourceFilePath, string DestinationFilePath)> filePathPairs, bool overwrite)
        {
            this.SetFilesInternal();
            this.conversionStatuses = new List<ConversionStatus>();

            // Both sides of every pair are normalized the same way as in the single-file overload.
            filePathPairs = filePathPairs.Select(n => (this.ConcatWithoutDirectorySeparator(n.SourceFilePath), this.ConcatWithoutDirectorySeparator(n.DestinationFilePath))).ToList();

            // The whole list is checked up front, and all missing sources or bad destinations are
            // reported in one exception.
            CheckFilesPath(filePathPairs, overwrite);
            this.conversionStatuses = filePathPairs.Select(n => new ConversionStatus(n.SourceFilePath, n.DestinationFilePath)).ToList();

            this.elapsedTime = null;
            // Pairs are always converted independently, even when two pairs name the same
            // destination.
            this.isConverted = false;
            this.isEnded = false;
        }

        /// <summary>
        /// Starts a conversion in the current thread.
        /// </summary>
        public void Convert()
        {
            // Blocks the caller until every source is done; exceptions from ConvertInternal reach
            // the caller unchanged.
            this.BeforeConvert();
            this.ConvertInternal();
        }

        /// <summary>
        /// Starts a conversion in a worker thread.
        /// </summary>
        public async Task ConvertAsync()
        {
            this.BeforeConvert();
            // Set before Task.Run, so a SetFiles or Convert call made right after ConvertAsync
            // returns is rejected even if the worker has not started yet.
            this.isConverting = true;
            // ConfigureAwait(false) keeps the continuation from returning to a captured
            // synchronization context.
            await Task.Run(this.ConvertInternal).ConfigureAwait(false);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Runs one of two paths. In merge mode, every source is combined into one destination.
        /// Otherwise, each pair gets its own output. Any exception resets all progress to 0 and is
        /// rethrown. In merge mode it also deletes the shared destination.
        /// </summary>
        private void ConvertInternal()
        {
            this.isConverting = true;
            // Restart zeroes the stopwatch, so elapsedTime covers only this run.
            this.stopwatch.Restart();

            try
            {
                if (this.isConverted)
                {
                    var desFilepath = this.ConversionStatuses[0].DestinationFilePath;

                    var headerInfo = HeaderReader.ReadHeader(this.ConversionStatuses[0].SourceFilePath);
                    // The first source always goes through a converter, even if its format is
                    // already current, so that the destination exists before MeasurementFile opens
                    // it. The header's IsValid result is passed as isDataDirectory and decides
                    // whether GetConverter picks the HiveUpdate converter.
                    ConvertWithResultMessage(this.ConversionStatuses[0], desFilepath, 0, this.ConversionStatuses.Count, headerInfo.IsValid());

                    // The using block disposes the file even when an append throws, before the
                    // outer catch tries to delete the destination.
                    using (var ms = new MeasurementFile())
                    {
                        ms.OpenForReading(desFilepath);

                        for (var i = 1; i < this.ConversionStatuses.Count; i++)
                        {
                            var headerInfo2 = HeaderReader.ReadHeader(this.ConversionStatuses[i].SourceFilePath);

                            // A source already in a current format is appended directly and its
                            // progress jumps to 100; any other source is first converted into a
                            // temp file, which is then appended.
                            if (IsSupportedFormat(headerInfo2))
                            {
                                try
                                {
                                    ms.AppendFile(this.ConversionStatuses[i].SourceFilePath);
                                    this.ConversionStatuses[i].ProgressReportCallback?.Invoke(100);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation passes through unwrapped, while any other
                                    // append failure is wrapped with the source path.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    throw new HmdConverterException($"Failed to convert.\r\n{this.ConversionStatuses[i].SourceFilePath}\r\n{ex.Message}", ex);
                                }
                            }
                            else
                            {
                                var tempFilepath = TempFiles.CreateTempFile(".temp");
                                ConvertWithResultMessage(this.ConversionStatuses[i], tempFilepath, i, this.ConversionStatuses.Count, headerInfo2.IsValid());

                                try
                                {
                                    ms.AppendFile(tempFilepath);
                                }
                                catch (OperationCanceledException)
                                {
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    throw new HmdConverterException($"Failed to convert.\r\n{this.ConversionStatuses[i].SourceFilePath}\r\n{ex.Message}", ex);
                                }

                                // The temp file is deleted only after its append succeeds.
                                File.Delete(tempFilepath);
                            }
                        }

                        // The index is written once, after all appends; if any append throws, this
                        // line is skipped and the outer catch deletes the destination.
                        ms.WriteIndex();
                    }
                }
                else
                {
                    // Counts sources that were copied or converted; failures recorded in a
                    // status's result messages are not counted.
                    int convertCount = 0;

                    for (int i = 0; i < this.ConversionStatuses.Count; i++)
                    {
                        var headerInfo = HeaderReader.ReadHeader(this.ConversionStatuses[i].SourceFilePath);

                        // A source in a current format without header warnings is copied byte for
                        // byte, unless ForceSplitByMeasurement is true; a null AdditionalOptions
                        // counts as not forced.
                        if (this.IsSupportedFormat(headerInfo) && !headerInfo.HasWarning())
                        {
                            if (this.ConvertOptions.AdditionalOptions?.ForceSplitByMeasurement != true)
                            {
                                // CopyFile sits outside the per-item try below, so a copy failure
                                // aborts the whole batch instead of being recorded.
                                CopyFile(this.ConversionStatuses[i], this.ConversionStatuses[i].DestinationFilePath);
                                convertCount++;
                                continue;
                            }
                        }

                        try
                        {
                            this.ConvertWithResultMessage(this.ConversionStatuses[i], this.ConversionStatuses[i].DestinationFilePath, i, this.ConversionStatuses.Count, headerInfo.IsValid());
                            convertCount++;
                        }
                        catch (HiveLicenseException)
                        {
                            // License and cancellation errors always end the whole batch.
                            throw;
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // With a single status, any error is rethrown; with several, the error
                            // is recorded on that status and the loop moves on to the next source.
                            if (this.ConversionStatuses.Count == 1)
                            {
                                throw;
                            }

                            // The exception message is stored under the
                            // ConversionResultTypes.Exception key of this status's result
                            // messages, added to an existing inner dictionary or stored in a new
                            // one.
                            var currentResultMessagetDict = this.ConversionStatuses[i].resultMessages;

                            if (currentResultMessagetDict.ContainsKey(ConversionResultTypes.Exception))
                            {
                                currentResultMessagetDict[ConversionResultTypes.Exception].Add("Exception", ex.Message);
                            }
                            else
                            {
                                currentResultMessagetDict.Add(ConversionResultTypes.Exception, new Dictionary<string, string> { { "Exception", ex.Message } });
                            }
                        }

                    }

                    // For example, if all three of three sources fail, the count is 0 and this
                    // throws; if one succeeds, the run completes and the two failures stay only in
                    // their statuses.
                    if (convertCount == 0)
                    {
                        throw new HmdConverterException("No valid file/directory found in source path.");
                    }
                }
            }
            catch
            {
                // Only merge mode deletes a destination here; in the other mode, each failed
                // conversion already deleted its own output in ConvertWithResultMessage.
                if (this.isConverted)
                {
                    DeleteFile(this.ConversionStatuses[0].DestinationFilePath, 0);
                }

                // Every per-status callback and the total callback get 0, so a caller's progress
                // display resets, and then the original exception is rethrown.
                foreach (var item in this.ConversionStatuses)
                {
                    item.ProgressReportCallback?.Invoke(0);
                }

                this.TotalProgressReportCallback?.Invoke(0);
                throw;
            }
            finally
            {
                // Runs on success and failure, so isConverting is always cleared and
                // TotalElapsedTime is always set.
                this.isConverting = false;
                this.stopwatch.Stop();
                this.elapsedTime = this.stopwatch.Elapsed;
            }

            // Reached only when nothing was thrown; after this, BeforeConvert blocks another run
            // until SetFiles is called.
            this.isEnded = true;
        }

        /// <summary>
        /// Used when a source is already in a current format. The copy overwrites any existing
        /// destination, which the earlier SetFiles checks allowed only when overwrite was true.
        /// </summary>
        private void CopyFile(ConversionStatus conversionStatus, string destinationFilePath)
        {
            try
            {
                var _sourceFilePath = TempFiles.ToExtendedPath(conversionStatus.SourceFilePath, true);
                var _destinationFilePath = TempFiles.ToExtendedPath(destinationFilePath, true);
                File.Copy(_sourceFilePath, _destinationFilePath, true);
                conversionStatus.ProgressReportCallback?.Invoke(100);
            }
            catch (OperationCanceledException)
            {
                // On cancellation, any partly written destination is removed before the exception
                // is rethrown; other errors are wrapped with the source path.
                DeleteFile(destinationFilePath, 0);
                throw;
            }
            catch (Exception ex)
            {
                throw new HmdConverterException($"Failed to convert.\r\n{conversionStatus.SourceFilePath}\r\n{ex.Message}", ex);
            }
        }

        /// <summary>
        /// index and all place this item's progress within the total progress; isDataDirectory is
        /// passed on to GetConverter to choose the converter.
        /// </summary>
        private void ConvertWithResultMessage(ConversionStatus conversionStatus, string destinationFilePath, int index, int all, bool isDataDirectory)
        {
            try
            {
                var converter = this.GetConverter(conversionStatus.SourceFilePath, isDataDirectory);
                Action<float> convertAction;

                // With a single item, the converter's progress goes to both callbacks unchanged.
                if (all == 1)
                {
                    convertAction = n =>
                    {
                        conversionStatus.ProgressReportCallback?.Invoke(n);
                        this.TotalProgressReportCallback?.Invoke(n);
                    };
                }
                else
                {
                    // Each item takes a 100/all slice of the total. For example, index 2 of 4
                    // gives overProgress 50, so converter progress 40 reports a total of 40 / 4 +
                    // 50 = 60.
                    float overProgress = (float)index / (float)all * 100f;

                    convertAction = n =>
                    {
                        conversionStatus.ProgressReportCallback?.Invoke(n);
                        this.TotalProgressReportCallback?.Invoke(n / all + overProgress);
                    };
                }

                converter.ProgressAction = convertAction;
                converter.CancellationToken = this.CancellationToken;
                // Called before every Convert call, after the progress action and cancellation
                // token are attached.
                ConverterOptionsSetup.ApplyAbfCompatibility();
                converter.Convert(conversionStatus.SourceFilePath, destinationFilePath);

                // Splitting runs only outside merge mode, so the merge base file stays a single
                // file for MeasurementFile to append to.
                if (this.ConvertOptions.AdditionalOptions?.ForceSplitByMeasurement == true && !this.isConverted)
                {
                    HiveFileSplitter.Split(destinationFilePath);
                }

                // Result messages are copied only when the converter produced a ConversionResult.
                if (converter.ConversionResult != null)
                {
                    conversionStatus.SetResultMessages(converter.ConversionResult.ResultMessageDict);
                }
            }
            catch (HiveLicenseCoreException coreEx)
            {
                // License errors are translated without deleting the destination.
                throw new HiveLicenseException(coreEx.Message);
            }
            catch (RawDataAccessException rawEx)
            {
                // Raw-data and conversion-core errors delete the partial destination and are
                // wrapped with the source path.
                DeleteFile(destinationFilePath, 0);
                throw new HmdConverterException($"Failed to convert.\r\n{conversionStatus.SourceFilePath}\r\n{rawEx.Message}", rawEx);
            }
            catch (HiveConversionCoreException convertEx)
            {
                DeleteFile(destinationFilePath, 0);
                throw new HmdConverterException($"Failed to convert.\r\n{conversionStatus.SourceFilePath}\r\n{convertEx.Message}", convertEx);
            }
            catch (Exception)
            {
                // Any other exception, including cancellation and HmdConverterException from
                // GetConverter, deletes the destination and is rethrown unchanged.
                DeleteFile(destinationFilePath, 0);
                throw;
            }
        }

        //===================================================================================

        private bool IsSupportedFormat(HeaderInfo headerInfo)
            => HeaderReader.IsCurrent(headerInfo, HiveProperties.SelectedFileFormatVersion, this.ConvertOptions); 

        /// <summary>
        /// The checks run in this order: analysis type set, statuses present, not running, not
        /// already finished. Each failure throws HmdConverterException.
        /// </summary>
        private void BeforeConvert()
        {
            // default here is the zero value of DesiredAnalysisType's type, meaning it was never
            // set.
            if (this.ConvertOptions.DesiredAnalysisType == default)
            {
                throw new HmdConverterException("Desired analysis type is empty. Please set analysis type from) ConvertOptions.");
            }

            if (this.ConversionStatuses == null || this.ConversionStatuses.Count == 0)
            {
                throw new HmdConverterException("File information has not been set.");
            }

            // Reuses the SetFiles guard so that a second Convert cannot start while one is
            // running.
            this.SetFilesInternal();

            if (this.isEnded)
            {
                throw new HmdConverterException("Converter has finished its job. Make a new converter instance.");
            }
        }

        /// <summary>
        /// Shared running guard for every SetFiles overload and for BeforeConvert.
        /// </summary>
        private void SetFilesInternal()
        {
            if (this.isConverting)
            {
                throw new HmdConverterException("Converter is converting now.");
            }
        }

        /// <summary>
        /// Retries a failed delete recursively: callers pass count 0, and each failure sleeps 100
        /// ms and retries with count + 1. After the attempt at count 50 (51 attempts, about 5 s of
        /// sleeping), the error is dropped silently. A missing file is a no-op.
        /// </summary>
        private void DeleteFile(string path, int count)
        {
            var _path = TempFiles.ToExtendedPath(path, true);

            if (File.Exists(_path))
            {
                try
                {
                    File.Delete(_path);
                }
                catch
                {
                    if (count < 50)
                    {
                        Thread.Sleep(100);
                        this.DeleteFile(path, count + 1);
                    }
                }
            }
        }

        /// <summary>
        /// When isDataDirectory is true, the HiveUpdate converter is returned without checking path
        /// lengths or detecting the file kind. Otherwise the detected kind is tested in a fixed
        /// order, and the first match loads its plugin subfolder and returns that factory's
        /// converter.
        /// </summary>
        private IRawDataConverter GetConverter(string filepath, bool isDataDirectory)
        {
            // Because baseDirectory is empty, every subfolder passed to SetSubFolders is a
            // relative path such as "plugins/Mz" (joined with the platform separator).
            var baseDirectory = string.Empty;

            if (isDataDirectory)
            {
                // Hive Update
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "HiveUpdate") });
                return HiveUpdateConverterFactory.CreateHiveUpdateConverter(this.ConvertOptions);
            }
            else
            {
                this.CheckSourceFilePath(filepath);
            }

            var fileKind = FileKindDetector.Detect(filepath);

            // An undetectable file gets a specific message if it ends in ".run"
            // (case-insensitive), otherwise a generic "not found" message.
            if (fileKind == null)
            {
                if (filepath.ToLower().EndsWith(".run"))
                {
                    throw new HmdConverterException($"Failed to find the raw data file or directory.\r\n{filepath}" +
                        $"\r\nFile extension \".run\" is reserved by Agilent ChemStation. " +
                        $"\r\nYou may not be able to convert to HMD format directly, please convert to CSV format first by ChemStation or other software, then convert to HMD format.");
                }
                else
                {
                    throw new HmdConverterException("Failed to find the raw data file or directory: " + filepath);
                }
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.AbfV1)
            {
                // ABF (version 1)
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "AbfFactory") });
                return AbfV1ConverterFactory.CreateAbfV1Converter(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.AbfV2)
            {
                // ABF (version 2)
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "AbfFactory") });
                return AbfConverterFactory.CreateAbfConverter(this.ConvertOptions);
            }

            // This manufacturer check comes after both ABF checks but before every other record
            // check, so any Shimadzu file that is not ABF goes to the Shimadzu factory.
            if (fileKind.GetInstrumentManufacturer() == InstrumentManufacturers.Shimadzu)
            {
                // Shimadzu
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "LabSolutions") });
                return ShimadzuConverterFactory.Create(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.Wiff)
            {
                // Sciex WIFF
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "WiffFactory") });
                return SciexWiffConverterFactory.Create(this.ConvertOptions);
            }

            // MzData is detected but always rejected with the same message as an unknown kind.
            if (fileKind.GetSourceRecord() == SpectrumRecord.AgilentMzData)
            {
                // Agilent MzData
                throw new HmdConverterException($"Failed to find the converter.\r\n{filepath}");
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.AgilentMassHunter)
            {
                // Agilent MassHunter (.d)
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "MassHunter") });
                return AgilentMassHunterConverterFactory.Create(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.AgilentChemStation)
            {
                // Agilent ChemStation
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "ChemStation") });
                return AgilentConverterFactory.CreateAgilentConverter(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.BrukerCompass)
            {
                // Bruker D
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "BrukerSdk") });
                return BrukerCompassConverterFactory.CreateBrukerConverter(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.BrukerTsf || fileKind.GetSourceRecord() == SpectrumRecord.BrukerTdf)
            {
                // Bruker TIMS
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "BrukerSdk") });
                return BrukerTimsConverterFactory.Create(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.WatersRaw)
            {
                // Waters Raw (MassLynx or UNIFI)
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "Waters") });
                return WatersConverterFactory.Create(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.ThermoFisher)
            {
                // Thermo Fisher Raw
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "ThermoFisher") });
                return ThermoFisherConverterFactory.Create(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.NetCdf)
            {
                // NetCDF
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "Mz") });
                return NetCdfConverterFactory.CreateNetCdfConverter(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.MzML)
            {
                // MzML
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "Mz") });
                return ConverterFactory.CreateConverter(this.ConvertOptions);
            }

            if (fileKind.GetSourceRecord() == SpectrumRecord.MzXML)
            {
                // MzXML
                ConverterAssemblyLoader.SetSubFolders(new[] { baseDirectory, Path.Combine(baseDirectory, "plugins", "Mz") });
                return MzXmlConverterFactory.CreateMzXmlConverter(this.ConvertOptions);
            }

            // Reached when the kind was detected but matched none of the branches above.
            throw new HmdConverterException($"Failed to find the converter.\r\n{filepath}");
        }

        /// <summary>
        /// Enforces a limit of fewer than 260 characters: on the file path and, for .wiff, on its
        /// ".scan" companion, or on the directory path and every file found anywhere under it. A
        /// path of exactly 260 characters is rejected, and 259 passes.
        /// </summary>
        private void CheckSourceFilePath(string sourceFilePath)
        {
            var _sourceFilePath = TempFiles.ToExtendedPath(sourceFilePath, false);

            if (File.Exists(_sourceFilePath))
            {
                // CheckSourceFilePath
                sourceFilePath = TempFiles.ToStandardPath(sourceFilePath);

                if (sourceFilePath.Length >= 260)
                {
                    throw new HmdConverterException($"The length of file path must be less than 260.\r\n{sourceFilePath}");
                }

                if (Path.GetExtension(sourceFilePath).ToLower() == ".wiff")
                {
                    // The companion path is the full file name plus ".scan", such as
                    // "a.wiff.scan"; it is checked only if that file exists.
                    var wiffScanFilePath = sourceFilePath + ".scan";
                    var _wiffScanFilePath = TempFiles.ToExtendedPath(wiffScanFilePath, true);

                    if (File.Exists(_wiffScanFilePath) && wiffScanFilePath.Length >= 260)
                    {
                        throw new HmdConverterException($"The length of file path must be less than 260.\r\n{sourceFilePath}\r\n{wiffScanFilePath}");
                    }
                }
            }

            // Here sourceFilePath is still the value passed in, since only the file branch
            // converts it with ToStandardPath.
            if (Directory.Exists(_sourceFilePath))
            {
                // CheckSourceDirectoryPath
                if (sourceFilePath.Length >= 260)
                {
                    throw new HmdConverterException($"The length of directory path must be less than 260.\r\n{sourceFilePath}");
                }

                // Enumerates files recursively, so a deep tree is scanned completely before
                // conversion starts.
                var filepathList = Directory.GetFiles(_sourceFilePath, "*", SearchOption.AllDirectories);

                foreach (var path in filepathList)
                {
                    if (path.Length >= 260)
                    {
                        throw new HmdConverterException($"The length of file path in directory must be less than 260.\r\n{sourceFilePath}");
                    }
                }

            }
        }

        /// <summary>
        /// Trims every trailing '\' or '/' before ToStandardPath, so "D:\out\a.hmd\" and
        /// "D:\out\a.hmd" end up the same.
        /// </summary>
        private string ConcatWithoutDirectorySeparator(string path)
        {
            return TempFiles.ToStandardPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        private void CheckFilePath(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            // Uses ordinal string equality, so paths that differ only in letter case count as
            // different.
            if (sourceFilePath == destinationFilePath)
            {
                throw new HmdConverterException("Input and output paths must be different.");
            }

            CheckSourceExistence(sourceFilePath);
            CheckDestinationExistence(destinationFilePath, overwrite);
        }

        private void CheckFilesPath(IReadOnlyList<string> sourceFilePaths, string destinationFilePath, bool overwrite)
        {
            var _destinationFilePath = destinationFilePath;

            // A null or empty list is rejected before any comparison.
            if (sourceFilePaths == null || sourceFilePaths.Count == 0)
            {
                throw new HmdConverterException("List of source files must be specify");
            }

            // Rejects the list if any source equals the shared destination.
            if (sourceFilePaths.Any(n => n == _destinationFilePath))
            {
                throw new HmdConverterException("Input and output paths must be different.");
            }

            CheckSourceExistence(sourceFilePaths);
            CheckDestinationExistence(_destinationFilePath, overwrite);
        }

        private void CheckFilesPath(IReadOnlyList<(string SourceFilePath, string DestinationFilePath)> filePathPairs, bool overwrite)
        {
            if (filePathPairs == null || filePathPairs.Count == 0)
            {
                throw new HmdConverterException("List of file path information must not be empty.");
            }

            // Rejects the list if any single pair has equal source and destination; duplicates
            // across pairs are not checked here.
            if (filePathPairs.Any(n => n.SourceFilePath == n.DestinationFilePath))
            {
                throw new HmdConverterException("Input and output paths must be different.");
            }

            CheckSourceExistence(filePathPairs.Select(n => n.SourceFilePath).ToList());
            CheckDestinationExistence(filePathPairs.Select(n => n.DestinationFilePath).ToList(), overwrite);
        }

        /// <summary>
        /// Collects every missing path before throwing, so one message reports them all, such as
        /// "Failed to find 2 raw data files or directories." followed by the two paths.
        /// </summary>
        private void CheckSourceExistence(IReadOnlyList<string> sourceFilePaths)
        {
            List<string> notFindPaths = new List<string>();

            foreach (var path in sourceFilePaths)
            {
                var _path = TempFiles.ToExtendedPath(path, true);

                if (!File.Exists(_path) && !Directory.Exists(_path))
                {
                    notFindPaths.Add(path);
                }
            }

            if (notFindPaths.Count > 0)
            {
                throw new HmdConverterException
                (
                    $"Failed to find {notFindPaths.Count} raw data files or directories." +
                    $"{Environment.NewLine}" +
                    $"{Environment.NewLine}" +
                    $"{string.Join(Environment.NewLine, notFindPaths)}"
                );
            }
        }

        private void CheckSourceExistence(string sourceFilePath)
        {
            var _sourceFilePath = TempFiles.ToExtendedPath(sourceFilePath, true);

            if (!File.Exists(_sourceFilePath) && !Directory.Exists(_sourceFilePath))
            {
                throw new HmdConverterException
                (
                    $"Failed to find the raw data file or directory.\r\n{sourceFilePath}"
                );
            }
        }

        /// <summary>
        /// Checks in order: the parent directory exists, an existing file is allowed only with
        /// overwrite, and the destination is never an existing directory, even when overwrite is
        /// true.
        /// </summary>
        private void CheckDestinationExistence(string destinationFilePath, bool overwrite)
        {
            var _destinationFilePath = TempFiles.ToExtendedPath(destinationFilePath, true);

            if (!Directory.Exists(Path.GetDirectoryName(_destinationFilePath)))
            {
                // The message shows the directory from the path as given, not from the extended
                // form.
                var outputDir = Path.GetDirectoryName(destinationFilePath);

                throw new HmdConverterException
                (
                    $"Output directory does not exist.{Environment.NewLine}" +
                    $"{outputDir}{Environment.NewLine}" +
                    $"Please create the output directory before conversion."
                );
            }

            if (!overwrite && File.Exists(_destinationFilePath))
            {
                throw new HmdConverterException
                (
                    $"Output file already exists." +
                    $"\r\n{destinationFilePath}" +
                    $"\r\nPlease specify another destination file path, or specify overwrite if destination file exists."
                );
            }

            if (Directory.Exists(_destinationFilePath))
            {
                throw new HmdConverterException
                (
                    $"Output file already exists." +
                    $"\r\n{destinationFilePath}" +
                    $"\r\nPlease specify another destination file path as the output file is a directory."
                );
            }
        }

        /// <summary>
        /// Collects three kinds of problems for every destination, de-duplicates each kind, and
        /// throws once, with the sections separated by blank lines. For example, two outputs in the
        /// same missing directory are listed once, with a count of 1.
        /// </summary>
        private void CheckDestinationExistence(IReadOnlyList<string> destinationFilePaths, bool overwrite)
        {
            var sb = new StringBuilder();

            List<string> notFindOutputDirs = new List<string>();
            List<string> existedHmdFiles = new List<string>();
            List<string> existedOutputDirs = new List<string>();

            foreach (var path in destinationFilePaths)
            {
                var _path = TempFiles.ToExtendedPath(path, true);

                if (!Directory.Exists(Path.GetDirectoryName(_path)))
                {
                    var outputDir = Path.GetDirectoryName(path);

                    notFindOutputDirs.Add(outputDir);
                }

                if (!overwrite && File.Exists(_path))
                {
                    existedHmdFiles.Add(path);
                }

                if (Directory.Exists(_path))
                {
                    existedOutputDirs.Add(path);
                }
            }

            if (notFindOutputDirs.Count > 0 || existedHmdFiles.Count > 0 || existedOutputDirs.Count > 0)
            {
                sb = new StringBuilder();

                if (notFindOutputDirs.Count > 0)
                {
                    var distinctPaths = notFindOutputDirs.Distinct().ToList();

                    sb.AppendLine($"Output directory/ies does not exist. ({distinctPaths.Count} capacity)");
                    sb.AppendLine(string.Join(Environment.NewLine, distinctPaths) ?? string.Empty);
                }
                
                if (existedHmdFiles.Count > 0)
                {
                    // A blank line is added only when an earlier section already wrote text.
                    if (sb.Length > 0) sb.AppendLine();

                    var distinctPaths = existedHmdFiles.Distinct().ToList();

                    sb.AppendLine($"Output file/s already exists. ({distinctPaths.Count} capacity)");
                    sb.AppendLine(string.Join(Environment.NewLine, distinctPaths) ?? string.Empty);
                }
                
                if (existedOutputDirs.Count > 0)
                {
                    if (sb.Length > 0) sb.AppendLine();

                    var distinctPaths = existedOutputDirs.Distinct().ToList();

                    sb.AppendLine($"Output file/s already exists as a directory. ({distinctPaths.Count} capacity)");
                    sb.AppendLine(string.Join(Environment.NewLine, distinctPaths) ?? string.Empty);
                }

                throw new HmdConverterException(sb.ToString());
            }
        }

        #endregion
    }
}
