using Telrarel.Hive.Converter.Status;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Exceptions;
using Telrarel.Hive.Common;
using Telrarel.Hive.Common.Algorithms;
using Telrarel.Hive.Common.Arrow;
using Telrarel.Hive.Common.Arrow.Files;
using Telrarel.Hive.Common.Values;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Telrarel.Hive.Converter.Internal;
using Telrarel.Hive.DataAccess.Arrow;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.Files;
using System.Linq;

namespace Telrarel.Hive.Converter
{
	/// <summary>
	/// The class manages conversion between raw data and desired format.
	/// </summary>
	public class HiveConverter
	{
		/// <summary>
		/// One stopwatch per instance is restarted at each conversion, so TotalElapsedTime covers
		/// only the most recent run.
		/// </summary>
		private Stopwatch stopWatch = new Stopwatch();

		/// <summary>
		/// Null until a SetFiles overload runs; every overload replaces the list, so statuses from
		/// an earlier run are not kept.
		/// </summary>
		List<ConversionStatus> conversionStatuses;

		/// <summary>
		/// The get function of status.
		/// </summary>
		public IReadOnlyList<ConversionStatus> ConversionStatuses => conversionStatuses;

		/// <summary>
		/// The action that the value between 0 and 100 is reported.
		/// </summary>
		public Action<float> TotalProgressReportAction { get; set; }

		private TimeSpan? totalElapsedTime;

		/// <summary>
		/// The total elapsed time of the last conversion.
		/// </summary>
		public TimeSpan? TotalElapsedTime { get => totalElapsedTime; }

		/// <summary>
		/// The token to support cancellation.
		/// </summary>
		public CancellationToken CancellationToken { get; set; }

		private HiveConverterOptions _hiveConverterOptions = new HiveConverterOptions();

		/// <summary>
		/// HiveConverter options.
		/// </summary>
		public HiveConverterOptions HiveConverterOptions { get => _hiveConverterOptions; set => _hiveConverterOptions = value; }


		/// <summary>
		/// Initialize a new instance with default values.
		/// </summary>
		public HiveConverter()
		{
			LicenceManager.Confirm();
		}

		/// <summary>
		/// True only for the overload that joins many sources into one destination; Convert_ uses
		/// it to choose between concatenating and converting each pair separately.
		/// </summary>
		internal bool _isMultipleSourceFile;
		/// <summary>
		/// Set before the work starts and cleared in the finally block of Convert_, so SetFiles and
		/// a second Convert fail while a run is in progress, even one running in the background.
		/// </summary>
		internal bool _isBusy;
		/// <summary>
		/// Once a run has finished, SetFiles must be called again before the next Convert.
		/// </summary>
		internal bool isConvertCompleted;

		private static readonly string assemblyDirName = "Plugins";
		private static readonly string manufacturerOptionsName = nameof(HiveConverterOptions.ManufacturerOptions);

		private static string baseDir;

		/// <summary>
		/// Subfolders under baseDir that the assembly resolver searches. GetConverter swaps this
		/// array for each file type, so the folder searched depends on the format converted last
		/// in the current execution flow; concurrent conversions each keep their own value.
		/// The empty entry always keeps baseDir itself in the search.
		/// </summary>
		private static readonly AsyncLocal<string[]> plusDirsLocal = new AsyncLocal<string[]>();
		private static string[] plusDirs { get => plusDirsLocal.Value ?? new[] { string.Empty }; set => plusDirsLocal.Value = value; }

		/// <summary>
		/// Registering the handler in the static constructor makes it run once per AppDomain,
		/// before any instance can ask for a plugin converter.
		/// </summary>
		static HiveConverter()
		{
			baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyDirName);

			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}

		/// <summary>
		/// Resolves assemblies from the plugin directories.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			var name = new AssemblyName(args.Name);

			// Returning null hands the lookup back to the runtime's other probing.
			if (string.IsNullOrEmpty(baseDir))
				return null;

