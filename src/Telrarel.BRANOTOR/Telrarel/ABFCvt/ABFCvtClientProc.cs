/*
 * Converts vendor raw files into ABF-family output by starting a separate conversion server
 * process and driving it over a named pipe. Each Convert* call sets the mode fields, fills a task
 * queue and calls ConvertCommand, which runs three stages in order and stops at the first error.
 * BeforeStartServer checks every queued task, StartServer launches the server with the pipe name
 * and option switches on its command line, and StartPipeConnection exchanges tab-separated lines
 * with the server until it signals exit or closes the pipe. With a BackgroundWorker the pipe
 * session runs on its own thread while the caller polls for cancellation; without one it runs on
 * the calling thread. Warnings, errors and progress from the pipe gather in one result object,
 * which the Convert* call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Text.RegularExpressions;
using Telrarel.BRANOTOR;
using Telrarel.BRANOTOR.ShimadzuIoModule;


namespace Telrarel.ABFCvt
{
  /// <summary>
  /// One instance serves one raw file type and one pipe name; its mode fields, queue and result are
  /// overwritten by each Convert* call, so concurrent calls on the same instance would share them.
  /// </summary>
  public class ABFCvtClientProc
  {
    /// <summary>
    /// Static, so it affects every instance: when true, the server starts in a visible shell window
    /// with -DEBUG instead of with hidden, redirected streams.
    /// </summary>
    public static bool DEBUG = false;
    /// <summary>
    /// Static switch that silences every console trace in this class for all instances.
    /// </summary>
    public static bool SILENT = true;

    // ===== Acceptable Rawfile Type Info ======

    /// <summary>
    /// RawType for which this client is acceptable to convert
    /// </summary>
    public RawFileType RawFileTypeAcceptable { get; private set; }
    /// <summary>
    /// Classifies each source path during validation; a source is accepted only when its detected
    /// type equals RawFileTypeAcceptable.
    /// </summary>
    RawFileTypeDict __rawFileTypeDict = new RawFileTypeDict(singleton: true);


    // ===== Process =========

    /// <summary> Server process path </summary>
    public string ServerProgPath { get; private set; }

    /// <summary> pipe name </summary>
    public string PipeName { get; private set; }


    // ===== Input and output =====

    bool OVERWRITE;
    /// <summary>
    /// Set by the append entry points; it lets an existing destination pass validation and turns
    /// off the step that drops unacceptable sources.
    /// </summary>
    bool APPEND;

    /// <summary>
    /// Filled by a Convert* call and consumed one task per CONVERT request from the server, so an
    /// empty queue is what ends the pipe session.
    /// </summary>
    Queue<ConvTask> ConversionQueue;

    // ===== Options =====

    /// <summary> Takes multiple measurements </summary>
    public bool HasMultiMeasure { get; set; }

    /// <summary> Keeps annotation file </summary>
    public bool HasAnnot { get; set; }

    /// <summary> For update, takes backup file left </summary>
    public bool TakeBackup { get; set; } // also for removal commands

    /// <summary> Set Nothing if no cuttoff (default) </summary>
    public float? PercentIntensityCutoff { get; set; }

    /// <summary> Should take only the first measurement and only the first MS1 function </summary>
    public bool All_ShouldTakeOnlyFirstMeasurementFirstMS1Function { get; set; }


    /// <summary> Multi-measurement file (e.g., niff, dspf, completedspf, etc.) are separated into measurements </summary>
    public bool IsOutputFileSeparateByMeasurementFunction { get; set; }
    /// <summary> For separated output, use sample name as file base name? </summary>
    public bool UseSampleFileNameForSeparateMeasurement { get; set; }




    // ====== Additional Information of Waters ======

    /// <summary> For WATERS .raw, separate positive and negative functions </summary>
    public bool Waters_ForceToSeparatePosNegMsFunctions { get; set; }
    /// <summary> For WATERS .raw, forcibly assign polarity to functions that have both pos/neg values according to intensity range </summary>
    public bool Waters_ForceTentativelyAssignPolarityToDualMsFunctions { get; set; }
    /// <summary> For WATERS .raw, separate every functions except targeted monitoring  </summary>
    public bool Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring { get; set; }
    /// <summary> For WATERS .raw, suppress MassLevel assignment from CollisionEnergy for Multiple Tof MS functions.
    /// Use this option when the assignment turns out to be wrong, where reference (higher-energy MS) maked MS and lock mass MS marked MS2 </summary>
    public bool Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions { get; set; }
    /// <summary> For WATERS .raw, should take only 'Function_1' as MS1 </summary>
    public bool Waters_ShouldTakeOnlyFirstFunctionAsMS1 { get; set; }
    /// <summary> For WATERS .raw, should DoNot Eliminate Reference MsFunction for MSE </summary>
    public bool Waters_DoNotEliminateReferenceMsFunctionForMSE { get; set; }
    /// <summary> For WATERS .raw, should skip generating obviously corresponding reference spectra </summary>
    public bool Waters_SkipGeneratingObviousReferenceMS { get; set; }

    // ====== Additional Information of ABSciex ======

    /// <summary> For SCIEX .wiff, forcibly separate MS functions </summary>
    public bool ABWiff_ForceToSeparateMsFunctons { get; set; }

    // ====== Additional Information of Shimadzu QGD ======

    /// <summary> For Shimadzu QGD, should append scan mode function even no data </summary>
    public bool ShimadzuQGD_ShouldAlwaysTakeScanFunction { get; set; }

    // ====== Additional Information of ShimadzuIoModule ======

    /// <summary> For Shimadzu qgd/qgb, tries to always use centroid even it has profile data </summary>
    public bool ShimadzuIoModule_ForceToTakeCentroidSpectrumPeaks {get; set; }
    /// <summary> For Shimadzu qgd/qgb, should always append scan function even no data </summary>
    public bool ShimadzuIoModule_ShouldAlwaysTakeScanFunction { get; set; }
    /// <summary> For Shimadzu qgd/qgb, should give TRY_MS1 type to MS1 function detected from Q3FullScanWithMSn </summary>
    public bool ShimadzuIoModule_ShouldTreatQ3ScanAsMS1 { get; set; }
    /// <summary> For Shimadzu qgd/qgb, decides how to order chromatograms. offers 'ByCompoundName', 'ByTableId', and 'ByQ1M2' (target ion mass ascending) </summary>
    public QgdChromatogramsOrderOptions ShimadzuIoModule_QgdChromatogramOrderOption { get; set; }
    /// <summary> For Shimadzu qgd/qgb, tries to encode name and mass program fields with the specified string encoding (e.g., GB2312, Shift-JIS). Valid string encoding names are documented at C# Encoding class. If path is not available`, use default, which is 64001 UTF-8. </summary>
    public string ShimadzuIoModule_ForceQgdStringEncodingName { get; set; }
    /// <summary> For Shimadzu qgd/qgb, forcibly takes qual function as events happen </summary>
    public bool ShimadzuIoModule_ForceToSeparateQualFuncForEachEvent { get; set; }
    /// <summary> For Shimadzu qgd/qgb, forcibly accept to comprise 'Product ion scan'-like MS function and give MS_TYPE::SIM </summary>
    public bool ShimadzuIoModule_ForceToTakeCompoundChromatogramsOnly { get; set; }




    // ====== Convert Result Check ======

    /// <summary> Set MS1 as Required Function Type. Use this if .raw abort with No MS1 scan error. </summary>
    public BRANOTORConvert_RequiredFunctoinTypes All_RequiredFunctionType { get; set; }


    // ===== Handling thread abort =====

    BackgroundWorker BgWorker;
    /// <summary>
    /// The same status object is updated in place (stage, file) and passed as user state on every
    /// ReportProgress call.
    /// </summary>
    BRANOTOR_CONVERT_PROCESS_STATUS ProcessStatus;
    /// <summary>
    /// Recreated at the start of each pipe session and filled by the pipe handler; the polling
    /// thread adds cancellation and exception outcomes to it.
    /// </summary>
    ABFConverterResult ProcResult;
    Thread PipeConnectionThread;
    /// <summary>
    /// Written by both the polling thread and the pipe thread; the polling loop runs while it is
    /// true.
    /// </summary>
    bool PipeConnectionThreadRunning = false;
    /// <summary>
    /// True for many-to-one conversions; sent to the server as the client_flip flag, and it turns
    /// off the exclusion of unacceptable sources in validation.
    /// </summary>
    bool pipeFlip;




    // for multiple instances to be able to work simultaniously

    /// <summary>
    /// new instance with GUID extension of pipe name to avoid name duplication
    /// </summary>
    public ABFCvtClientProc(RawFileType rawFileType, BackgroundWorker bw, BRANOTOR_CONVERT_PROCESS_STATUS status)
      : this(RawFileTypeInfo.GetConversionServerPipeName(rawFileType),
             RawFileTypeInfo.GetConversionServerProgName(rawFileType),
      rawFileType, bw, status)
    {
    }

    /// <summary>
    /// constructor with default ProcessStatus and BackgroundWorker
    /// </summary>
    public ABFCvtClientProc(RawFileType rawFileType)
      : this(rawFileType, null, new BRANOTOR_CONVERT_PROCESS_STATUS(string.Empty))
    {
    }

    /// <summary>
    /// constructor with defining pipe name (may be used to reave the pipe available)
    /// </summary>
    public ABFCvtClientProc(string pipeNamePrefix, string serverProgName,
      RawFileType rawFileType, BackgroundWorker bw, BRANOTOR_CONVERT_PROCESS_STATUS status)
    {
      // Null names come from RawFileTypeInfo when no conversion server is defined for the type, so
      // such a type cannot be converted at all.
      if (pipeNamePrefix == null || serverProgName == null)
        throw new NotSupportedException($"Converting {rawFileType} file into ABF format is not supported at this moment, because missing conversion software. " +
          "This feature is supported only in Windows OS. On Win OS, there is the issue where calling corresponding vendor component may not be allowed on 64-bit OS.");
      // The GUID suffix gives each instance its own pipe, so several conversions can run side by
      // side without sharing a pipe name.
      PipeName = pipeNamePrefix
        + "_ABFCvt_" + Guid.NewGuid().ToString();
      // Resolves the executable once, at construction; a server that is missing makes construction
      // fail rather than a later conversion.
      if ((ServerProgPath = GetServerProgPath(serverProgName)) == null)
        throw new NotSupportedException($"Rawfile Conversion Server ({serverProgName}) is missing on your system." +
          "Converting these files into ABF format requires vendor-specific components. See FooterMenu in MainWindow, click 'Supported Raw Files for Conversion', and find OS-specific branch on the list.");
      // A null worker means the pipe session later runs synchronously on the calling thread, with
      // no progress reports and no cancellation.
      BgWorker = bw;
      ProcessStatus = status;
      RawFileTypeAcceptable = rawFileType;

      // Defaults: one output per conversion with all measurements, annotation and backup kept, and
      // no intensity cutoff; the vendor-specific switches below start off, so StartServer adds
      // none of them.
      HasMultiMeasure = true;
      HasAnnot = true;
      TakeBackup = true;
      PercentIntensityCutoff = null;
      IsOutputFileSeparateByMeasurementFunction = false;
      UseSampleFileNameForSeparateMeasurement = false;

      All_ShouldTakeOnlyFirstMeasurementFirstMS1Function = false;

      Waters_ForceToSeparatePosNegMsFunctions = false;
      Waters_ForceTentativelyAssignPolarityToDualMsFunctions = false;
      Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring = false;
      Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions = false;
      Waters_ShouldTakeOnlyFirstFunctionAsMS1 = false;
      Waters_DoNotEliminateReferenceMsFunctionForMSE = false;
      Waters_SkipGeneratingObviousReferenceMS = false;

      ABWiff_ForceToSeparateMsFunctons = false;

      ShimadzuQGD_ShouldAlwaysTakeScanFunction = false;

      ShimadzuIoModule_ForceToTakeCentroidSpectrumPeaks = false;
      ShimadzuIoModule_ShouldAlwaysTakeScanFunction = false;
      ShimadzuIoModule_ShouldTreatQ3ScanAsMS1 = false;
      // ByCompoundName is the default and adds no -CgfOrder switch; any other value is passed to
      // the server by its enum name.
      ShimadzuIoModule_QgdChromatogramOrderOption  = QgdChromatogramsOrderOptions.ByCompoundName;
      ShimadzuIoModule_ForceQgdStringEncodingName = null;
      ShimadzuIoModule_ForceToSeparateQualFuncForEachEvent = false;
      ShimadzuIoModule_ForceToTakeCompoundChromatogramsOnly = false;

      All_RequiredFunctionType = BRANOTORConvert_RequiredFunctoinTypes.NA;
    }

    /// <summary>
    /// constructor with defining pipe name (may be used to reave the pipe available)
    /// </summary>
    [Obsolete("Seems no longer be used")]
    public ABFCvtClientProc(RawFileType rawFileType, BackgroundWorker bw, BRANOTOR_CONVERT_PROCESS_STATUS status,
      float? percentIntensityCutoff, bool takeBackup, bool hasAnnotation, bool hasMultiMeasure, bool isSeparateFiles, bool useSampleFileName)
      : this(rawFileType, bw, status)
    {
      // Runs after the chained constructor, so these arguments replace the defaults it set.
      HasMultiMeasure = hasMultiMeasure;
      HasAnnot = hasAnnotation;
      TakeBackup = takeBackup;
      PercentIntensityCutoff = percentIntensityCutoff;
      IsOutputFileSeparateByMeasurementFunction = isSeparateFiles;
      UseSampleFileNameForSeparateMeasurement = useSampleFileName;
    }



    // ==== Getting Feasibility ======

    static readonly string[] benignExts = new string[]
    {
      RawFileTypeInfo.VendorFileFormParam.ABF,
      RawFileTypeInfo.VendorFileFormParam.CGF, RawFileTypeInfo.VendorFileFormParam.NIFF,
      RawFileTypeInfo.VendorFileFormParam.CHROM, RawFileTypeInfo.VendorFileFormParam.UNIFI_DATA
    };

    /// <summary>
    /// Searches for the server executable in a fixed order and returns the first path that exists,
    /// or null. For "X.exe" it tries the name as given, then &lt;asmDir&gt;\X.exe,
    /// &lt;asmDir&gt;\X\X.exe, then the same two forms under the fixed Program Files folder, where
    /// asmDir is the folder of the assembly that called this method.
    /// </summary>
    public static string GetServerProgPath(string serverProgName)
    {
      // A full or relative path that already exists is used unchanged, before any folder search.
      if (File.Exists(serverProgName))
        return serverProgName;

      // progBase names the per-server subfolder tried in the second and fourth lookups.
      var progName = Path.GetFileName(serverProgName);
      var progBase = Path.GetFileNameWithoutExtension(serverProgName);
      var asmDir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

      var tryPath = Path.Combine(asmDir, progName);
      if (File.Exists(tryPath))
        return tryPath;

      tryPath = Path.Combine(Path.Combine(asmDir, progBase), progName);
      if (File.Exists(tryPath))
        return tryPath;

      tryPath = Path.Combine(/* WIN */ @"C:\Program Files (x86)\Telrarel", progName);
      if (File.Exists(tryPath))
        return tryPath;

      tryPath = Path.Combine(Path.Combine(/* WIN */ @"C:\Program Files (x86)\Telrarel", progBase), progName);
      if (File.Exists(tryPath))
        return tryPath;

      // Null tells callers the server is absent; the constructor turns it into a
      // NotSupportedException.
      return null;
    }

    /// <summary>
    /// Checks only that the executable file exists; it does not start the server.
    /// </summary>
    public static bool IsAvailable(string serverProgName)
    {
      return GetServerProgPath(serverProgName) != null;
    }

    /// <summary>
    /// A type with no server name gives null here, and File.Exists(null) returns false, so the
    /// result is false.
    /// </summary>
    public static bool IsAvailable(RawFileType rawFileType)
    {
      return IsAvailable(RawFileTypeInfo.GetConversionServerProgName(rawFileType));
    }


    // ==== One 2 One Conversions ======

    public ABFConverterResult ConvertOneToOneAsSameName(string[] srcPaths, string destDir, bool overwrite)
    {
      // Each source gets its own task whose destination is destDir plus the source's base name
      // with the ABF extension; for example "D:\in\run1.raw" with destDir "E:\out" becomes
      // "E:\out\run1" plus that extension.
      OVERWRITE = overwrite;
      APPEND = false;
      pipeFlip = false;

      ConversionQueue = new Queue<ConvTask>();
      foreach (var srcPath in srcPaths)
      {
        var name = Path.GetFileNameWithoutExtension(srcPath);
        var destPath = Path.Combine(destDir, name) + RawFileTypeInfo.VendorFileFormParam.ABF;
        ConversionQueue.Enqueue(new ConvTask(srcPath, destPath));
      }
      return ConvertCommand();
    }

    public ABFConverterResult ConvertOneToOne(string srcPath, string destPath, bool overwrite)
    {
      // One source and one destination; pipeFlip false marks the one-to-one mode for the server
      // and for validation.
      OVERWRITE = overwrite;
      APPEND = false;
      pipeFlip = false;

      ConversionQueue = new Queue<ConvTask>();
      ConversionQueue.Enqueue(new ConvTask(srcPath, destPath));
      return ConvertCommand();
    }

    public ABFConverterResult ConvertOneToAppend(string srcPath, string destPath)
    {
      // OVERWRITE is not set here, so it keeps whatever value an earlier call on this instance
      // left.
      APPEND = true;
      pipeFlip = false;

      ConversionQueue = new Queue<ConvTask>();
      ConversionQueue.Enqueue(new ConvTask(srcPath, destPath));
      return ConvertCommand();
    }

    public ABFConverterResult ConvertManyToOne(string[] srcPaths, string destPath, bool overwrite)
    {
      // All sources go into one task, so the server gets several SOURCE lines for a single
      // DESTINATION.
      OVERWRITE = overwrite;
      APPEND = false;
      pipeFlip = true;

      ConversionQueue = new Queue<ConvTask>();
      ConversionQueue.Enqueue(new ConvTask(srcPaths, destPath));
      return ConvertCommand();
    }

    public ABFConverterResult ConvertManyToAppend(string[] srcPaths, string destPath)
    {
      // Like ConvertManyToOne but appending; OVERWRITE keeps its earlier value.
      APPEND = true;
      pipeFlip = true;

      ConversionQueue = new Queue<ConvTask>();
      ConversionQueue.Enqueue(new ConvTask(srcPaths, destPath));
      return ConvertCommand();
    }


    // ==== Main Convert Method ======

    ABFConverterResult ConvertCommand()
    {
      // Validation runs before any process is started, so a bad task costs no server launch.
      ABFConverterResult result = BeforeStartServer();

      if (SILENT)
        ;
      else
        Console.WriteLine("ls 54 => {0} => {1}", result.Status, result.Message);
      // StartServer runs only when BeforeStartServer found no error.
      if (result.IsError)
        return result;
      result = StartServer();
      if (SILENT)
        ;
      else
        Console.WriteLine("ls 56 => {0} => {1}", result.Status, result.Message);
      // When the server failed to start there is no pipe to connect to, so the pipe stage is
      // skipped.
      if (result.IsError)
        return result;

      result = StartPipeConnection();
      if (SILENT)
        ;
      else
        Console.WriteLine("ls 61 => {0} => {1}", result.Status, result.Message);
      // The returned result is the pipe session's result; warnings from validation are not merged
      // into it.
      return result;
    }

    /// <summary>
    /// Checks each queued task in order. Some problems mark the result and checking continues
    /// within the task, but the method returns as soon as a task ends with an error, so later tasks
    /// are not checked.
    /// </summary>
    ABFConverterResult BeforeStartServer()
    {
      ABFConverterResult result = new ABFConverterResult();

      // A null or empty queue is rejected first; an empty queue would otherwise start a server
      // that receives no task.
      if (ConversionQueue == null || ConversionQueue.Count == 0)
      {
        result.SetAsError("Conversion Task Empty");
        return result;
      }

      foreach (var item in ConversionQueue)
      {
        // A missing destination returns at once, because the checks below need a path.
        if (item.Dest == null || item.Dest == string.Empty)
        {
          result.SetAsError("Destination Path is missing");
          return result;
        }
        else
        {
          // Only the parent folder must exist; the file itself is created by the server.
          if (!Directory.Exists(Path.GetDirectoryName(item.Dest)))
            result.SetAsError("Parent Folder of Destination Path does not exist");
        }

        // The upper-cased extension is compared exactly with the entries of benignExts, so "x.abf"
        // and "x.ABF" give the same value.
        var extArray = Path.GetExtension(item.Dest).ToUpper();
        bool contain = false;
        // With no extension, the destination is accepted only when the whole path matches the
        // pattern of a dot, word characters and a trailing '#'.
        if (extArray == string.Empty)
          contain = Regex.IsMatch(item.Dest, @"\.\w+#$");

        else
          // single file path
          contain = benignExts.Any((e) => e == extArray);

        if (!contain)
          result.SetAsError($"Target extension {extArray} is not one of acceptable output extensions");
        if (Directory.Exists(item.Dest))
          result.SetAsError("Destination Path is Folder");
        // An existing destination file is rejected unless overwrite or append mode is set.
        if (File.Exists(item.Dest) && !OVERWRITE && !APPEND)
          result.SetAsError("Destination Path is an existing File. To append or judge by checkbox, instead of overwrite.");



        // A missing source list returns at once, like a missing destination.
        if (item.Srcs == null || item.Srcs.Length == 0)
        {
          result.SetAsError("Source Path is missing");
          return result;
        }
        else
        {
          // Each source falls into exactly one list: missing if it is neither a file nor a folder,
          // ok if its detected type matches, and conflict otherwise.
          var missings = new List<string>(); // file which is not found
          var conflicts = new List<string>(); // file which is not acceptable type
          var oks = new List<string>(); // file which is acceptable type
          foreach (var path in item.Srcs)
          {
            if (!File.Exists(path) && !Directory.Exists(path))
              missings.Add(path);

            else if (__rawFileTypeDict.CheckType_RawType(path, select: true) == RawFileTypeAcceptable)
              oks.Add(path);

            else
              conflicts.Add(path);
          }

          // Missing files take priority: if any are missing, conflicting types are not reported
          // for that task.
          if (0 < missings.Count)
            result.SetAsError("File not found: " + string.Join(" , ", missings.ToArray()));
          else if (0 < conflicts.Count)
          {
            // Unacceptable sources are dropped with a warning only in one-to-one, non-append mode
            // with at least one good source; in other modes, or with no good source left, any
            // conflict is an error.
            if (!pipeFlip && !APPEND && 0 < oks.Count)
            {
              result.AddAsWarning("Not acceptable files are excluded: " + string.Join(" , ", conflicts.ToArray()));
              // Replaces the task's source array, so only the filtered paths are later sent as
              // SOURCE lines.
              item.Srcs = oks.ToArray();
            }
            else
              result.SetAsError("Not acceptable file whose raw file type cannot be distinguished from: "
                + string.Join(" , ", conflicts.ToArray()));
          }
        }

        // Errors collected for this task stop the whole validation here.
        if (result.IsError)
          return result;
      }

      return result;
    }

    /// <summary>
    /// Builds the server command line as the pipe name followed by one switch for each option that
    /// is set, then starts the process; the pipe is connected later, in StartPipeConnection.
    /// </summary>
    ABFConverterResult StartServer()
    {
      ABFConverterResult result = new ABFConverterResult();

      // Proc is kept in a field; nothing in this class waits for it or stops it, so its lifetime
      // is driven by the server side of the pipe.
      Proc = new Process();
      Proc.StartInfo.FileName = ServerProgPath;
      Proc.StartInfo.Arguments = PipeName;
      if (DEBUG)
      {
        Proc.StartInfo.Arguments += " -DEBUG";
        Proc.StartInfo.UseShellExecute = true;
        Proc.StartInfo.CreateNoWindow = false;
      }
      else
      {
        // Outside DEBUG the server runs hidden, and its standard streams are redirected away from
        // the console.
        Proc.StartInfo.RedirectStandardInput = true;
        Proc.StartInfo.RedirectStandardOutput = true;
        Proc.StartInfo.RedirectStandardError = true;
        Proc.StartInfo.UseShellExecute = false;
        Proc.StartInfo.CreateNoWindow = true;
        Proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }



      if (All_ShouldTakeOnlyFirstMeasurementFirstMS1Function)
        Proc.StartInfo.Arguments += " -First";

      if (ABWiff_ForceToSeparateMsFunctons)
        Proc.StartInfo.Arguments += " -SepWiff";

      if (Waters_ForceToSeparatePosNegMsFunctions)
        Proc.StartInfo.Arguments += " -SepWater";
      if (Waters_ForceTentativelyAssignPolarityToDualMsFunctions)
        Proc.StartInfo.Arguments += " -AssignPol";
      if (Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring)
        Proc.StartInfo.Arguments += " -SepWiff";
      if (Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions)
        Proc.StartInfo.Arguments += " -PureWater";
      if (Waters_ShouldTakeOnlyFirstFunctionAsMS1)
        Proc.StartInfo.Arguments += " -WaterFirstOnly";
      if (Waters_DoNotEliminateReferenceMsFunctionForMSE)
        Proc.StartInfo.Arguments += " -NoRef";
      if (Waters_SkipGeneratingObviousReferenceMS)
        Proc.StartInfo.Arguments += " -NoReverseReference";

      // This switch is added only when the resolved server path contains "ABFCvt_Server4QGD",
      // ignoring case; the ShimadzuIoModule switch below adds the same text without that check.
      if (ShimadzuQGD_ShouldAlwaysTakeScanFunction && 0 <= ServerProgPath.IndexOf("ABFCvt_Server4QGD", StringComparison.OrdinalIgnoreCase))
        Proc.StartInfo.Arguments += " -AlwaysTakeScan";

      if (ShimadzuIoModule_ForceToTakeCentroidSpectrumPeaks )
        Proc.StartInfo.Arguments += " -CentroidOnly";

      if (ShimadzuIoModule_ShouldAlwaysTakeScanFunction)
        Proc.StartInfo.Arguments += " -AlwaysTakeScan";
      if (ShimadzuIoModule_ShouldTreatQ3ScanAsMS1)
        Proc.StartInfo.Arguments += " -UseQ3Scan";
      // For example, ByTableId appends " -CgfOrder=ByTableId".
      if ( ShimadzuIoModule_QgdChromatogramOrderOption != QgdChromatogramsOrderOptions.ByCompoundName)
        Proc.StartInfo.Arguments += " -CgfOrder=" + ShimadzuIoModule_QgdChromatogramOrderOption.ToString();
      // The encoding name is appended as given, with no check that it names a known encoding.
      if (!string.IsNullOrWhiteSpace(ShimadzuIoModule_ForceQgdStringEncodingName))
        Proc.StartInfo.Arguments += " -CgfEncoding=" + ShimadzuIoModule_ForceQgdStringEncodingName;
      if (ShimadzuIoModule_ForceToSeparateQualFuncForEachEvent)
        Proc.StartInfo.Arguments += " -CgfSepPeakAnyway";
      if (ShimadzuIoModule_ForceToTakeCompoundChromatogramsOnly)
        Proc.StartInfo.Arguments += " -CgfCompoundOnly";

      // NA means no requirement and adds no switch; any other value is passed by its enum name.
      if (All_RequiredFunctionType != BRANOTORConvert_RequiredFunctoinTypes.NA)
        Proc.StartInfo.Arguments += " -Required=" + All_RequiredFunctionType.ToString();

      if (IsOutputFileSeparateByMeasurementFunction)
        Proc.StartInfo.Arguments += " -MassSep";
      if (UseSampleFileNameForSeparateMeasurement)
        Proc.StartInfo.Arguments += " -FNumber";

      try
      {
        Proc.Start();
      }
      catch (Win32Exception ex)
      {
        // Win32Exception covers the case where the OS cannot run the file; the message keeps the
        // native error code for diagnosis.
        string mes = "Excutable File " + ServerProgPath + "can not be executed, because of the following reason: " + ex.Message + "\t Error Code: " + ex.NativeErrorCode.ToString();
        if (SILENT)
          ;
        else
          Console.WriteLine(" === error occurred on starting server: " + mes);
        // Other exceptions from Start are not caught here and reach the caller of the Convert*
        // method.
        result.SetAsAborted(mes);
        result.SetExceptionToMessage(ex);
      }
      return result;
    }


    // ===== Communicate with Convert Server ========

    ABFConverterResult StartPipeConnection()
    {
      // A fresh result for each session, so messages from an earlier conversion on this instance
      // are not carried over.
      ProcResult = new ABFConverterResult();

      try
      {
        // With a worker, the pipe work runs on its own thread so this thread stays free to watch
        // CancellationPending.
        if (BgWorker != null) // Thread
        {
          // Cleared so that an exception message from an earlier session is not reported for this
          // one.
          ExceptionMes = null;
          ExceptionInner = null;
          PipeConnectionThread = new Thread(new ThreadStart(ProcPipeConnection));
          PipeConnectionThread.Start();

          PipeConnectionThreadRunning = true;
          // Polls every 500 ms; the loop ends when the pipe thread clears the flag or when
          // cancellation is seen, so cancellation can take up to half a second to act.
          while (PipeConnectionThreadRunning)
            if (BgWorker.CancellationPending)
            {
              // Cancellation closes the pipe under the pipe thread (Thread.Abort is gone on .NET 8),
              // which ends its read, and the result is marked aborted with "User Cancelled".
              pipeClient?.Dispose();
              PipeConnectionThreadRunning = false;
              if (SILENT)
                ;
              else
                Console.WriteLine(" === Ordered Abort NOW");
              ProcResult.SetAsAborted("User Cancelled");
              break;
            }
            else
              Thread.Sleep(500);//wait 0.5 sec

          // An exception on the pipe thread is stored in fields by ProcPipeConnection and only
          // turned into an abort here, on the polling thread.
          if (ExceptionMes != null)
          {
            ProcResult.SetAsAborted(ExceptionMes);
            ProcResult.SetExceptionToMessage(ExceptionInner);
          }

          if (SILENT)
            ;
          else
            Console.WriteLine(" === Finish Pipe Connection");
        }
        else // No Thread
        {
          // Without a worker the session blocks this thread until the server exits or closes the
          // pipe, and exceptions other than IOException pass to the caller.
          ProcessPipeConnection();
        }
        return ProcResult;
      }
      catch (IOException ex)
      {
        // Catches pipe IO failures thrown on this thread, mainly in the synchronous path; failures
        // on the pipe thread are caught in ProcPipeConnection instead.
        string mes = "Pipe IO failure " + ex.Message;
        if (SILENT)
          ;
        else
          Console.WriteLine(" === error occurred on starting server: " + mes);
        ProcResult.SetAsAborted(mes);
        ProcResult.SetExceptionToMessage(ex);
        return ProcResult;
      }
    }



    /// <summary>
    /// Hand-off from the pipe thread to the polling thread: a non-null message means the pipe
    /// session ended by exception.
    /// </summary>
    string ExceptionMes = null;
    Exception ExceptionInner = null;
    /// <summary>
    /// Thread entry point that keeps an exception in the pipe session from escaping the thread.
    /// </summary>
    void ProcPipeConnection()
    {
      try
      {
        ProcessPipeConnection();
      }
      catch (Exception ex)
      {
        // Only the message and the inner exception are kept; the exception's own stack trace is
        // not stored.
        ExceptionMes = ex.Message;
        ExceptionInner = ex.InnerException;
        // Clearing the flag lets the polling loop end, since the exception skipped the normal
        // clear at the end of ProcessPipeConnection.
        PipeConnectionThreadRunning = false;

        if (SILENT)
          ;
        else
          Console.WriteLine(" === Convert Server Abort: {0}", ex.Message);
      }
    }


    /// <summary>
    /// Runs one pipe session: connects to the server's pipe, then reads tab-separated lines and
    /// answers them until the server sends MODE EXIT, the queue runs dry on a CONVERT request, or
    /// the pipe closes. The first field picks the message kind and the second, and sometimes the
    /// third, carry the detail; unknown kinds are ignored.
    /// </summary>
    void ProcessPipeConnection()
    {
      PipeConnectionThreadRunning = true;
      if (SILENT)
        ;
      else
        Console.WriteLine(" === Start Pipe Connection");
      // The stream is also stored in pipeClient so the polling thread can dispose it on
      // cancellation, which ends the blocked read below.
      using (var pipe = pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
      {
        // Connect has no timeout, so this blocks until the server has created a pipe with this
        // name.
        pipeClient.Connect();

        // The reader and writer are kept in fields because OneConvertTaskCommand writes through
        // pipeWriter.
        using (var sr = pipeReader = new StreamReader(pipeClient))
        using (var sw = pipeWriter = new StreamWriter(pipeClient))

        {
          // AutoFlush sends each line as soon as it is written, so the server sees every command
          // without waiting for a buffer to fill.
          pipeWriter.AutoFlush = true;

          bool finCaught = false;
          while (!finCaught)
          {
            // ReadLine returns null once the server closes its end, which ends the session without
            // an EXIT message.
            var readLine = pipeReader.ReadLine();
            if (readLine == null)
            {
              if (SILENT)
                ;
              else
                Console.WriteLine(" === READING LINE ALL CAUGHT: CLOSE PIPE");
              finCaught = true;
              break;
            }

            if (SILENT)
              ;
            else
              Console.WriteLine(" === Child Recieved: {0}", readLine);

            // A kind that needs more fields than the line has throws IndexOutOfRangeException; in
            // threaded mode ProcPipeConnection turns it into an abort message.
            string[] readSplit = readLine.Split('\t');
            switch (readSplit[0])
            {
              case "MODE":
                switch (readSplit[1])
                {
                  case "READY":
                    if (SILENT)
                      ;
                    else
                      Console.WriteLine(" === Ready Convert On Child");
                    break;

                  case "EXIT":
                    if (SILENT)
                      ;
                    else
                      Console.WriteLine(" === Finish Task Command Queue and Comm With Child");

                    // EXIT ends the loop after this line, and the using blocks then close the
                    // pipe.
                    finCaught = true;
                    break;
                }
                break;

              case "CONVERT":
                {
                  // Each CONVERT request takes one task from the queue; when the queue is empty
                  // nothing is sent and the session ends on the client side.
                  if (OneConvertTaskCommand())
                    break;

                  finCaught = true;
                  break;
                }

              case "COMMAND":
                switch (readSplit[1])
                {
                  case "COMPLETE":
                    switch (readSplit[2])
                    {
                      // TRUE marks the start of a task: pipePercent goes back to -1 so the next
                      // PERCENT value is reported even if it equals the last task's final value.
                      case "TRUE":
                        pipePercent = -1; // initialize
                        if (BgWorker != null)
                        {
                          ProcessStatus.stage = BRANOTOR_CONVERT_PROCESS_STAGE.Started;
                          BgWorker.ReportProgress(0, ProcessStatus);
                        }
                        break;

                      // FALSE marks the end of a task and reports 100 percent whatever the last
                      // PERCENT line was.
                      case "FALSE":
                        if (BgWorker != null)
                        {
                          ProcessStatus.stage = BRANOTOR_CONVERT_PROCESS_STAGE.Completed;
                          BgWorker.ReportProgress(100, ProcessStatus); // we always send 100%
                        }
                        break;
                    }
                    break;

                  case "PERCENT":
                    {
                      int percent;
                      try
                      {
                        // Values are clamped to 0..100, so "150" reports 100 and "-3" reports 0;
                        // text that is not an integer is ignored by the empty catch.
                        percent = int.Parse(readSplit[2]);
                        if (percent < 0)
                          percent = 0;
                        else if (100 < percent)
                          percent = 100;

                        // Repeated values are not reported again; for example 10, 10, 11 gives two
                        // reports, 10 and 11.
                        if (percent != pipePercent)
                        {
                          if (BgWorker != null)
                            BgWorker.ReportProgress(percent, ProcessStatus);
                          pipePercent = percent;
                        }
                      }
                      catch
                      {
                      }
                      break;
                    }

                  case "FILE":
                    // The file name is copied into the status without a progress report, so it
                    // reaches the UI with the next ReportProgress call.
                    fileName = readSplit[2];
                    if (BgWorker != null)
                    {
                      ProcessStatus.file = fileName;
                    }
                    break;
                }
                break;

              case "REPORT":
                switch (readSplit[1])
                {
                  // ERRORMES marks the result aborted, while ERROR, ERRORS and FAILED mark it as
                  // an error; the session keeps reading after either.
                  case "ERRORMES":
                    ProcResult.SetAsAborted(readSplit[2]);
                    break;

                  case "ERROR":
                  case "ERRORS":
                  case "FAILED":
                    ProcResult.SetAsError(readSplit[2]);
                    break;
                }
                break;

              // Warnings are added to the result and do not end the session.
              case "WARNING":
                ProcResult.AddAsWarning(readSplit[2]);
                break;
            }
          }

          if (SILENT)
            ;
          else
            Console.WriteLine(" === Close Pipe Now");
        }
      }

      if (SILENT)
        ;
      else
        Console.WriteLine(" === Terminate All (ProcessPipeConnection)");
      PipeConnectionThreadRunning = false;
    }


    /// <summary>
    /// Sends one conversion job and returns true, or returns false without writing anything when
    /// the queue is empty. The job is written as COMMAND CONVERT, the FLAG lines, one SOURCE line
    /// for each path, one DESTINATION line and finally TASK START.
    /// </summary>
    bool OneConvertTaskCommand()
    {
      if (ConversionQueue.Count == 0)
        return false;

      // The task leaves the queue before it is sent, so a failure while writing loses it rather
      // than retrying it.
      ConvTask task = ConversionQueue.Dequeue();

      if (SILENT)
        ;
      else
        Console.WriteLine(" === Dequeue Command: GO");

      pipeWriter.WriteLine("COMMAND\tCONVERT");

      if (SILENT)
        ;
      else
        Console.WriteLine(" === Send Option:");

      // Boolean flags are written as the words TRUE or FALSE after a space, inside the second tab
      // field.
      pipeWriter.WriteLine("FLAG\tclient_flip {0}", pipeFlip ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\toverwrite {0}", APPEND ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\toutwrite {0}", OVERWRITE ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\tmultimeasure {0}", HasMultiMeasure ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\thasnote {0}", HasAnnot ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\tbackup {0}", TakeBackup ? "TRUE" : "FALSE");
      // A cutoff is sent only for values from 0 up to but not including 100; null, 100 or a
      // negative value sends NONE, so for example 5.5 sends "5.5" and 120 sends NONE.
      if (PercentIntensityCutoff.HasValue && 0 <= PercentIntensityCutoff.Value && PercentIntensityCutoff.Value < 100)
        pipeWriter.WriteLine("FLAG\tpercentintensity_cutoff {0}", (float)PercentIntensityCutoff.Value);
      else
        pipeWriter.WriteLine("FLAG\tpercentintensity_cutoff NONE");

      pipeWriter.WriteLine("FLAG\tmassseparate {0}", IsOutputFileSeparateByMeasurementFunction ? "TRUE" : "FALSE");
      pipeWriter.WriteLine("FLAG\tfname {0}", UseSampleFileNameForSeparateMeasurement ? "TRUE" : "FALSE");

      // Sources are sent in queue order, so for many-to-one the order of the caller's array is
      // kept.
      foreach (var path in task.Srcs)
        pipeWriter.WriteLine("SOURCE\t{0}", path);

      pipeWriter.WriteLine("DESTINATION\t{0}", task.Dest);

      if (SILENT)
        ;
      else
        Console.WriteLine(" === Send Command: TASK");

      // TASK START closes the job; the lines before it describe the job.
      pipeWriter.WriteLine("TASK\tSTART");

      return true;
    }

    /// <summary>
    /// One conversion job: one or more sources and one destination.
    /// </summary>
    internal sealed class ConvTask
    {
      internal string[] Srcs;
      internal string Dest;

      /// <summary>
      /// A single source is wrapped in a one-element array, so the rest of the code handles every
      /// task as many-to-one.
      /// </summary>
      internal ConvTask(string src, string dest)
      {
        Srcs = new string[] { src };
        Dest = dest;
      }

      /// <summary>
      /// Keeps the caller's array; validation may later replace it with a filtered copy, but it
      /// does not change the caller's array.
      /// </summary>
      internal ConvTask(string[] srcs, string dest)
      {
        Srcs = srcs;
        Dest = dest;
      }
    }



    // ==== For Server Progress ======

    /// <summary>
    /// Source Info Now running
    /// </summary>
    string fileName;
    /// <summary>
    /// -1 is outside the clamped range 0..100, so the first PERCENT of a task is always reported.
    /// </summary>
    int pipePercent = -1;



    // ==== Connection, Process Info ======

    /// <summary>
    /// Conversion server process
    /// </summary>
    Process Proc;
    /// <summary>
    /// Kept in a field so the polling thread can dispose it to stop a cancelled session.
    /// </summary>
    NamedPipeClientStream pipeClient;
    StreamReader pipeReader;
    StreamWriter pipeWriter;






    // ==== Handling for the result of convert process ======

    public static string GetPathNameOnTemporalDir(string outputPath)
    {
      // Null or empty input throws, because the combined path would otherwise be just the temp
      // folder.
      if (outputPath == null || outputPath == string.Empty)
        throw new ArgumentException();

      // Keeps only the base name under the temp folder, so "D:\out\run1.abf" gives "<temp>\run1";
      // different folders with the same base name map to the same temp path.
      return Path.Combine(
        Path.GetTempPath(),
        Path.GetFileNameWithoutExtension(outputPath));
    }



    public static bool IsOutputPathWritable(string outputPath)
    {
      string message;
      return IsOutputPathWritable(outputPath, out message);
    }

    /// <summary>
    /// Tests writability by actually opening or creating the file, so the answer reflects
    /// permissions and locks at the time of the call; message holds the reason on failure.
    /// </summary>
    public static bool IsOutputPathWritable(string outputPath, out string message)
    {
      message = string.Empty;
      if (outputPath == null || outputPath == string.Empty)
      {
        message = "Output path is not specified.";
        return false;
      }

      // A folder at this path can never be written as a file, so it fails before any IO is tried.
      if (Directory.Exists(outputPath))
      {
        message = "Output path is a folder.";
        return false;
      }

      if (File.Exists(outputPath))
      {
        try
        {
          // Append mode opens an existing file for writing without truncating it, so the test
          // leaves its contents unchanged.
          using (var fs = new FileStream(outputPath, FileMode.Append, FileAccess.Write))
            ;
        }
        catch (Exception ex)
        {
          message = ex.Message;
          return false;
        }
      }
      else
      {
        try
        {
          // A path that did not exist is created and deleted again, so on success the file system
          // ends as it started; failure to create or delete returns false with the exception
          // message.
          File.Create(outputPath).Close();
          File.Delete(outputPath);
        }
        catch (Exception ex)
        {
          message = ex.Message;
          return false;
        }
      }

      return true;
    }
  }
}
