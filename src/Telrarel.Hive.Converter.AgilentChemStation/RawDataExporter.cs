/*
 * Converts a set of chromatogram source files into records of a data file. Open loads the data
 * file, runs Process and then saves it. Process adds result properties, then fills interval
 * settings 1 with sample metadata drawn from up to four sources in a fixed priority order. It then
 * writes channel sets and quantitative analyses, numbered by one counter shared across all
 * writers. Parsed chromatograms pass between steps through the fields _massChromatograms,
 * chromatogramValuesList and _readMassChromatograms, so the order of steps in
 * AddMsAcquisitionModels matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;

internal sealed partial class RawDataExporter : ProcessorBase
{
    #region Constructor
    /// <summary>
    /// Passes the data file to Initialize at construction, so it is set up before Open is called.
    /// </summary>
    public RawDataExporter(IAlroliaDataFile dataFile)
    {
        Initialize(dataFile);
    }

    #endregion
    #region Functions

    /// <summary>
    /// FilePath must be set before Load, and Load must run before Process so records are written
    /// into the loaded state; if Process throws (for example when no record is produced), Save is
    /// never reached.
    /// </summary>
    public override void Open(string filePath)
    {
        FilePath = filePath;
        ((IDataLoadable)GetDataFile()).Load();
        Process();
        ((IDataLoadable)GetDataFile()).Save();
    }

    #endregion
    #region Functions(Private)

    /// <summary>
    /// Result properties are added before the interval settings and chromatogram records, so the
    /// call order fixes the order in which they reach the data file.
    /// </summary>
    public void Process()
    {
        AddAnalysisResultProperties();
        AddMsAcquisitionModelWrapper();
    }

    /// <summary>
    /// Interval settings number 1 stay loaded while the metadata and all chromatogram records are
    /// written, and are saved only after every record writer has finished.
    /// </summary>
    private void AddMsAcquisitionModelWrapper()
    {
        IIntervalSettings builder = GetDataFile().GetIntervalSettings(1);
        builder.Load();
        AddMsAcquisitionModelProperty(builder);
        AddMsAcquisitionModels(builder);
        builder.Save();
    }

    /// <summary>
    /// Nine locals start as null and are filled first-wins through AssignIfNone: method info first,
    /// then the first data-file chromatogram, then the first mass chromatogram file, then the first
    /// signal file. For example, if method info gives sample name "A" and the mass file gives "B",
    /// "A" is kept.
    /// </summary>
    private void AddMsAcquisitionModelProperty(IIntervalSettings builder)
    {
        string sampleName = null;
        string methodName = null;
        string sampleId = null;
        string sampleDescription = null;
        string dataFileName = null;
        string operatorName = null;
        string startTime = null;
        string instrumentName = null;
        string softwareVersion = null;

        // This source supplies only sample name, method name, sample id and description; the later
        // sources fill the remaining values.
        if (acqMethodInfo != null)
        {
            AssignIfNone(ref sampleName, acqMethodInfo.GetSampleName());
            AssignIfNone(ref methodName, acqMethodInfo.GetMethodName());
            AssignIfNone(ref sampleId, acqMethodInfo.GetSampleId());
            AssignIfNone(ref sampleDescription, acqMethodInfo.GetSampleDescription());
        }

        // The method-info block sets none of these three values, so in practice this block runs
        // whenever at least one data-file chromatogram exists. Instrument name is also taken here,
        // but it is not part of the gate.
        if (dataFileChromatograms.Length != 0 && AnyMissing(new[] { dataFileName, operatorName, startTime }))
        {
            var massChromatogram = new MassChromatogram();
            // Only the first data-file path (index 0) is parsed for metadata.
            massChromatogram.parseDataFileAsync(dataFileChromatograms[0], true, 0);
            AssignIfNone(ref dataFileName, massChromatogram.getDataFileName());
            AssignIfNone(ref operatorName, massChromatogram.getOperatorName());
            AssignIfNone(ref startTime, massChromatogram.getStartTimeString());
            AssignIfNone(ref instrumentName, massChromatogram.getInstModel());
        }

        // Each value tries the meta info first and falls back to the header through ??, which
        // replaces only null. An empty, non-null meta-info value therefore does not fall back;
        // AssignIfNone rejects it and the value is left for the next source.
        if (massChromatograms.Length != 0 && AnyMissing(new[] { startTime, operatorName, sampleName, instrumentName, dataFileName, softwareVersion }))
        {
            var massDataReader = new MsWindData();
            massDataReader.initMSWindData(massChromatograms[0], true, null, null, false, null);
            AssignIfNone(ref startTime, massDataReader.getMSDataMetaInfo().getStartTime() ?? massDataReader.GetHeader().StartTime);
            AssignIfNone(ref operatorName, massDataReader.getMSDataMetaInfo().getOperatorName() ?? massDataReader.GetHeader().OperatorName);
            AssignIfNone(ref sampleName, massDataReader.getMSDataMetaInfo().getSampleName() ?? massDataReader.GetHeader().SampleName);
            AssignIfNone(ref instrumentName, massDataReader.getMSDataMetaInfo().getInstType() ?? massDataReader.GetHeader().InstrumentName);
            AssignIfNone(ref dataFileName, massDataReader.getMSDataMetaInfo().getDataFileName() ?? massDataReader.GetHeader().DataFileName);
            AssignIfNone(ref softwareVersion, massDataReader.getMSDataMetaInfo().getDaSoftwareVersion() ?? massDataReader.GetHeader().SoftwareVersion);
        }

        // The first signal file's header is the last source, consulted only if any of the six
        // values is still empty.
        if (analysisChannelAsAnalysisTypes.Length != 0 && AnyMissing(new[] { startTime, operatorName, sampleName, instrumentName, dataFileName, softwareVersion }))
        {
            var dadDataInfo = new DadDataInfo();
            dadDataInfo.init(analysisChannelAsAnalysisTypes[0], true);
            AssignIfNone(ref startTime, dadDataInfo.getHeader().StartTime);
            AssignIfNone(ref operatorName, dadDataInfo.getHeader().OperatorName);
            AssignIfNone(ref sampleName, dadDataInfo.getHeader().SampleName);
            AssignIfNone(ref instrumentName, dadDataInfo.getHeader().InstrumentName);
            AssignIfNone(ref dataFileName, dadDataInfo.getHeader().DataFileName);
            AssignIfNone(ref softwareVersion, dadDataInfo.getHeader().SoftwareVersion);
        }

        // These two properties are written whatever the sources returned; the second is the fixed
        // manufacturer enum value.
        PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144388), StringLookup.Get(-1660143013));
        PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144822), AlroliaInstrumentManufacturers.Agilent);

        // Each optional property is written only when non-empty, so missing metadata produces no
        // property rather than an empty one.
        if (!string.IsNullOrEmpty(instrumentName))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660143042), instrumentName);
        }

        if (!string.IsNullOrEmpty(sampleName))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144466), sampleName);
        }

        if (!string.IsNullOrEmpty(softwareVersion))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660143085), softwareVersion);
        }

        if (!string.IsNullOrEmpty(sampleId))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144769), sampleId);
        }

        if (!string.IsNullOrEmpty(sampleDescription))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660142879), sampleDescription);
        }

        if (!string.IsNullOrEmpty(dataFileName))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144498), dataFileName);
        }

        if (!string.IsNullOrEmpty(operatorName))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144747), operatorName);
        }

        // The start time is kept only if DateTime.TryParse accepts it under the current culture;
        // an unparsable string is dropped without error.
        if (!string.IsNullOrEmpty(startTime) && DateTime.TryParse(startTime, out var result))
        {
            PropertyHelper.SetProperty(builder, StringLookup.Get(-1660144883), result);
        }

        // SetMeasurement receives the raw values, null ones included, unlike the guarded
        // properties above.
        PropertyHelper.SetMeasurement(builder, sampleName, sampleId, operatorName, instrumentName);
        builder.ClearUnits();
    }

    /// <summary>
    /// Returns true if any entry is null or empty; an empty array yields false.
    /// </summary>
    private bool AnyMissing(string[] values)
    {
        return values.Any(value => string.IsNullOrEmpty(value));
    }

    /// <summary>
    /// First value wins: once target is non-empty it is never replaced, and null, empty or
    /// whitespace-only values are ignored. For example, with target null, " " leaves it null, "X"
    /// sets it, and a later "Y" leaves "X".
    /// </summary>
    private void AssignIfNone(ref string target, string value)
    {
        if (string.IsNullOrEmpty(target) && !string.IsNullOrWhiteSpace(value))
        {
            target = value;
        }
    }

    /// <summary>
    /// The index is zero-based but _msAcqInfo keys are one-based, so index 0 looks up key 1.
    /// Returns false when the map is null, the key is missing, or the entry is null or inactive.
    /// With scanOnly set, it also requires Scan mode. Finally it requires Positive or Negative
    /// polarity.
    /// </summary>
    private bool CanAnalysisTypeDetectable(int index, out MsAcqInfo msAcqInfo, bool scanOnly)
    {
        msAcqInfo = null;

        if (_msAcqInfo?.ContainsKey(index + 1) != true)
        {
            return false;
        }

        var tempMsAcqInfo = _msAcqInfo[index + 1];

        if (tempMsAcqInfo?.IsActive != true)
        {
            return false;
        }
        // The out value is assigned before the mode and polarity checks, so callers that ignore
        // the result still receive the active entry's acquisition info.
        msAcqInfo = tempMsAcqInfo;

        if (tempMsAcqInfo == null)
        {
            return false;
        }

        if (scanOnly && tempMsAcqInfo.Mode != MsAcqModes.Scan)
        {
            return false;
        }

        return tempMsAcqInfo.Polarity == AlroliaPolarityTypes.Positive || tempMsAcqInfo.Polarity == AlroliaPolarityTypes.Negative;
    }

    /// <summary>
    /// lastFileNumber starts at 0 and is passed by ref to every writer, which increments it before
    /// each record. Channel sets and quantitative analyses therefore share one sequence 1, 2, 3… in
    /// write order, and the order of the steps below fixes the numbering.
    /// </summary>
    private void AddMsAcquisitionModels(IIntervalSettings builder)
    {
        // File counts are reported before any record is written.
        ListChromatogramTitles();
        var lastFileNumber = 0;
        if (dataFileChromatograms.Length != 0)
        {
            // Data-file chromatograms are written either when file info is available, or when
            // inference applies and the extra data exists.
            if (IsDataFileInfoAvailable() || (ShouldInferFileNameInfo() && CheckTimsTofDataExisting()))
            {
                AddFileNameProperties(1);
                AddLcChromatogramModelGroup(builder);
                AddLcChromatogramModels(ref lastFileNumber, GetChannelNumbers());
            }

            // When inference applies and the data exists, this also runs after the block above,
            // counting LC models across all of _massChromatograms, which the block above may just
            // have filled.
            if (ShouldInferFileNameInfo() && CheckTimsTofDataExisting())
            {
                AddInferredFileNameProperties(_massChromatograms.Sum(x => x.GetLcChromatogramModelCount()));
                AddLcChromatogramModelGroup(builder);
            }
        }

        // This step fills _readMassChromatograms and may add to chromatogramValuesList, so it must
        // run before the two loops that write those collections.
        if (ShouldDadChromatogramModelGroupBeAdded())
        {
            AddDadLcChromatogramModels(ref lastFileNumber);
        }

        // Extracted chromatograms come from _massChromatograms, which AddLcChromatogramModels
        // fills with target-fragment files, so this must follow that step.
        if (ShouldTimsTofChromatogramModelGroupBeAdded() && CheckTimsTofDataExisting())
        {
            AddExtractedChromatogramModels(ref lastFileNumber);
        }

        if (ShouldSignalChromatogramsBeAdded())
        {
            AddSignalChromatogramModels(ref lastFileNumber);
        }

        // A non-null chromatogramValuesList enables collection; each collected entry becomes one
        // quantitative analysis, ranged from its first to its last point's retention time.
        if (chromatogramValuesList != null)
        {
            foreach (var (title, peakList, detectorType) in chromatogramValuesList)
            {
                var analysis = GetDataFile().GetQuanAnalysis(++lastFileNumber);
                analysis.Load();
                analysis.SetDetectorType(detectorType);
                analysis.SetValueRange(new AlroliaValueRange<double>(peakList.FirstOrDefault().GetRetentionTime(), peakList.LastOrDefault().GetRetentionTime()));
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660144981), StringLookup.Get(-1660142851) + title);
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660142909), title);
                analysis.ClearUnits();
                MassChromatogramExporter.WriteLcChromatograms(analysis, peakList);
                analysis.Save();
            }
        }

        // Each channel chromatogram collected from the mass chromatogram files becomes one DAD
        // analysis, titled by formatting with the channel key.
        if (_readMassChromatograms != null)
        {
            foreach (var channel in _readMassChromatograms)
            {
                var analysis = GetDataFile().GetQuanAnalysis(++lastFileNumber);
                analysis.Load();
                analysis.SetDetectorType(AlroliaDetectorTypes.DAD);
                analysis.SetValueRange(new AlroliaValueRange<double>(channel.Value.FirstOrDefault().GetRetentionTime(), channel.Value.LastOrDefault().GetRetentionTime()));
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660144981), string.Format(StringLookup.Get(-1660142894), channel.Key));
                analysis.ClearUnits();
                MassChromatogramExporter.WriteLcChromatograms(analysis, channel.Value);
                analysis.Save();
            }
        }

        // A zero counter means no writer produced any record, for example when there are no data
        // files, no mass chromatogram files and no signal files, and the conversion fails.
        if (lastFileNumber == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA032001, null, null, null);
        }
    }

    /// <summary>
    /// Reports how many mass and signal files will be processed, each only when its conversion flag
    /// is set.
    /// </summary>
    private void ListChromatogramTitles()
    {
        if (ShouldConvertMsInfoReadResult())
        {
            ReportMsFileCount(massChromatograms.Length);
        }

        if (ShouldConvertDataFile())
        {
            ReportSignalFileCount(analysisChannelAsAnalysisTypes.Length);
        }
    }

    /// <summary>
    /// Files are split into detectable and undetectable sets. A single file is always undetectable.
    /// With two files, both are detectable only if both pass the check without the scan
    /// requirement; otherwise both are undetectable. With three or more files, each is judged
    /// alone, and Scan mode is required.
    /// </summary>
    private void AddLcChromatogramModels(ref int lastFileNumber, bool groupedByPolarity)
    {
        if (dataFileChromatograms.Length != 0)
        {
            var analysisTypeDetectableDataFileChromatograms = new List<int>();
            var analysisTypeUndetectableDataFileChromatograms = new List<int>();

            if (dataFileChromatograms.Length == 1)
            {
                analysisTypeUndetectableDataFileChromatograms.Add(0);
            }
            else if (dataFileChromatograms.Length == 2)
            {
                // For example, with file 0 active and positive but file 1 inactive, trueCount is 1
                // and both files take the undetectable, one-by-one path.
                var trueCount = Enumerable.Range(0, 2).Count(index => CanAnalysisTypeDetectable(index, out _, false));

                if (trueCount == 2)
                {
                    analysisTypeDetectableDataFileChromatograms.AddRange(new[] {0, 1});
                }
                else
                {
                    analysisTypeUndetectableDataFileChromatograms.AddRange(new[] {0, 1});
                }
            }
            else
            {
                CollectionHelper.ForEach(Enumerable.Range(0, dataFileChromatograms.Length), index =>
                {
                    if (CanAnalysisTypeDetectable(index, out _, true))
                    {
                        analysisTypeDetectableDataFileChromatograms.Add(index);
                        return;
                    }

                    analysisTypeUndetectableDataFileChromatograms.Add(index);
                });
            }

            // Detectable files are parsed concurrently: each parse is started and its task
            // collected before any is awaited.
            if (0 < analysisTypeDetectableDataFileChromatograms.Count)
            {
                var tempMassChromatogramList = new List<MassChromatogram>();
                var tasks = new List<Task>();
                var totalDataProcessPoints = (uint) 0;

                foreach (var index in analysisTypeDetectableDataFileChromatograms)
                {
                    var dataFileName = dataFileChromatograms[index];
                    var massChromatogram = new MassChromatogram();
                    tempMassChromatogramList.Add(massChromatogram);
                    // Only the out value is used here; the boolean result was already settled when
                    // the file was classified.
                    CanAnalysisTypeDetectable(index, out var msAcqInfo, false);
                    massChromatogram.applyMsAcqInfo(msAcqInfo);

                    var task = massChromatogram.parseDataFileAsync(dataFileName, false, index);
                    tasks.Add(task);
                }

                // All parses must finish before point counts and target-fragment statuses are read
                // below.
                Task.WaitAll(tasks.ToArray());

                foreach (var massChromatogram in tempMassChromatogramList)
                {
                    // The total covers every parsed file in the list, including those moved to
                    // _massChromatograms, and becomes the pooled channel set's channel number.
                    totalDataProcessPoints += (uint)massChromatogram.getChromatogramPointCount();
                }

                // Paths are joined for files whose target-fragment status is false, which are the
                // files pooled into the channel set below.
                var analysisTypeDetectableDataFileChromatogramsPathsString = string.Join(StringLookup.Get(-1660143308), tempMassChromatogramList.Where(x => x.getTargetFragmentStatus() == false).Select(x => x.getDataFilePath()));

                // Files with target-fragment info go to _massChromatograms and are written later
                // as extracted chromatograms, not pooled.
                CollectionHelper.ForEach(tempMassChromatogramList.Where(x => x.getTargetFragmentStatus() == true), x => _massChromatograms.Add(x));

                // Pooling into a single channel set happens only when grouping is enabled and at
                // least one file lacks target-fragment info.
                if (groupedByPolarity)
                {
                    if (tempMassChromatogramList.Any(x => x.getTargetFragmentStatus() == false))
                    {
                        // A queue is created for every file index, including files not classified
                        // as detectable; their queues stay empty.
                        var groupedByAcqStatus = Enumerable.Range(0, dataFileChromatograms.Length).ToDictionary(x => x, x => new Queue<MassChromatogram.fragmentProcessInfo>());
                        for (int i = 0; i < analysisTypeDetectableDataFileChromatograms.Count; i++)
                        {
                            var index = analysisTypeDetectableDataFileChromatograms[i];

                            // i indexes both lists in step, because both were filled in the same
                            // order in the parse loop.
                            if (tempMassChromatogramList[i].getTargetFragmentStatus() == false)
                            {
                                var fragmentProcessInfos = tempMassChromatogramList[i].getFragmentProcessInfoList();
                                for (int j = 0; j < fragmentProcessInfos.Length; j++)
                                {
                                    groupedByAcqStatus[index].Enqueue(fragmentProcessInfos[j]);
                                }
                            }
                        }

                        // A single channel set holds the fragments of all pooled files.
                        var builder = GetDataFile().GetChannelSet(++lastFileNumber);
                        builder.Load();
                        builder.SetDetectorType(AlroliaDetectorTypes.MS);
                        builder.SetChannelNumber(totalDataProcessPoints);
                        RecordHelper.AddProperty(builder, StringLookup.Get(-1660143298), StringLookup.Get(-1660143351) + analysisTypeDetectableDataFileChromatogramsPathsString);
                        builder.ClearUnits();

                        var pointIndex = 0u;

                        // Fragments from all files are flattened and sorted by retention time,
                        // with ties broken by file index. For example, fragments (file 1, 0.8),
                        // (file 0, 1.2) and (file 1, 1.2) come out in that order.
                        var orderChromatogramByPolarity = groupedByAcqStatus.SelectMany(x => x.Value.Select(y => (key: x.Key, value: y))).OrderBy(x => x.value.GetRetentionTime()).ThenBy(x => x.key);
                        foreach (var chromatogram in orderChromatogramByPolarity)
                        {
                            // Parameter numbers restart at 1 within each channel set.
                            var lcBuilder = builder.GetParameters(++pointIndex);
                            lcBuilder.Load();
                            lcBuilder.SetTimeOffset(chromatogram.value.GetRetentionTime());

                            // Polarity comes from the file's acquisition info when it is
                            // detectable without the scan requirement; otherwise it is NA.
                            lcBuilder.SetPolarity(CanAnalysisTypeDetectable(chromatogram.key, out var msAcqInfo, false) ? msAcqInfo.Polarity : AlroliaPolarityTypes.NA);

                            lcBuilder.ClearUnits();
                            // Mass and intensity arrays are both drawn from the same mass-ordered
                            // sequence, so their positions stay aligned.
                            var massListOrderByMass = chromatogram.value.GetScanPoints().OrderBy(x => x.GetMass());
                            var mass = massListOrderByMass.Select(x => x.GetMass()).ToArray();
                            var intensity = massListOrderByMass.Select(x => x.GetIntensity()).ToArray();
                            lcBuilder.Integrate(mass, intensity, false);
                            lcBuilder.Save();
                        }

                        builder.Save();
                    }
                }
            }

            // Undetectable files are parsed and written one at a time, each awaited before its
            // results are read.
            if (0 < analysisTypeUndetectableDataFileChromatograms.Count)
            {
                foreach (var index in analysisTypeUndetectableDataFileChromatograms)
                {
                    var dataFileName = dataFileChromatograms[index];

                    var chromatogramInfo = new MassChromatogram();
                    // The result is kept so the polarity can be set later only for detectable
                    // files.
                    var canAnalysisTypeDetectable = CanAnalysisTypeDetectable(index, out var msAcqInfo, false);
                    chromatogramInfo.applyMsAcqInfo(msAcqInfo);
                    chromatogramInfo.parseDataFileAsync(dataFileName, false, index).Wait();
                    var isTargetFragmentInfoExisting = chromatogramInfo.getTargetFragmentStatus();

                    if (isTargetFragmentInfoExisting == true)
                    {
                        _massChromatograms.Add(chromatogramInfo);
                    }
                    else
                    {
                        // continue also skips the chromatogramValuesList add below, so such a file
                        // contributes nothing when grouping is off.
                        if (!groupedByPolarity)
                        {
                            continue;
                        }

                        // Each non-pooled file gets its own channel set, identified only by its
                        // file name.
                        var builder = GetDataFile().GetChannelSet(++lastFileNumber);
                        builder.Load();
                        builder.SetDetectorType(AlroliaDetectorTypes.MS);
                        builder.SetChannelNumber((uint) chromatogramInfo.getChromatogramPointCount());
                        RecordHelper.AddProperty(builder, StringLookup.Get(-1660143298), Path.GetFileName(dataFileName));
                        builder.ClearUnits();

                        var pointIndex = (uint) 0;
                        var fragmentProcessInfoList = chromatogramInfo.getFragmentProcessInfoList();
                        for (int i = 0; i < fragmentProcessInfoList.Length; i++)
                        {
                            var fragmentProcessInfo = fragmentProcessInfoList[i];
                            var lcBuilder = builder.GetParameters(++pointIndex);
                            lcBuilder.Load();
                            lcBuilder.SetTimeOffset(fragmentProcessInfo.GetRetentionTime());

                            // Without detectable acquisition info, polarity is left unset rather
                            // than set to NA as in the pooled path.
                            if (canAnalysisTypeDetectable)
                                lcBuilder.SetPolarity(chromatogramInfo.getChromatogramInfo().Polarity);

                            lcBuilder.ClearUnits();
                            // Scan points are written in their stored order through
                            // writeMassChromatogram, unlike the mass-sorted Integrate call in the
                            // pooled path.
                            var dataPoints = fragmentProcessInfo.GetScanPoints().Select(x => new ChromatogramDataPoint(x.GetMass(), x.GetIntensity())).ToArray();
                            MassChromatogramExporter.writeMassChromatogram(lcBuilder, dataPoints, false);
                            lcBuilder.Save();
                        }

                        builder.Save();
                    }

                    // Both target-fragment files and written non-target files add their whole
                    // chromatogram here under their file name.
                    if (chromatogramValuesList != null)
                    {
                        chromatogramValuesList.Add((Path.GetFileName(dataFileName), chromatogramInfo.getChromatogramPoints(), AlroliaDetectorTypes.MS));
                    }
                }
            }
        }
    }

    /// <summary>
    /// _readMassChromatograms is recreated on each call, and each mass chromatogram file gets one
    /// DAD channel set.
    /// </summary>
    private void AddDadLcChromatogramModels(ref int lastFileNumber)
    {
        _readMassChromatograms = new List<KeyValuePair<ChannelInfo, List<ChromatogramDataPoint>>>();
        foreach (var fileName in massChromatograms)
        {
            var builder = GetDataFile().GetChannelSet(++lastFileNumber);
            // The semaphore starts at count zero, so any wait on it inside the reading task blocks
            // until the Release below.
            using (var semaphore = new SemaphoreSlim(0))
            {
                var windData = new MsWindData();
                // The reader receives the semaphore and the builder, a flag that is true when
                // chromatogram values are being collected, and channel info only when title
                // parsing is enabled.
                var task = windData.initMSWindData(fileName, false, semaphore, builder, chromatogramValuesList != null, _shouldChromatogramTitlesParsed ? _analysisConfig?.GetChannelInfo() : null);
                builder.Load();
                builder.SetDetectorType(AlroliaDetectorTypes.DAD);
                builder.SetChannelNumber((uint)windData.GetHeader().GetPointCount());
                RecordHelper.AddProperty(builder, StringLookup.Get(-1660143298), Path.GetFileName(fileName));
                builder.ClearUnits();
                // Release comes only after the builder is loaded and its detector type, channel
                // count and file-name property are set.
                semaphore.Release();
                // The reading task must finish before the builder is saved and before its
                // chromatogram points are read.
                task.Wait();
                builder.Save();

                if (chromatogramValuesList != null)
                {
                    chromatogramValuesList.Add((Path.GetFileName(fileName), windData.GetChromatogramPoints(), AlroliaDetectorTypes.DAD));
                }

                // The channel chromatograms of every file are kept, so all of them are written
                // later.
                _readMassChromatograms.AddRange(windData.GetChannelChromatograms() ?? new Dictionary<ChannelInfo, List<ChromatogramDataPoint>>());
            }
        }
    }

    /// <summary>
    /// Writes one SIM analysis for each extracted chromatogram of each target-fragment file.
    /// </summary>
    private void AddExtractedChromatogramModels(ref int lastFileNumber)
    {
        foreach (var massChromatogram in _massChromatograms)
        {
            foreach (var (targetValue, points) in massChromatogram.GetExtractedChromatograms())
            {
                var analysis = GetDataFile().GetQuanAnalysis(++lastFileNumber);
                analysis.Load();
                analysis.SetDetectorType(AlroliaDetectorTypes.MS);
                analysis.SetAnalysisType(AlroliaQuanAnalysisTypes.SIM);
                analysis.SetValueRange(new AlroliaValueRange<double>(points.FirstOrDefault().GetRetentionTime(), points.LastOrDefault().GetRetentionTime()));
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660143298), Path.GetFileName(massChromatogram.getDataFilePath()));
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660145000), targetValue);

                // Polarity is recorded only for active acquisition info whose polarity is not NA.
                if ((massChromatogram.getChromatogramInfo()?.IsActive ?? false) && massChromatogram.getChromatogramInfo().Polarity != AlroliaPolarityTypes.NA)
                {
                    RecordHelper.AddProperty(analysis, StringLookup.Get(-1660145342), massChromatogram.getChromatogramInfo().Polarity);
                }

                analysis.ClearUnits();
                MassChromatogramExporter.WriteLcChromatograms(analysis, points);
                analysis.Save();
            }
        }
    }

    /// <summary>
    /// Each signal file becomes one Analog analysis ranged by its first and last point retention
    /// times.
    /// </summary>
    private void AddSignalChromatogramModels(ref int lastFileNumber)
    {
        foreach (var signalFileName in analysisChannelAsAnalysisTypes)
        {
            var analysis = GetDataFile().GetQuanAnalysis(++lastFileNumber);
            var dadDataInfo = new DadDataInfo();
            dadDataInfo.init(signalFileName, false);
            analysis.Load();
            analysis.SetDetectorType(AlroliaDetectorTypes.Analog);
            analysis.SetValueRange(new AlroliaValueRange<double>(dadDataInfo.getChromatogramPoints().FirstOrDefault().GetRetentionTime(), dadDataInfo.getChromatogramPoints().LastOrDefault().GetRetentionTime()));

            var fileName = Path.GetFileName(signalFileName);
            // Group 2 of this match identifies the signal channel, and is used in both lookups
            // below.
            var match = Regex.Match(fileName, StringLookup.Get(-1660143335), RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // Channel info from the analysis config takes precedence; when that list exists
                // but has no matching name, the report's signal parameters are not consulted.
                if (_analysisConfig?.GetChannelInfo() != null)
                {
                    // Config channel names are compared case-insensitively against a fixed prefix
                    // followed by group 2.
                    var channelName = StringLookup.Get(-1660143119) + match.Groups[2].Value;
                    var channelInfo = _analysisConfig.GetChannelInfo().FirstOrDefault(x => string.Equals(x.GetName(), channelName, StringComparison.InvariantCultureIgnoreCase));
                    if (channelInfo != null)
                    {
                        RecordHelper.AddProperty(analysis, StringLookup.Get(-1660144981), string.Format(StringLookup.Get(-1660143161), channelInfo.GetSignal(), channelInfo.GetWavelength(), channelInfo.GetBandwidth(), channelInfo.GetReferenceWavelength(), channelInfo.GetReferenceBandwidth()));
                    }
                }
                else if (_reportLocator?.GetReader()?.GetSignalParams()?.Count > 0)
                {
                    // Here group 2 is matched directly against each signal ID, case-insensitively.
                    var signalId = match.Groups[2].Value;
                    var signalParam = _reportLocator.GetReader().GetSignalParams().FirstOrDefault(x => string.Equals(x.SignalID, signalId, StringComparison.InvariantCultureIgnoreCase));
                    if (signalParam != null)
                    {
                        RecordHelper.AddProperty(analysis, StringLookup.Get(-1660144981), string.Format(StringLookup.Get(-1660143161), signalParam.SignalID, signalParam.GetWavelength(), signalParam.GetBandwidth(), signalParam.GetReferenceWavelength(), signalParam.GetReferenceBandwidth()));
                    }
                }
            }
            else if (_analysisConfig?.GetAlternateEntries()?.Length > 0 && Regex.IsMatch(fileName, StringLookup.Get(-1660143179), RegexOptions.IgnoreCase))
            {
                // Each entry is its name, a separator, then value and unit joined with nothing
                // between them.
                var entries = string.Join(StringLookup.Get(-1660143219), _analysisConfig.GetAlternateEntries().Select(x => x.GetName() + StringLookup.Get(-1660142714) + x.GetValue() + x.GetUnit()));
                RecordHelper.AddProperty(analysis, StringLookup.Get(-1660144981), StringLookup.Get(-1660143212) + entries + StringLookup.Get(-1660143205));
            }

            // The file-name property is added to every signal analysis, after any title.
            RecordHelper.AddProperty(analysis, StringLookup.Get(-1660143298), fileName);
            analysis.ClearUnits();
            MassChromatogramExporter.WriteLcChromatograms(analysis, dadDataInfo.getChromatogramPoints());
            analysis.Save();
        }
    }

    /// <summary>
    /// Adds no cleanup of its own; disposal is left entirely to the base.
    /// </summary>
    protected override void Dispose2(bool disposing)
    {
        base.Dispose2(disposing);
    }

    #endregion
    #region Fields

    /// <summary>
    /// Data-file paths; position i pairs with key i + 1 in _msAcqInfo.
    /// </summary>
    private string[] dataFileChromatograms;
    /// <summary>
    /// Paths read through MsWindData, both for metadata and for the DAD channel sets.
    /// </summary>
    private string[] massChromatograms;
    /// <summary>
    /// Signal file paths, each written as an Analog analysis and used as the last metadata source.
    /// </summary>
    private string[] analysisChannelAsAnalysisTypes;
    private string operatorName;
    private string reportName;
    private string operetorName;
    /// <summary>
    /// Supplies channel info and alternate entries for signal titles and DAD channels.
    /// </summary>
    private XmlAnalysisConfig _analysisConfig;
    private ArchiveFileContainer _readOnlyFileContainer;
    /// <summary>
    /// First metadata source; when null, it is skipped.
    /// </summary>
    private TimsTofAcqMethodInfo acqMethodInfo;
    private PdaDataReader dataReader;
    private ReportLocator _reportLocator;
    /// <summary>
    /// Null disables collection; when non-null, each entry becomes one quantitative analysis at the
    /// end of AddMsAcquisitionModels.
    /// </summary>
    private List<(string title, List<ChromatogramDataPoint> peakList, AlroliaDetectorTypes detectorType)> chromatogramValuesList;
    private bool _shouldChromatogramTitlesParsed;
    private List<KeyValuePair<ChannelInfo, List<ChromatogramDataPoint>>> _readMassChromatograms;
    /// <summary>
    /// Acquisition info keyed from 1, looked up by CanAnalysisTypeDetectable.
    /// </summary>
    private Dictionary<int, MsAcqInfo> _msAcqInfo;
    /// <summary>
    /// Starts empty and accumulates parsed files with target-fragment info for
    /// extracted-chromatogram output.
    /// </summary>
    private List<MassChromatogram> _massChromatograms = new List<MassChromatogram>();

    #endregion
}