			// Satellite resource lookups are skipped so that a missing culture assembly is not
			// searched for in the plugin folders.
			if (name.Name.EndsWith(".resources"))
				return null;

			foreach (var plusDir in plusDirs)
			{
				// The folders are tried in order and the first file that exists wins, so baseDir
				// has priority over the format-specific subfolder.
				var libFolderPath = Path.Combine(Path.Combine(baseDir, plusDir), $"{name.Name}.dll");
				if (File.Exists(libFolderPath))
					return Assembly.LoadFrom(libFolderPath);
			}

			return null;
		}

		/// <summary>
		/// Sets a source and destination file path.
		/// </summary>
		/// <param name="sourceFilePath">File path of a source file.</param>
		/// <param name="destinationFilePath">File path of a destination file.</param>
		/// <param name="overwrite">Existing file will be overwritten if its value is <c>true</c>, otherwise thrown an exception.</param>
		/// <exception cref="System.ArgumentException"><paramref name="sourceFilePath"/> is the same as <paramref name="destinationFilePath"/>.</exception>
		/// <exception cref="Exceptions.HiveException"><paramref name="sourceFilePath"/> does not exist, or its parent directory of <paramref name="destinationFilePath"/> does not exist, or the file of <paramref name="destinationFilePath"/> exists, but <paramref name="overwrite"/> is <c>false</c>.</exception>
		public void SetFiles(string sourceFilePath, string destinationFilePath, bool overwrite)
		{
			ThrowExceptionIfIsBusy();

			conversionStatuses = new List<ConversionStatus>();

			// Both paths are made fully qualified before the comparison, so the same file written
			// in relative and absolute form is still caught.
			sourceFilePath = GetFullPath(sourceFilePath);
			destinationFilePath = GetFullPath(destinationFilePath);
			CheckSameFilePaths(sourceFilePath, destinationFilePath);
			CheckPaths(sourceFilePath);
			CheckPaths(destinationFilePath, overwrite);

			conversionStatuses.Add(new ConversionStatus(sourceFilePath, destinationFilePath));

			totalElapsedTime = null;
			_isMultipleSourceFile = false;
			isConvertCompleted = false;
		}

		/// <summary>
		/// Sets source and destination file paths.
		/// </summary>
		/// <param name="sourceFilePaths">File paths of source files. The order of files are concatnated in the related destination file.</param>
		/// <param name="destinationFilePath">Destination file path.</param>
		/// <param name="overwrite">Existing file will be overwritten if its value is <c>true</c>, otherwise thrown an exception.</param>
		/// <exception cref="System.ArgumentException"><paramref name="sourceFilePaths"/> is <c>null</c> or empty. Or, an element of <paramref name="sourceFilePaths"/> contains the file path equal to <paramref name="destinationFilePath"/>.</exception>
		/// <exception cref="Exceptions.HiveException"><paramref name="sourceFilePaths"/> does not exist, or its parent directory of <paramref name="destinationFilePath"/> does not exist, or the file of <paramref name="destinationFilePath"/> exists, but <paramref name="overwrite"/> is <c>false</c>.</exception>
		public void SetFiles(IReadOnlyList<string> sourceFilePaths, string destinationFilePath, bool overwrite)
		{
			ThrowExceptionIfIsBusy();

			conversionStatuses = new List<ConversionStatus>();

			// ToList makes the list concrete, so the paths are normalised only once for the checks
			// and the status list below.
			sourceFilePaths = sourceFilePaths.Select(path => GetFullPath(path)).ToList();
			destinationFilePath = GetFullPath(destinationFilePath);
			CheckSameFilePaths(sourceFilePaths, destinationFilePath);
			CheckPaths(sourceFilePaths);
			CheckPaths(destinationFilePath, overwrite);

			// Every status shares the one destination. Convert_ reads it from the first entry.
			conversionStatuses = sourceFilePaths.Select(path => new ConversionStatus(path, destinationFilePath)).ToList();

			totalElapsedTime = null;
			_isMultipleSourceFile = true;
			isConvertCompleted = false;
		}

		/// <summary>
		/// Sets pairs of source and destination file paths.
		/// </summary>
		/// <param name="sourceDestinationFilePaths">Pairs of source file path and destination file path.</param>
		/// <param name="overwrite">Existing file will be overwritten if its value is <c>true</c>, otherwise thrown an exception.</param>
		/// <exception cref="System.ArgumentException"><paramref name="sourceDestinationFilePaths"/> is <c>null</c> or empty. Or, an element of <paramref name="sourceDestinationFilePaths"/> contains the same file path.</exception>
		/// <exception cref="Exceptions.HiveException"><paramref name="sourceDestinationFilePaths"/> does not exist, or its parent directory of destination file paths do not exist, or the any destination file path exists, but <paramref name="overwrite"/> is <c>false</c>.</exception>
		public void SetFiles(IReadOnlyList<(string source, string destination)> sourceDestinationFilePaths, bool overwrite)
		{
			ThrowExceptionIfIsBusy();

			conversionStatuses = new List<ConversionStatus>();

			// The pairs are normalised first, so the pairwise check compares the fully qualified
			// forms of each source and destination.
			sourceDestinationFilePaths = sourceDestinationFilePaths.Select(sdp => (GetFullPath(sdp.source), GetFullPath(sdp.destination))).ToList();
			CheckPaths(sourceDestinationFilePaths, overwrite);

			conversionStatuses = sourceDestinationFilePaths.Select(sd => new ConversionStatus(sd.source, sd.destination)).ToList();

			totalElapsedTime = null;
			_isMultipleSourceFile = false;
			isConvertCompleted = false;
		}


		private void ThrowExceptionIfBeforeCanConvert()
		{
			// The check runs before the busy flag is set, so a failed precondition leaves the
			// converter free to use.
			if (HiveConverterOptions.DesiredAnalysisType == AnalysisTypes.None)
				throw new HiveException("Option of analysis types is empty.");

			if (conversionStatuses == null || conversionStatuses.Count == 0)
				throw new HiveException("Source and destination file paths have not been set.");

			ThrowExceptionIfIsBusy();

			if (isConvertCompleted)
				throw new HiveException("Source and destination file paths have to be set after reset.");
		}

		private void ThrowExceptionIfIsBusy()
		{
			if (_isBusy)
				throw new HiveException("Converter is busy.");
		}

		/// <summary>
		/// Convert raw data to mass-spectrum file in arrow format according to the value of <seealso cref="SetFiles(IReadOnlyList{string}, string, bool)"/>.
		/// The method blocks to return until conversion is done.
		/// </summary>
		public void Convert()
		{
			ThrowExceptionIfBeforeCanConvert();

			_isBusy = true;

			Convert_();
		}

		private void Convert_()
		{
			stopWatch.Restart();

			try
			{
				// The first source is written straight to the destination. Each later source is
				// appended to it in list order, so the output keeps the order of sourceFilePaths.
				if (_isMultipleSourceFile)
				{
					var destinationFilePath = conversionStatuses[0].DestinationFilePath;

					Convert(conversionStatuses[0], destinationFilePath, 0, conversionStatuses.Count);
					for (var i = 1; i < conversionStatuses.Count; i++)
					{
						// An input that is already in the Arrow streaming format is appended as it
						// is, without conversion.
						if (Path.GetExtension(conversionStatuses[i].SourceFilePath) == FileExtensions.ArrowStreamingFormat)
						{
							Concatenate_Arrow_RecordBatches(destinationFilePath, conversionStatuses[i].SourceFilePath);
						}
						else
						{
							// Other inputs are converted to a temporary file first, then appended,
							// then deleted.
							var sourceFilePath = Path.GetTempFileName();

							Convert(conversionStatuses[i], sourceFilePath, i, conversionStatuses.Count);
							Concatenate_Arrow_RecordBatches(destinationFilePath, sourceFilePath);
							File.Delete(sourceFilePath);
						}
					}
				}
				else
				{
					for (var i = 0; i < conversionStatuses.Count; i++)
						Convert(conversionStatuses[i], conversionStatuses[i].DestinationFilePath, i, conversionStatuses.Count);
				}
			}
			catch
			{
				// A partly joined output is removed after a failure. A delete that fails is
				// ignored so that the original exception is the one rethrown.
				if (_isMultipleSourceFile)
				{
					var destinationFilePath = conversionStatuses[0].DestinationFilePath;
					if (File.Exists(destinationFilePath))
						try
						{
							File.Delete(destinationFilePath);
						}
						catch { }
				}
				// Every progress callback is reset to 0 before the exception is rethrown, so
				// listeners do not show a stale value.
				foreach (var ref_each in conversionStatuses)
					ref_each.ProgressReportAction?.Invoke(0);
				TotalProgressReportAction?.Invoke(0);
				throw;
			}
			finally
			{
				// The flag is cleared on both success and failure, so a failed run still lets the
				// caller set files and try again.
				_isBusy = false;

				stopWatch.Stop();
				totalElapsedTime = stopWatch.Elapsed;
			}

			// This point is reached only when no exception was thrown, so a failed run can be
			// retried without calling SetFiles again.
			isConvertCompleted = true;
		}

		private void Convert(ConversionStatus conversionStatus, string destinationFilePath, int iCurrent, int count)
		{
			try
			{
				var reader = GetConverter(conversionStatus.SourceFilePath);
				// With one file the converter's own progress (0-100) is also the total progress.
				reader.ProgressAction = count == 1 ? (Action<float>)(f =>
				{
					conversionStatus.ProgressReportAction?.Invoke(f);
					TotalProgressReportAction?.Invoke(f);
				}) : (f =>
				{
					// With several files each one takes an equal share of the total. For example,
					// with file 1 of 4 at 50% the total is 50/4 + 25 = 37.5.
					float dProgressCurrent = ((float)iCurrent / count) * 100f;
					conversionStatus.ProgressReportAction?.Invoke(f);
					TotalProgressReportAction?.Invoke((f / count) + dProgressCurrent);
				});
				reader.CancellationToken = CancellationToken;
				reader.Convert(conversionStatus.SourceFilePath, destinationFilePath);
				if (reader.ConversionResult != null)
					conversionStatus.SetConversionResult(reader.ConversionResult.ResultMessageDict);
			}
			catch (Exception)
			{
				// Any partial output from this file is deleted. For joined runs this is the
				// temporary file or, for the first file, the shared destination.
				if (File.Exists(destinationFilePath))
					try
					{
						File.Delete(destinationFilePath);
					}
					catch { }
				throw;
			}
		}

		/// <summary>
		/// Convert raw data to mass-spectrum file in arrow format according to the value of <seealso cref="SetFiles(IReadOnlyList{string}, string, bool)"/>.
		/// The method returns a Task without waiting for conversion to complete.
		/// </summary>
		public async Task ConvertAsync()
		{
			ThrowExceptionIfBeforeCanConvert();

			_isBusy = true;

			// Task.Run keeps the blocking conversion off the caller's thread. The preconditions
			// above still throw synchronously, inside the returned task.
			await Task.Run(Convert_).ConfigureAwait(false);
		}

		internal void Concatenate_Arrow_RecordBatches(string destinationFilePath, string appendFilePath)
		{
			Basic.Concatenate_Arrow_RecordBatches(destinationFilePath, appendFilePath);
		}

		/// <summary>
		/// Returns an instance of <seealso cref="IRawDataConverter"/> corresponding to the extension of file or the information in a directory specified by <paramref name="sourceFilePath"/>.
		/// </summary>
		/// <param name="sourceFilePath">Source file path.</param>
		/// <returns></returns>
		/// <exception cref="Exceptions.HiveException">A given file is not supported.</exception>
		private IRawDataConverter GetConverter(string sourceFilePath)
		{
			var fileType = hPath.GetFileType(sourceFilePath);
			if (fileType == null)
			{
				// A plain .wiff extension gets its own message telling the user that only .wiff2
				// is accepted.
				if (sourceFilePath.ToLower().EndsWith(".wiff"))
					throw new HiveException("The file is not supported: " + sourceFilePath + "." + Environment.NewLine + "Only .wiff2 is supported.");

				throw new HiveException("The file is not supported: " + sourceFilePath);
			}
			if (fileType.Value == FileTypes.Arrow)
				return new ArrowConverter();
			if (fileType.Value == FileTypes.AbfV1)
			{
				// plusDirs is set before the converter is created, so the assembly resolver can
				// find that format's dependencies when the converter type first loads.
				plusDirs = new[] { string.Empty, Path.Combine(Constants.InternalDirPath, Constants.AbfV1Dir) };
				return AbfV1ConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.AbfV2)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.InternalDirPath, "netstandard2.0") };
				return AbfV2ConverterUtils.GetConverter(HiveConverterOptions);
			}
			// All Agilent file types are matched by manufacturer rather than by exact type, and
			// this check comes before the mzML and later checks.
			if (fileType.GetManufacturer() == InstrumentManufacturers.Agilent)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.AgilentDir) };
				return AgilentConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.Mzml)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.MzMltDir) };
				return MzmlConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.Mzxml)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.MzXmlDir) };
				return MzXmlConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.Netcdf)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.MzNetCdfDir) };
				return NetCdfConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.BrukerD)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.BrukerDir) };
				return BrukerConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.SscxWiffV1)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.SciexWiffDir) };
				return SciexWiffConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.SscxWiffV2)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.SciexWiff2Dir) };
				return SciexWiff2ConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.ShimadzuQgd)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.ShimadzuDir) };
				return ShimadzuConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.ThermoFisherRaw)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.ThermoFisherScientificDir) };
				return ThermoFisherConverterUtils.GetConverter(HiveConverterOptions);
			}
			if (fileType.Value == FileTypes.WatersRaw)
			{
				plusDirs = new[] { string.Empty, Path.Combine(Constants.Version10ReqDirPath, Constants.WatersDir) };
				return WatersConverterUtils.GetConverter(HiveConverterOptions);
			}
			throw new HiveException("The file is not supported: " + sourceFilePath);
		}


		/// <summary>
		/// Converts a path into fully qualified form.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private string GetFullPath(string path)
		{
			// Trailing separators are trimmed so that a directory input given with or without a
			// final slash normalises to the same string.
			return Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		}

		/// <summary>
		/// Confirms that <paramref name="sourceFilePath"/> is not the same as <paramref name="destinationFilePath"/>.
		/// </summary>
		/// <param name="sourceFilePath"></param>
		/// <param name="destinationFilePath"></param>
		private void CheckSameFilePaths(string sourceFilePath, string destinationFilePath)
		{
			// This is an ordinal, case-sensitive comparison, so paths that differ only in letter
			// case are not treated as the same.
			if (sourceFilePath == destinationFilePath)
				throw new ArgumentException("The source file path and destination file path are the same.");
		}

		private void CheckSameFilePaths(IReadOnlyList<string> sourceFilePath, string destinationFilePath)
		{
			if (sourceFilePath == null || sourceFilePath.Count == 0)
				throw new ArgumentException("The source file paths are empty.");

			if (sourceFilePath.Any(path => path == destinationFilePath))
				throw new ArgumentException("The source file path and destination file path are the same.");
		}

		private void CheckPaths(IReadOnlyList<(string source, string destination)> sourceDestinationFilePaths, bool overwrite)
		{
			if (sourceDestinationFilePaths == null || sourceDestinationFilePaths.Count == 0)
				throw new ArgumentException("The source and destination file paths are empty.");

			if (sourceDestinationFilePaths.Any(sd => sd.source == sd.destination))
				throw new ArgumentException("The source file path and destination file path are the same.");

			CheckPaths(sourceDestinationFilePaths.Select(s_d => s_d.source).ToList());
			CheckPaths(sourceDestinationFilePaths.Select(s_d => s_d.destination).ToList(), overwrite);
		}

		private void CheckPaths(IReadOnlyList<string> filePaths)
		{
			var errorFilePaths = new List<string>();
			foreach (var filePath in filePaths)
			{
				// Either an existing file or an existing directory counts, because some raw
				// formats are directories.
				if (!File.Exists(filePath) && !Directory.Exists(filePath))
					errorFilePaths.Add(filePath);
			}
			if (errorFilePaths.Count > 0)
			{
				// All missing inputs are gathered and reported together in one exception rather
				// than failing on the first.
				throw new HiveException($"{errorFilePaths.Count} input file(s) are missing." + Environment.NewLine +
					string.Join(Environment.NewLine, errorFilePaths));
			}
		}

		private void CheckPaths(string filePath)
		{
			if (!File.Exists(filePath) && !Directory.Exists(filePath))
				throw new HiveException("The input '" + filePath + "' is missing.");
		}

		private void CheckPaths(string destinationFilePath, bool overwrite)
		{
			var destinationDirPath = Path.GetDirectoryName(destinationFilePath);
			if (!Directory.Exists(destinationDirPath))
				throw new HiveException("The destination directory '" + destinationDirPath + "' does not exist.");

			if (!overwrite)
			{
				if (File.Exists(destinationFilePath))
					throw new HiveException("The file path '" + destinationFilePath + "' already exists.");
			}
			// A directory at the destination path is rejected even when overwrite is true.
			if (Directory.Exists(destinationFilePath))
				throw new HiveException("The file path '" + destinationFilePath + "' already exists as a directory.");
		}

		private void CheckPaths(IReadOnlyList<string> destinationFilePaths, bool overwrite)
		{
			var noExistsDestinationDirPaths = new List<string>();
			var existsDestinationFilePaths = new List<string>();
			var existsDestinationDirPaths = new List<string>();
			foreach (var destinationFilePath in destinationFilePaths)
			{
				var destinationDirPath = Path.GetDirectoryName(destinationFilePath);
				if (!Directory.Exists(destinationDirPath))
					noExistsDestinationDirPaths.Add(destinationDirPath);

				if (!overwrite)
				{
					if (File.Exists(destinationFilePath))
						existsDestinationFilePaths.Add(destinationFilePath);
				}
				if (Directory.Exists(destinationFilePath))
					existsDestinationDirPaths.Add(destinationFilePath);
			}


			if (noExistsDestinationDirPaths.Count > 0 || existsDestinationFilePaths.Count > 0 || existsDestinationDirPaths.Count > 0)
			{
				var sb = new StringBuilder();
				if (noExistsDestinationDirPaths.Count > 0)
				{
					// Distinct is used because several destinations can share one missing parent
					// folder.
					var ss = noExistsDestinationDirPaths.Distinct().ToList();
					sb.AppendLine($"The {ss.Count} destination directories do not exist.");
					sb.AppendLine(string.Join(Environment.NewLine, ss) ?? string.Empty);
				}
				if (existsDestinationFilePaths.Count > 0)
				{
					if (sb.Length > 0) sb.AppendLine();
					var ss = existsDestinationFilePaths.Distinct().ToList();
					sb.AppendLine($"The {ss.Count} file paths already exist.");
					sb.AppendLine(string.Join(Environment.NewLine, ss) ?? string.Empty);
				}
				if (existsDestinationDirPaths.Count > 0)
				{
					if (sb.Length > 0) sb.AppendLine();
					var ss = existsDestinationDirPaths.Distinct().ToList();
					sb.AppendLine($"The {ss.Count} file paths already exist as a directories.");
					sb.AppendLine(string.Join(Environment.NewLine, ss) ?? string.Empty);
				}
				throw new HiveException(sb.ToString());
			}
		}
	}
}
