/*
 * Reads a Waters MassLynx raw acquisition through the MassLynx SDK and writes it into a stage of
 * channels. The output covers file-level parameters, one merged spectrum channel, MRM and SIM
 * quant chromatograms, photodiode-array spectra and analog traces. ProcessData fixes the source
 * path and starts the stage. LoadData then opens three side readers and the SDK info reader, and
 * WriteToDatabase does all writing inside region 1. WriteFunctionData first turns every SDK
 * function into a FunctionInfo and gathers profile scans keyed by retention time. It then resolves
 * MS levels and sets counts, and only after that do the writers number channels through one shared
 * scanId. Errors are rewrapped as RawDataAccessException.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.WatersMassLynxReader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed partial class WatersRawDataReader : ConversionBase
{
    #region Private fields

    /// <summary>
    /// Opened by LoadData inside a using block, so every SDK read in WriteToDatabase and its
    /// callees happens while it is open; it is disposed as soon as writing ends or throws.
    /// </summary>
    private MassLynxRawSDK.MassLynxRawInfoReader rawInfoReader;
    /// <summary>
    /// One entry per SDK function, where index i holds FunctionId i + 1. It is filled by
    /// CollectBasicFunctionsAndGetAllAcquisitionMassRange and read by every later step, so nothing
    /// else may run before that method.
    /// </summary>
    private FunctionInfo[] functionDescriptorArray;
    /// <summary>
    /// Consulted only in CollectFunctionInformation, and only when IsLoaded returns true, to mark
    /// individual functions as flagged.
    /// </summary>
    private ConfigReader basicInfo;
    /// <summary>
    /// Source of the instrument and file parameters that ReadAndOutputClassAndFileInfo writes into
    /// region 1.
    /// </summary>
    private ConfigFile extendedInfo;
    /// <summary>
    /// Supplies optional compound names for MRM and SIM channels, looked up by function id and
    /// channel index; a missing page leaves the name null.
    /// </summary>
    private DataFileIndex compoundInfo;
    /// <summary>
    /// Set only when the last mass-spectrometer function is set aside during level resolution. Its
    /// scans are then removed from profileScanInfoMap, and the category loop skips it.
    /// </summary>
    private int? targetMsFunctionId;
    /// <summary>
    /// Keyed by retention time across all profile functions, so scans from different functions
    /// merge into one list that is sorted by time when written. A repeated retention time aborts
    /// the read. AdjustTargetFunctionsAndFunctionTypeId replaces this map with filtered copies.
    /// </summary>
    private Dictionary<float, ScanEntry> profileScanInfoMap = new Dictionary<float, ScanEntry>();
    #endregion

    #region Lifecycle management

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="stage"></param>
    public WatersRawDataReader(IChannelBank stage)
    {
        // Stage and default options must be in place before ProcessData, which reads both.
        SetStage(stage);
        SetConversionOptions(new WatersConversionOptions());
    }
    #endregion

    #region Managing options and MassLynx environment

    /// <summary>
    /// Uses an as-cast, so it returns null when the stored options are not WatersConversionOptions.
    /// </summary>
    private WatersConversionOptions WatersOptions
    {
        get
        {
            return GetConversionOptions() as WatersConversionOptions;
        }
    }


    /// <summary>
    /// Reads the option that decides whether the last MS function stays in the spectrum data when
    /// there are several MS levels.
    /// </summary>
    private bool KeepLastFunction()
    {
        return WatersOptions.KeepLastMsFunctionInMSE;
    }


    /// <summary>
    /// Start is called before loading and Shutdown after it; Shutdown runs only when LoadData
    /// returns normally.
    /// </summary>
    public override void ProcessData(string watersFile)
    {
        this.sourceLabel = watersFile;
        // A path with characters outside Latin-1 is replaced with its short path name before any
        // reader opens it. The same test decides which error LoadData reports for SDK failures.
        if (!CommonExtensions.IsAllLatin1(this.sourceLabel))
        {
            this.sourceLabel = CommonExtensions.ToShortPathName(watersFile);
        }
        ((ILifecycle)GetStage()).Start();
        this.LoadData();
        ((ILifecycle)GetStage()).Shutdown();
    }


    public void LoadData()
    {
        try
        {
            // All three side readers are built from the same, possibly shortened, path before the
            // SDK reader opens.
            this.extendedInfo = new ConfigFile(this.sourceLabel);
            this.basicInfo = new ConfigReader(this.sourceLabel);
            this.compoundInfo = new DataFileIndex(this.sourceLabel);
            // The using block disposes the SDK info reader after WriteToDatabase, whether it
            // returns or throws.
            using (this.rawInfoReader = new MassLynxRawSDK.MassLynxRawInfoReader(this.sourceLabel))
            {
                WriteToDatabase();
            }
        }
        catch (System.OperationCanceledException)
        {
            // Cancellation and errors that are already RawDataAccessException pass through
            // unchanged, so the general handler below does not wrap them again.
            throw;
        }
        catch (Telrarel.ALROLIA.Common.RawDataAccessException)
        {
            throw;
        }
        catch (System.DllNotFoundException ex)
        {
            // A missing native library gets its own message, and the DllNotFoundException is kept
            // as the inner exception.
            throw new Telrarel.ALROLIA.Common.RawDataAccessException(
                                MessageStore.ALROLIA065017,
                                ex,
                                null,
                                null,
                                ResourceLoader.GetString(1856649144),
                                ResourceLoader.GetString(1856649102),
                                63);
        }
        catch (System.IO.IOException ex) when (CommonExtensions.TryGetMissingFile(ex, out string code))
        {
            // Only IO errors that TryGetMissingFile recognises as a missing file get this message;
            // any other IO error falls through to the general handler.
            throw new Telrarel.ALROLIA.Common.RawDataAccessException(
                                MessageStore.ALROLIA065016,
                                ex,
                                null,
                                null,
                                ResourceLoader.GetString(1856649144),
                                ResourceLoader.GetString(1856649102),
                                65);
        }
        catch (Exception ex)
        {
            // An SDK exception on a path with non-Latin-1 characters gets a dedicated message with
            // no inner exception. Any other error is wrapped with the generic message and the
            // original kept as inner.
            if (ex is MassLynxRawSDK.MassLynxException && !CommonExtensions.IsAllLatin1(this.sourceLabel))
            {
                throw new Telrarel.ALROLIA.Common.RawDataAccessException(
                                MessageStore.ALROLIA065002,
                                null,
                                null,
                                null,
                                ResourceLoader.GetString(1856649144),
                                ResourceLoader.GetString(1856649102),
                                68);
            }
            throw new Telrarel.ALROLIA.Common.RawDataAccessException(
                                MessageStore.ALROLIA065003,
                                ex,
                                null,
                                null,
                                ResourceLoader.GetString(1856649144),
                                ResourceLoader.GetString(1856649102),
                                69);
        }
    }


    /// <summary>
    /// Region 1 brackets both the file-level parameters and all channel writes. The parameters are
    /// refreshed before any function data is written.
    /// </summary>
    private void WriteToDatabase()
    {
        IRegionBounds transactionDescriptor = GetStage().GetRegionBounds(1);
        transactionDescriptor.Start();

        ReadAndOutputClassAndFileInfo(transactionDescriptor);
        WriteFunctionData(transactionDescriptor);

        transactionDescriptor.Shutdown();
    }


    /// <summary>
    /// Classification and count collection come first because the writers read
    /// functionDescriptorArray and profileScanInfoMap, which those steps fill and filter. Counts
    /// are written before any channel.
    /// </summary>
    public void WriteFunctionData(IRegionBounds transactionDescriptor)
    {
        CollectBasicFunctionsAndGetAllAcquisitionMassRange();
        CollectChannelCounts();
        CollectAnalogCounts();
        WriteCounts(transactionDescriptor);

        // Passed by reference through every writer, so channel numbers run 1, 2, 3 across kinds.
        // For example, one spectrum channel followed by two MRM transitions leaves scanId at 3,
        // and the transitions get ids 2 and 3.
        int scanId = 0;

        if (HasMs1Data())
        {
            WriteMassChromatogramsToDatabase(ref scanId);
        }
        if (HasMs2Data())
        {
            WriteIonChromatograms(ref scanId);
        }
        if (!HasNoSpecialCollection())
        {
            WriteRawFunctions(ref scanId);
        }
        // If no writer consumed an id, the conversion fails instead of producing an empty result.
        if (scanId == 0)
        {
            throw new Telrarel.ALROLIA.Common.RawDataAccessException(
                                MessageStore.ALROLIA065004,
                                null,
                                null,
                                null,
                                ResourceLoader.GetString(1856648881),
                                ResourceLoader.GetString(1856649102),
                                124);
        }
    }


    #region
    /// <summary>
    /// The first two parameters are written unconditionally; all the others come from extendedInfo
    /// settings.
    /// </summary>
    private void ReadAndOutputClassAndFileInfo(IRegionBounds transactionDescriptor)
    {
        DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856646070), ResourceLoader.GetString(1856649019));
        DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645912), AlroliaInstrumentManufacturers.Waters);
        if (this.extendedInfo != null)
        {
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645883), extendedInfo.GetSetting08());
            // The value is a resource prefix, one setting, a resource separator and a second
            // setting, joined in that order.
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856648960), ResourceLoader.GetString(1856648982) + extendedInfo.GetSetting01() + ResourceLoader.GetString(1856648931) + extendedInfo.GetSetting02());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645727), extendedInfo.GetSetting06());
            // The same setting feeds two parameters: its file-name part alone here, and the full
            // value on the next line.
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645956), Path.GetFileName(extendedInfo.GetSetting15()));
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856648957), extendedInfo?.GetSetting15());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856648900), extendedInfo.GetSetting16());
            // The date and time settings are joined with a separator and parsed. If parsing fails
            // the parameter is simply not written, and nothing is thrown.
            if (DateTime.TryParse(extendedInfo.GetSetting04() + ResourceLoader.GetString(1856648875) + extendedInfo.GetSetting05(), out DateTime instrumentTuneFileTime))
            {
                // The kind is reset to Unspecified so the stored time carries no local or UTC
                // meaning.
                var tunefileTime = new DateTime(instrumentTuneFileTime.Ticks, DateTimeKind.Unspecified);
                DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645831), tunefileTime);
            }
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856648867), extendedInfo.GetSetting03());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645988), extendedInfo.GetSetting10());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645963), extendedInfo.GetSetting09());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645821), extendedInfo.GetSetting12());
            DictionaryHelpers.SetParameter(transactionDescriptor, ResourceLoader.GetString(1856645706), extendedInfo.GetSetting11());
        }

        // Refresh follows all parameter writes so they are committed together.
        transactionDescriptor.Refresh();
    }
    #endregion


    /// <summary>
    /// Builds one FunctionInfo per SDK function with 1-based ids, so three functions get ids 1, 2
    /// and 3. GetAllScanDataInfo then collects scans and resolves categories, and it needs the full
    /// array.
    /// </summary>
    private void CollectBasicFunctionsAndGetAllAcquisitionMassRange()
    {
        int functionCount = rawInfoReader.GetFunctionCount();

        this.functionDescriptorArray = new FunctionInfo[functionCount];

        // Should Create All FunctionDescriptor
        for (int index = 0; index < functionCount; index++)
        {
            WatersSDKFunction watersSDKFunction = new WatersSDKFunction(index, rawInfoReader);
            functionDescriptorArray[index] = new FunctionInfo { FunctionId = index + 1, SdkFunction = watersSDKFunction };
            CollectFunctionInformation(functionDescriptorArray[index]);
        }

        //---------------------
        this.GetAllScanDataInfo();
    }

    /// <summary>
    /// Maps the SDK function type to a kind, a detector and a starting category: 1, 2, or null when
    /// still undecided. MRM, DAD and SIR also leave the category null. Any type not listed aborts
    /// the conversion with a message naming it.
    /// </summary>
    private void CollectFunctionInformation(FunctionInfo functionDescriptor)
    {
        //------------------------------
        switch (functionDescriptor.SdkFunction.MassLynxFunctionType)
        {
            case MassLynxRawSDK.MassLynxFunctionType.MS:
                {
                    functionDescriptor.Category = 1;
                    functionDescriptor.Kind = FunctionKind.Ms;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            case MassLynxRawSDK.MassLynxFunctionType.MS2:
                {
                    functionDescriptor.Category = 2;
                    functionDescriptor.Kind = FunctionKind.Ms2;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            // Plain TOF-type functions start with a null category; GetAllScanDataInfo and
            // AdjustTargetFunctionsAndFunctionTypeId later decide between level 1 and level 2.
            case MassLynxRawSDK.MassLynxFunctionType.TOF:
            case MassLynxRawSDK.MassLynxFunctionType.TOFS:
            case MassLynxRawSDK.MassLynxFunctionType.MTOF:
            case MassLynxRawSDK.MassLynxFunctionType.TOFMS:
                {
                    functionDescriptor.Category = null;
                    functionDescriptor.Kind = FunctionKind.Ms;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            // TOFP is fixed at level 1 here, while TOFD becomes a daughter function at level 2.
            case MassLynxRawSDK.MassLynxFunctionType.TOFP:
                {
                    functionDescriptor.Category = 1;
                    functionDescriptor.Kind = FunctionKind.Ms;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            case MassLynxRawSDK.MassLynxFunctionType.TOFD:
                {
                    functionDescriptor.Category = 2;
                    functionDescriptor.Kind = FunctionKind.Daughter;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            case MassLynxRawSDK.MassLynxFunctionType.MRM:
                {
                    functionDescriptor.Kind = FunctionKind.Mrm;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }

            case MassLynxRawSDK.MassLynxFunctionType.DAD:
                {
                    functionDescriptor.Kind = FunctionKind.Pda;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.PhotoDiode;
                    break;
                }

            case MassLynxRawSDK.MassLynxFunctionType.SIR:
                {
                    functionDescriptor.Kind = FunctionKind.Sim;
                    functionDescriptor.DetectorType = AlroliaDetectorTypes.MassSpectrometer;
                    break;
                }
            default:
                {
                    throw new RawDataAccessException(
                        MessageStore.ALROLIA565005,
                        null,
                        string.Format(ResourceLoader.GetString(1856648837), functionDescriptor.SdkFunction.MassLynxFunctionType),
                        null,
                        ResourceLoader.GetString(1856648820),
                        ResourceLoader.GetString(1856649102),
                        186);
                }
        }

        //------------------------------
        switch (functionDescriptor.SdkFunction.MassLynxIonMode)
        {
            // Ion modes not listed in either group leave Polarity at its default value.
            case MassLynxRawSDK.MassLynxIonMode.EI_POS:
            case MassLynxRawSDK.MassLynxIonMode.CI_POS:
            case MassLynxRawSDK.MassLynxIonMode.FB_POS:
            case MassLynxRawSDK.MassLynxIonMode.TS_POS:
            case MassLynxRawSDK.MassLynxIonMode.ES_POS:
            case MassLynxRawSDK.MassLynxIonMode.AI_POS:
            case MassLynxRawSDK.MassLynxIonMode.LD_POS:
            {
                functionDescriptor.Polarity = AlroliaPolarityTypes.Positive;
                break;
            }

            case MassLynxRawSDK.MassLynxIonMode.EI_NEG:
            case MassLynxRawSDK.MassLynxIonMode.CI_NEG:
            case MassLynxRawSDK.MassLynxIonMode.FB_NEG:
            case MassLynxRawSDK.MassLynxIonMode.TS_NEG:
            case MassLynxRawSDK.MassLynxIonMode.ES_NEG:
            case MassLynxRawSDK.MassLynxIonMode.AI_NEG:
            case MassLynxRawSDK.MassLynxIonMode.LD_NEG:
            {
                functionDescriptor.Polarity = AlroliaPolarityTypes.Negative;
                break;
            }
        }

        //------------------------------
        if (basicInfo.IsLoaded() && basicInfo.HasFlag(functionDescriptor.FunctionId))
        {
            // Flagged functions are skipped when scans are collected. If any function is flagged,
            // the last function is never set aside during level resolution.
            functionDescriptor.Flagged = true;
        }
    }


    /// <summary>
    /// Only functions that are not PDA, MRM or SIM and not flagged contribute scans. Each scan
    /// record stores the function id, scan index, retention time, MS level, end value as Threshold,
    /// start value as MassValue and step as Width.
    /// </summary>
    private void GetAllScanDataInfo()
    {
        foreach (var func in functionDescriptorArray)
        {
            if (func.Kind != FunctionKind.Pda && func.Kind != FunctionKind.Mrm
                && func.Kind != FunctionKind.Sim && !func.Flagged)
            {
                WatersSDKFunction sdkFunction = func.SdkFunction;
                bool hasSignal = false;
                for (int scanIndex = 0; scanIndex < sdkFunction.ScansCount; scanIndex++)
                {
                    ScanData info = sdkFunction.GetScanData(scanIndex, true);

                    float retentionTime = info.GetRetentionTime();
                    int msLevel = info.GetMsLevel();
                    float scanmax = info.GetEndValue();
                    float step = info.GetStepValue();
                    // A function counts as having signal when any of its scans has a positive end
                    // value.
                    if (0f < scanmax) hasSignal = true;
                    float scanmin = info.GetStartValue();

                    // Retention time is the only key, so two scans at the same time abort the
                    // conversion, even when they come from different functions.
                    if (profileScanInfoMap.ContainsKey(retentionTime))
                        throw new RawDataAccessException(
                            MessageStore.ALROLIA565006,
                            null,
                            string.Format(ResourceLoader.GetString(1856648743), retentionTime),
                            null,
                            ResourceLoader.GetString(1856648677),
                            ResourceLoader.GetString(1856649102),
                            229);

                    profileScanInfoMap.Add(retentionTime, new ScanEntry()
                    {
                        Id = func.FunctionId,
                        Function = sdkFunction,
                        ScanIndex = scanIndex,
                        MassKey = retentionTime,
                        Tag = msLevel,
                        Threshold = scanmax,
                        MassValue = scanmin,
                        Width = step
                    });
                }

                // An undecided MS-kind function with signal becomes level 2 before level
                // resolution. For example, a TOF function whose scans end at 1200 is set to 2 and
                // is no longer treated as undecided.
                if (hasSignal && !func.Category.HasValue && func.Kind == FunctionKind.Ms)
                {
                    func.Category = 2;
                }
            }
        }
        AdjustTargetFunctionsAndFunctionTypeId();
    }


    /// <summary>
    /// Resolves the remaining null categories among MS functions and filters profileScanInfoMap to
    /// match. allMsFunctions is a deferred query, so it reflects category changes made before each
    /// enumeration.
    /// </summary>
    private void AdjustTargetFunctionsAndFunctionTypeId()
    {
        // Load all and check whether there are multiple levels of MS function.
        // Set function not to do MSE analysis depending on function setting and function data.
        IEnumerable<FunctionInfo> allMsFunctions = functionDescriptorArray.Where(func => func.Kind == FunctionKind.Ms && !func.Category.HasValue);
        // Level splitting is tried only when more than one mass-spectrometer function other than
        // MRM and SIM exists; otherwise every undecided MS function becomes level 1.
        if (functionDescriptorArray.Count(func => func.DetectorType == AlroliaDetectorTypes.MassSpectrometer && func.Kind != FunctionKind.Mrm && func.Kind != FunctionKind.Sim) > 1)
        {
            // Groups undecided MS functions by the absolute start value of their scans, in
            // ascending order; each group lists the function ids that share a start value. For
            // example, functions 1 and 2 starting at 50 and function 3 starting at 100 give
            // [[1,2],50] then [[3],100]. Distinct removes repeated id and start pairs.
            List<Pair<List<int>, float>> msLevels = profileScanInfoMap.Values
                .Select(scanInfo => new Pair<int, float>(scanInfo.Id, scanInfo.MassValue))
                .Distinct()
                .Join(allMsFunctions,
                      scanKey => scanKey.GetFirst(),
                      func => func.FunctionId,
                      (scanKey, func) => new Triple<int, float, FunctionInfo>(scanKey.GetFirst(), scanKey.GetSecond(), func))
                .GroupBy(entry => Math.Abs(entry.GetSecond()))
                .OrderBy(group => group.Key)
                .Select(group => new Pair<List<int>, float>(group.Select(entry => entry.GetFirst()).ToList(), group.Key))
                .ToList();

            // More than one distinct start value is read as more than one MS level.
            if (msLevels.Count > 1)
            {
                // When the option does not keep the last function, no function is flagged and
                // there are three or more such functions, the last one becomes targetMsFunctionId.
                // Its id is then removed from its group, or the whole group is dropped if the id
                // was its only member. For example, [[1],50],[[2],100],[[3],200] loses [[3],200].
                if (!KeepLastFunction())
                {
                    if (functionDescriptorArray.Count(func => func.Flagged) == 0)
                    {
                        // Exclude last function because of the default settings
                        if (functionDescriptorArray.Count(func => func.DetectorType == AlroliaDetectorTypes.MassSpectrometer && func.Kind != FunctionKind.Mrm && func.Kind != FunctionKind.Sim) > 2)
                        {
                            targetMsFunctionId = functionDescriptorArray.Last(func => func.DetectorType == AlroliaDetectorTypes.MassSpectrometer && func.Kind != FunctionKind.Mrm && func.Kind != FunctionKind.Sim).FunctionId;
                            // targetMsFunctionId stays set even when the function is in no group,
                            // so its scans are still removed below.
                            if (targetMsFunctionId.HasValue)
                            {
                                Pair<List<int>, float> lowerMzaSummaryData = msLevels.SingleOrDefault((msl) => msl.GetFirst().Contains(targetMsFunctionId.GetValueOrDefault(-1)));
                                if (lowerMzaSummaryData != null)
                                {
                                    if (lowerMzaSummaryData.GetFirst().Count > 1)
                                    {
                                        lowerMzaSummaryData.GetFirst().Remove(targetMsFunctionId.Value);
                                    }
                                    else
                                    {
                                        msLevels.Remove(lowerMzaSummaryData);
                                    }
                                }
                            }
                        }
                    }
                }

                // If more than one group is still left, functions in the lowest-start group become
                // level 1. Every other function except the target becomes level 2, including PDA,
                // MRM and SIM functions and those already categorised.
                if (msLevels.Count > 1)
                {
                    HashSet<int> MSFunctionIds = new HashSet<int>(msLevels.First().GetFirst());
                    foreach (var func in functionDescriptorArray)
                    {
                        if (func.FunctionId != targetMsFunctionId)
                        {
                            func.Category = MSFunctionIds.Contains(func.FunctionId) ? (ushort)1 : (ushort)2;
                        }
                    }
                }
            }
            else
            {
                // A single start value means one level, so all undecided MS functions become level
                // 1.
                foreach (var func in allMsFunctions)
                {
                    func.Category = 1;
                }
            }

            // When any daughter function or level-2 function exists, every MS-kind function still
            // undecided becomes level 1.
            if (functionDescriptorArray.Count(func => func.Kind == FunctionKind.Daughter || func.Category == 2) > 0)
            {
                foreach (var func in functionDescriptorArray.Where(func => func.Kind == FunctionKind.Ms))
                {
                    if (!func.Category.HasValue)
                    {
                        func.Category = 1;
                    }
                }
            }
        }
        else
        {
            foreach (var func in allMsFunctions)
            {
                func.Category = 1;
            }
        }
        if (targetMsFunctionId.HasValue)
        {
            // The set-aside function's scans are removed, so they are neither counted nor written.
            profileScanInfoMap = profileScanInfoMap.Where(dic => dic.Value.Id != targetMsFunctionId.Value)
                 .ToDictionary(dic => dic.Key, dic => dic.Value);
        }
        // When ShouldKeepOnlyMs1Spectra returns true, scans of functions whose category is not
        // exactly 1 are dropped, including those still null.
        if (ShouldKeepOnlyMs1Spectra())
        {
            Dictionary<int, bool> isMs1Function = functionDescriptorArray.ToDictionary(func => func.FunctionId, func => func.Category == 1);
            profileScanInfoMap = profileScanInfoMap.Where(dic => isMs1Function[dic.Value.Id]).ToDictionary(dic => dic.Key, dic => dic.Value);
        }
    }


    /// <summary>
    /// All profile scans go into a single channel, so the MS1 count is 1 only when scans remain.
    /// The MS2 count is raised by each MRM chromatogram and SIM mass, because each becomes its own
    /// quant channel.
    /// </summary>
    private void CollectChannelCounts()
    {
        if (IsCollectingMs1() && profileScanInfoMap.Count > 0)
        {
            SetMs1Count(1);
        }
        if (IsCollectingMs2())
        {
            if (QuanRatioRequested())
            {
                int mrmCount = functionDescriptorArray.Where(func => func.Kind == FunctionKind.Mrm).Sum(func => func.SdkFunction.MrmChromatogramsCount);
                SetMs2Count(GetMs2Count() + mrmCount);
            }
            if (QuanRequested())
            {
                int simCount = functionDescriptorArray.Where(func => func.Kind == FunctionKind.Sim).Sum(func => func.SdkFunction.SIMCount);
                SetMs2Count(GetMs2Count() + simCount);
            }
        }
    }


    /// <summary>
    /// A separate analog reader is opened just to count channels and added to the profile count.
    /// The Ms3 count is set to the number of PDA functions.
    /// </summary>
    private void CollectAnalogCounts()
    {
        if (IsCollectingProfile())
        {
            using (var analogReader = new MassLynxRawSDK.MassLynxRawAnalogReader(this.rawInfoReader))
            {
                SetProfileCount(GetProfileCount() + analogReader.GetChannelCount());
            }
        }
        if (IsCollectingMs3())
        {
            SetMs3Count(functionDescriptorArray.Count(func => func.Kind == FunctionKind.Pda));
        }
    }


    /// <summary>
    /// Writes every remaining profile scan into one channel, sorted by retention time. It returns
    /// before consuming an id when the map is empty.
    /// </summary>
    private void WriteMassChromatogramsToDatabase(ref int scanId)
    {
        MassLynxRawSDK.MassLynxAcquisitionType acquisitionType = rawInfoReader.GetAcquisitionType();
        long scanCount = profileScanInfoMap.Count;
        if (scanCount == 0L)
        {
            return;
        }

        Dictionary<int, AlroliaPolarityTypes> polarityList = functionDescriptorArray.ToDictionary(fd => fd.FunctionId, fd => fd.Polarity);
        Dictionary<int, ushort?> categoryList = functionDescriptorArray.ToDictionary(fd => fd.FunctionId, fd => fd.Category);

        //--------------------
        IChannel scanDescriptor = GetStage().GetChannel(++scanId);
        scanDescriptor.Start();

        scanDescriptor.DetectorType(AlroliaDetectorTypes.MassSpectrometer);
        scanDescriptor.Index((uint)scanCount);

        // MSE and HDMSE acquisitions get one label. Otherwise a different label is used only when
        // some level-2 scan has an end value of 0.
        if (acquisitionType == MassLynxRawSDK.MassLynxAcquisitionType.MSE || acquisitionType == MassLynxRawSDK.MassLynxAcquisitionType.HDMSE)
        {
            scanDescriptor.Label(ResourceLoader.GetString(1856648655));
        }
        else if (profileScanInfoMap.Where(dic => dic.Value.Threshold == 0f).Count(dic => categoryList[dic.Value.Id] == 2) > 0)
        {
            scanDescriptor.Label(ResourceLoader.GetString(1856648665));
        }

        // acqrange
        AlroliaValueRange<double> rRange = null;
        // Only a labelled channel gets an acquisition range. It is taken from the function of the
        // first level-1 entry found in the map and is passed to each scan as its isolation range;
        // otherwise the range stays null.
        if (!string.IsNullOrEmpty(scanDescriptor.Label()))
        {
            ScanEntry profileScanInfo = profileScanInfoMap.Values.FirstOrDefault(pInfo => categoryList[pInfo.Id] == 1);

            if (profileScanInfo != null)
            {
                rRange = new AlroliaValueRange<double>(CommonExtensions.ParseFloatWithPrecision(profileScanInfo.Function.AcquisitionMassRangeLow),
                                                   CommonExtensions.ParseFloatWithPrecision(profileScanInfo.Function.AcquisitionMassRangeHigh));
            }
        }
        //--------------------
        scanDescriptor.Refresh();

        // Settings indices are 1-based and follow ascending retention time, so the earliest scan
        // gets index 1.
        uint settingsIndex = 0u;
        foreach (var dic in profileScanInfoMap.OrderBy(dic => dic.Key))
        {
            IAcquisitionSettings scanInfoDescriptor = scanDescriptor.GetSettings(++settingsIndex);
            scanInfoDescriptor.Start();

            scanInfoDescriptor.RetentionTime(dic.Key);
            // The category is written into PrecursorLevel, and WriteScanSettings reads it back
            // to tell MS1 from higher levels; a null category reads back as not greater than 1.
            scanInfoDescriptor.PrecursorLevel(categoryList[dic.Value.Id]);
            scanInfoDescriptor.Polarity(polarityList[dic.Value.Id]);
            WriteScanSettings(scanInfoDescriptor, dic.Value, rRange);

            scanInfoDescriptor.Shutdown();
        }

        scanDescriptor.Shutdown();
    }

    /// <summary>
    /// Threshold receives the scan's start value, and the scan range is always its function's
    /// acquisition range. Continuum functions store the centroid spectrum, and add the profile
    /// spectrum when ShouldKeepProfileSpectra returns true. Other functions store their native
    /// spectrum.
    /// </summary>
    private void WriteScanSettings(IAcquisitionSettings scanInfoDescriptor, ScanEntry scanInfo, AlroliaValueRange<double> acquisitionRange)
    {
        scanInfoDescriptor.Threshold(CommonExtensions.ParseFloatWithPrecision(scanInfo.MassValue));
        var massRange = new AlroliaValueRange<double>(CommonExtensions.ParseFloatWithPrecision(scanInfo.Function.AcquisitionMassRangeLow),
                                                  CommonExtensions.ParseFloatWithPrecision(scanInfo.Function.AcquisitionMassRangeHigh));

        // For scans above MS1, the precursor m/z is the midpoint of the acquisition range, for example
        // (50 + 1200) / 2 = 625. Without a range, the scan's end value is used instead, unless
        // that value is 0.
        if (scanInfoDescriptor.PrecursorLevel() > 1)
        {
            if (acquisitionRange != null)
            {
                scanInfoDescriptor.IsolationRange(acquisitionRange);
                scanInfoDescriptor.PrecursorMz((acquisitionRange.Min + acquisitionRange.Max) / 2d);
            }
            else if (scanInfo.Threshold != 0f)
            {
                scanInfoDescriptor.PrecursorMz(CommonExtensions.ParseFloatWithPrecision(scanInfo.Threshold));
            }
        }

        scanInfoDescriptor.ScanRange(massRange);
        // The step value and the function id are also stored as named parameters on each scan.
        DictionaryHelpers.SetParameter(scanInfoDescriptor, ResourceLoader.GetString(1856645078), CommonExtensions.ParseFloatWithPrecision(scanInfo.Width));
        scanInfoDescriptor.IsContinuous(scanInfo.Function.IsContinuum);
        DictionaryHelpers.SetParameter(scanInfoDescriptor, ResourceLoader.GetString(1856645018), scanInfo.Id);
        scanInfoDescriptor.Refresh();

        if (scanInfo.Function.IsContinuum)
        {
            PeakData centroidScan = scanInfo.Function.GetCentroidSpectrum(scanInfo.ScanIndex);
            scanInfoDescriptor.ApplyCalibration(centroidScan.GetXs(), centroidScan.GetYs(), false);
            if (ShouldKeepProfileSpectra())
            {
                PeakData profileScan = scanInfo.Function.GetSpectrum(scanInfo.ScanIndex);
                scanInfoDescriptor.SetCalibrationData(profileScan.GetXs(), profileScan.GetYs());
            }
        }
        else
        {
            PeakData nativeScan = scanInfo.Function.GetSpectrum(scanInfo.ScanIndex);
            scanInfoDescriptor.ApplyCalibration(nativeScan.GetXs(), nativeScan.GetYs(), false);
        }
    }

    /// <summary>
    /// MRM chromatograms are written before SIM chromatograms, each only when its quantitation
    /// option is requested.
    /// </summary>
    private void WriteIonChromatograms(ref int scanId)
    {
        if (QuanRatioRequested())
        {
            WriteMrmChromatograms(ref scanId);
        }
        if (QuanRequested())
        {
            WriteSimChromatograms(ref scanId);
        }
    }

    /// <summary>
    /// Transitions from all MRM functions are sorted by label, so channel ids follow label order
    /// rather than function order; for example, labels "B" then "A" give "A" the first id. OrderBy
    /// is stable, so equal labels keep function-then-index order. Returns without consuming ids
    /// when no MRM function exists.
    /// </summary>
    public void WriteMrmChromatograms(ref int scanId)
    {
        IEnumerable<FunctionInfo> mrmFunctions = functionDescriptorArray.Where(func => func.Kind == FunctionKind.Mrm);
        if (mrmFunctions.Count() == 0)
        {
            return;
        }

        var transitions = mrmFunctions
            .SelectMany(func => Enumerable.Range(0, func.SdkFunction.MrmChromatogramsCount).Select(index => CreateMrmTransition(func, index)))
            .OrderBy(transition => transition.GetFifth());

        foreach (var transition in transitions)
        {
            IQuantChannel chromatogramDescriptor = GetStage().GetQuantChannel(++scanId);
            chromatogramDescriptor.Start();
            chromatogramDescriptor.DetectorType(AlroliaDetectorTypes.MassSpectrometer);
            chromatogramDescriptor.QuanAnalysisType(AlroliaQuanAnalysisTypes.SRM);
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645393), CommonExtensions.ParseFloatWithPrecision(transition.GetFourth().GetMinValue()));
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645350), CommonExtensions.ParseFloatWithPrecision(transition.GetFourth().GetMaxValue()));
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856648618), transition.GetFourth().GetChannelIndex());
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856644969), transition.GetFirst().FunctionId);
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645376), transition.GetFirst().Polarity);
            // The stored name is the compound name, which may be null; the formatted fallback
            // label is used only for sorting.
            DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645497), transition.GetThird());
            chromatogramDescriptor.Refresh();
            chromatogramDescriptor.Quantify(transition.GetFourth().GetSeries().GetXs(), transition.GetFourth().GetSeries().GetYs());
            chromatogramDescriptor.Shutdown();
        }
    }

    /// <summary>
    /// Returns the function, transition index, compound name, transition and sort label. When the
    /// compound name is null or empty, the label is formatted from the transition's minimum and
    /// maximum values instead.
    /// </summary>
    private Quintuple<FunctionInfo, int, string, CalibrationRange, string> CreateMrmTransition(FunctionInfo func, int index)
    {
        string compoundName = compoundInfo.HasPage(func.FunctionId, index) ? compoundInfo.GetPages()[func.FunctionId][index] : null;
        CalibrationRange transition = func.SdkFunction.GetMrmTransition(index);
        string label = compoundName;
        if (string.IsNullOrEmpty(compoundName))
        {
            label = string.Format(ResourceLoader.GetString(1856649172), transition.GetMinValue(), transition.GetMaxValue());
        }
        return new Quintuple<FunctionInfo, int, string, CalibrationRange, string>(func, index, compoundName, transition, label);
    }

    /// <summary>
    /// Writes one quant channel per SIM mass of each SIM function, in function order and then index
    /// order. The m/z comes from SIMMzList at the same index, and the compound name may be null.
    /// </summary>
    public void WriteSimChromatograms(ref int scanId)
    {
        IEnumerable<FunctionInfo> simFunctions = functionDescriptorArray.Where(func => func.Kind == FunctionKind.Sim);
        if (simFunctions.Count() == 0)
        {
            return;
        }

        foreach (FunctionInfo func in simFunctions)
        {
            for (int index = 0; index < func.SdkFunction.SIMCount; index++)
            {
                string compoundName = compoundInfo.HasPage(func.FunctionId, index) ? compoundInfo.GetPages()[func.FunctionId][index] : null;
                IQuantChannel chromatogramDescriptor = GetStage().GetQuantChannel(++scanId);
                chromatogramDescriptor.Start();
                chromatogramDescriptor.DetectorType(AlroliaDetectorTypes.MassSpectrometer);
                chromatogramDescriptor.QuanAnalysisType(AlroliaQuanAnalysisTypes.SIM);
                DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645418), CommonExtensions.ParseFloatWithPrecision(func.SdkFunction.SIMMzList[index]));
                DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645376), func.Polarity);
                DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645497), compoundName);
                chromatogramDescriptor.Refresh();
                PeakData chromatogram = func.SdkFunction.GetSimChromatogram(index);
                chromatogramDescriptor.Quantify(chromatogram.GetXs(), chromatogram.GetYs());
                chromatogramDescriptor.Shutdown();
            }
        }
    }

    /// <summary>
    /// Each PDA function with at least one scan becomes one photodiode channel; a function with
    /// zero scans consumes no id.
    /// </summary>
    public void WriteRawFunctions(ref int scanId)
    {
        if (HasMs3Data())
        {
            foreach (FunctionInfo func in functionDescriptorArray.Where(func => func.Kind == FunctionKind.Pda))
            {
                WatersSDKFunction sdkFunction = func.SdkFunction;
                if (sdkFunction.ScansCount != 0)
                {
                    IChannel scanDescriptor = GetStage().GetChannel(++scanId);
                    scanDescriptor.Start();
                    scanDescriptor.DetectorType(AlroliaDetectorTypes.PhotoDiode);
                    scanDescriptor.Index((uint)sdkFunction.ScansCount);
                    scanDescriptor.Refresh();
                    for (int scanIndex = 0; scanIndex < sdkFunction.ScansCount; scanIndex++)
                    {
                        ScanData scan = sdkFunction.GetScanData(scanIndex, false);
                        // Settings indices are 1-based, so scan index 0 uses settings index 1.
                        IAcquisitionSettings scanInfoDescriptor = scanDescriptor.GetSettings((uint)(scanIndex + 1));
                        scanInfoDescriptor.Start();
                        scanInfoDescriptor.RetentionTime(scan.GetRetentionTime());
                        // ScanNumber carries the 1-based scan number, which is the same as the
                        // settings index.
                        scanInfoDescriptor.ScanNumber((uint)(scanIndex + 1));
                        scanInfoDescriptor.Refresh();
                        ArrayConversions.Train(scanInfoDescriptor, scan.GetXValues(), scan.GetYValues(), false);
                        scanInfoDescriptor.Shutdown();
                    }
                    scanDescriptor.Shutdown();
                }
            }
        }
        // Each analog channel becomes a UV quant channel. Units, when present, are appended to its
        // description, followed by the channel index.
        if (HasProfileData())
        {
            using (var analogReader = new MassLynxRawSDK.MassLynxRawAnalogReader(this.rawInfoReader))
            {
                int channelCount = analogReader.GetChannelCount();
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    // A failure reading the description or units, or setting up the channel, sends
                    // a message with the 1-based channel number and moves on to the next channel.
                    try
                    {
                        string description = analogReader.GetChannelDescription(channelIndex);
                        string units = analogReader.GetChannelUnits(channelIndex);
                        if (!string.IsNullOrWhiteSpace(units))
                        {
                            description = description + ResourceLoader.GetString(1856648634) + units + ResourceLoader.GetString(1856648625);
                        }
                        description += string.Format(ResourceLoader.GetString(1856648585), channelIndex);

                        IQuantChannel chromatogramDescriptor = GetStage().GetQuantChannel(++scanId);
                        chromatogramDescriptor.Start();
                        chromatogramDescriptor.DetectorType(AlroliaDetectorTypes.Uv);
                        DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856648618), channelIndex);
                        DictionaryHelpers.SetParameter(chromatogramDescriptor, ResourceLoader.GetString(1856645497), description);
                        float[] times = null;
                        float[] intensities = null;
                        // A failure reading channel data sends a message with the description and
                        // the exception text. scanId has already been incremented, so the failed
                        // channel still uses up its number.
                        try
                        {
                            analogReader.ReadChannel(channelIndex, ref times, ref intensities);
                            chromatogramDescriptor.Refresh();
                            ArrayConversions.Project(chromatogramDescriptor, times, intensities);
                            chromatogramDescriptor.Shutdown();
                        }
                        catch (Exception ex)
                        {
                            GetConversionResult().SendMessage(MessageStore.ALROLIA565001, ResourceLoader.GetString(1856648601) + description + ResourceLoader.GetString(1856648549) + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        GetConversionResult().SendMessage(MessageStore.ALROLIA565001, string.Format(ResourceLoader.GetString(1856648457), channelIndex + 1, ex.Message));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only forwards to the base implementation; the SDK info reader is released by the using block
    /// in LoadData.
    /// </summary>
    protected override void Dispose2(bool disposing)
    {
        base.Dispose2(disposing);
    }
    #endregion

    /// <summary>
    /// One collected scan. Id is the FunctionId and MassKey repeats the retention-time key. Tag
    /// holds the MS level, Threshold the scan end value, MassValue the start value and Width the
    /// step.
    /// </summary>
    private sealed class ScanEntry
    {
        internal int Id;
        internal WatersSDKFunction Function;
        internal int ScanIndex;
        internal float MassKey;
        internal int Tag;
        internal float Threshold;
        internal float MassValue;
        internal float Width;
    }

    /// <summary>
    /// Per-function state shared by all steps. Category is null until resolved and then 1 for the
    /// lowest level or 2 for higher ones; it is written into PrecursorLevel for each scan.
    /// </summary>
    private sealed class FunctionInfo
    {
        internal int FunctionId;
        internal FunctionKind Kind;
        internal AlroliaDetectorTypes DetectorType;
        internal AlroliaPolarityTypes Polarity;
        internal ushort? Category;
        internal bool Flagged;
        internal WatersSDKFunction SdkFunction;
    }
}
