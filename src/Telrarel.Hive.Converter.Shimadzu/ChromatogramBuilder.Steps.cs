/*
 * Converts data from a LabSolutions result object into output chromatograms, spectra and report
 * attributes. It builds one DAD chromatogram from PDA data, analog chromatograms from LSS
 * parameter and status channels, and a chart built from MS spectra that match known acquisition
 * events. Each output draws its id from a shared `dataId` counter passed by reference, so the
 * order of the Add/Write calls sets the ids. `LoadMassEvents` fills `EventInfos`, which the mass
 * methods read. `WriteSampleInfo` sets `HasOverride`, which `WriteSpectra` depends on, so it must
 * run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Telrarel.ALROLIA.Common;
using Shimadzu.LabSolutions.IO.FileProperty;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param;
using Shimadzu.LabSolutions.IO.Generic.Param.LSS;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.Generic.Param.PDA;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
    {
        /// <summary>
        /// Returns 1 only when TIC output is enabled and the PDA data holds at least one
        /// chromatogram; otherwise it returns 0.
        /// </summary>
        private int PdaChromatogramAvailable()
        {
            if (!this.WithTic() || 0 >= this.dataObject.LSSData.PDAChromatogram.GetChromatogramCount())
            {
                return 0;
            }
            return 1;
        }

    /// <summary>
    /// Builds a single DAD chromatogram over the PDA time axis and fills it one time point at a
    /// time through `context.LoadSpectrum`. It returns without using an id when there are no PDA
    /// chromatograms, when the multi-CR table cannot be read or is empty, or when no table entry
    /// yields a chromatogram.
    /// </summary>
    private void AddPdaChromatograms(ref int dataId)
    {
        PdaExportContext context = new PdaExportContext();
        context.Owner = this;
        if (this.dataObject.LSSData.PDAChromatogram.GetChromatogramCount() == 0)
        {
            return;
        }
        List<int> list;

        PDAMultiCRTable pDAMultiCRTable = null;
        if (this.dataObject.LSSData.PDAParam.GetWholeMultiCRTable(out pDAMultiCRTable) != 0 || pDAMultiCRTable == null || (pDAMultiCRTable.Table?.Count ?? 0) < 1)
        {
            return;
        }

        // Duplicate wavelength/CR-index keys are removed, so each key is loaded at most once. The
        // first key whose chromatogram is not null becomes the reference for the time axis.
        List<DerivativeKey<short, int>> wavelengthAndCrIndex = pDAMultiCRTable.Table.Select(DelegateCache.Instance.ToDerivativeKey).Distinct().ToList();
        context.result = null;
        context.advanced = this.GetSettings().ConsiderCompoundTable;
        context.reference = wavelengthAndCrIndex.Select(context.LoadChromatogram).FirstOrDefault(DelegateCache.Instance.IsNotNullChromatogram);
        if (context.reference == null)
        {
            return;
        }

        // This is the spacing between points in raw time units. For example, StartRT 0, EndRT
        // 60000 and 601 points give an interval of 60000 / 600 = 100.
        context.interval = (double)(context.reference.EndRT - context.reference.StartRT) / (double)(context.reference.ChromList.Count - 1);
        list = Enumerable.Range(0, context.reference.ChromList.Count).Select(context.ToTime).ToList();

        // The id is taken only after every early return, so a skipped PDA export does not use up a
        // number.
        context.source = this.GetDataSource().CreateChromatogram(++dataId);
        context.source.InitializeHeader();
        context.source.SetDetectorType(AlroliaDetectorTypes.DAD);
        // The scan range runs from the first to the last point of the time list, converted to
        // minutes.
        context.source.SetScanRange(new AlroliaValueRange<double>(ConvertToMinute(list.First()), ConvertToMinute(list.Last())));
        context.source.SetPointCount((uint)list.Count);
        context.source.BeginDataSet();
        CollectionHelper.ForEachItem(list, context.LoadSpectrum);
        context.source.EndDataSet();
    }

        /// <summary>
        /// Returns 0 when status-item chromatograms are not requested. Otherwise it returns the
        /// full count from `CountAllChromatograms`.
        /// </summary>
        private int CountChromatograms()
        {
            if (!this.WithStatusItemChromatogram())
            {
                return 0;
            }
            return this.CountAllChromatograms();
        }

        /// <summary>
        /// Adds the number of LSS chromatograms to the number of status items. Status items are
        /// counted only when they can be read without error.
        /// </summary>
        private int CountAllChromatograms()
        {
            int countOfNormalStatusItems = this.dataObject.LSSData.LSSChromatogram.GetChromatogramCount();
            List<LSSDataItemInfo> countOfDelayedStatusItems;
            if (this.dataObject.LSSData.LSSDetChInfo.GetLSSStatusItemInfo(out countOfDelayedStatusItems) == 0 && countOfDelayedStatusItems != null)
            {
                countOfNormalStatusItems += countOfDelayedStatusItems.Count;
            }
            return countOfNormalStatusItems;
        }

        /// <summary>
        /// Parameter chromatograms are written first, so they receive lower ids than the channel
        /// chromatograms.
        /// </summary>
        private void AddAllChromatograms(ref int dataId)
        {
            AddParameterChromatograms(ref dataId);
            AddChannelChromatograms(ref dataId);
        }

        /// <summary>
        /// Writes one analog chromatogram for each status item. No exception is caught here, so a
        /// failure on any item propagates to the caller.
        /// </summary>
        private void AddChannelChromatograms(ref int dataId)
        {
            List<LSSDataItemInfo> statusItemList;
            if (this.dataObject.LSSData.LSSDetChInfo.GetLSSStatusItemInfo(out statusItemList) != 0 || statusItemList == null)
            {
                return;
            }


            foreach (LSSDataItemInfo info in statusItemList)
            {
                ChromatogramHolder holder = new ChromatogramHolder();
                ChromatogramWriter chromDataObject = this.GetDataSource().AddChromatogram(++dataId);
                chromDataObject.SetDetectorType(AlroliaDetectorTypes.Analog);
                chromDataObject.SetAnalysisType(AlroliaQuanAnalysisTypes.NA);
                chromDataObject.InitializeHeader();
                // The title uses the three digits after "Ch" in the tag name, so a tag containing
                // "Ch005" gives "ch005:<source>". When there is no match, the group is empty and
                // the title starts with "ch:".
                Match match = Regex.Match(info.ASCIIChannelTagName, @"Ch(\d{3})");
                Attributes.SetUserParam(chromDataObject, "TITLE", string.Format("ch{0}:{1}", match.Groups[1], info.DataSourceName));
                Attributes.SetUserParam(chromDataObject, "DATA_NAME", info.DataName ?? string.Empty);
                Attributes.SetUserParam(chromDataObject, "IMPORT_NAME", info.ASCIIChannelTagName ?? string.Empty);
                // When the data cannot be read or has no points, the chromatogram is still written
                // with empty arrays. This keeps its id and attributes in the output.
                if (this.dataObject.LSSData.LSSChromatogram.GetLSSStatusChromatogram(out holder.Source, (int)info.RawDataChannel) != 0 || holder.Source.ChromList.Count == 0)
                {
                    chromDataObject.BeginDataSet();
                    chromDataObject.SetChromatogram(new double[0], new double[0]);
                }
                else
                {
                    // UNIT is set only when data was read. In both branches, every user parameter
                    // is written before `BeginDataSet`.
                    Attributes.SetUserParam(chromDataObject, "UNIT", holder.Source.Unit ?? string.Empty);
                    chromDataObject.BeginDataSet();
                    double[] times = Enumerable.Range(0, holder.Source.ChromList.Count).Select(holder.ToRetentionTime).ToArray<double>();
                    double[] intensities = holder.Source.ChromList.Select(holder.ToIntensity).ToArray<double>();
                    chromDataObject.SetChromatogram(times, intensities);
                }
                chromDataObject.EndDataSet();
            }
        }

    /// <summary>
    /// Writes one analog chromatogram for each chromatogram parameter ID. It returns early when
    /// there are no LSS chromatograms or when the ID list cannot be read or is empty.
    /// </summary>
    private void AddParameterChromatograms(ref int dataId)
    {
        if (this.dataObject.LSSData.LSSChromatogram.GetChromatogramCount() == 0)
        {
            return;
        }
        List<ChromatogramParameterId> chromatogramParameterIDList;
        if (this.dataObject.LSSData.LSSDetChInfo.GetChromatogramParameterIDList(out chromatogramParameterIDList) != 0 || (chromatogramParameterIDList?.Count ?? 0) < 1)
        {
            return;
        }
        // The setting is read once and then applies to every item in the loop.
        bool considerCompoundTable = this.GetSettings().ConsiderCompoundTable;
        foreach (ChromatogramParameterId sourceItem in chromatogramParameterIDList)
        {
            try
            {
                LSSChromatogramObject LSSChromatogram;
                ChromatogramWriter chromData = this.GetDataSource().AddChromatogram(++dataId);
                chromData.SetDetectorType(AlroliaDetectorTypes.Analog);
                chromData.SetAnalysisType(AlroliaQuanAnalysisTypes.NA);
                chromData.InitializeHeader();
                // The title joins the channel number with the data name, the user-defined source
                // name and the source name, separated by commas.
                Attributes.SetUserParam(chromData, "TITLE", string.Format("ch{0}:{1},{2},{3}", new object[] { sourceItem.ChNum, sourceItem.DataName, sourceItem.UserDefinedDataSourceName, sourceItem.DataSourceName }));
                chromData.BeginDataSet();

                // A read failure or an empty point list produces an empty chromatogram, not a
                // skipped one.
                if (this.dataObject.LSSData.LSSChromatogram.GetLSSChromatogramFromParameterIDAdvanced(out LSSChromatogram, sourceItem, considerCompoundTable) != 0 || LSSChromatogram.ChromList.Count == 0)
                {
                    chromData.SetChromatogram(new double[0], new double[0]);
                }
                else
                {
                    // Point x is placed at StartRT + x·Interval and converted to minutes. For
                    // example, StartRT 0 and Interval 500 put point 3 at 1500, which is 0.025 min.
                    double[] times = (from x in Enumerable.Range(0, LSSChromatogram.ChromList.Count) select ConvertToMinute(LSSChromatogram.StartRT + x * LSSChromatogram.Interval)).ToArray<double>();
                    double[] intensities = LSSChromatogram.ChromList.ToArray<double>();
                    chromData.SetChromatogram(times, intensities);
                }

                chromData.EndDataSet();
            }
            catch (Exception ex)
            {
                // An exception is reported and the loop moves on to the next item. The id already
                // taken for the failed item is not reused.
                this.GetMessenger().SendMessage(MessageStore.ALROLIA551005, string.Format("Failed to convert {0}. ( {1} )", sourceItem.ChNum, ex.Message));
            }
        }
    }

        /// <summary>
        /// Loads the MS event list into `EventInfos` and sets it to null when the call fails. When
        /// the acquisition-parameter XML is available, it also rebuilds the ident records, their
        /// lookup dictionary and the event groups. If that XML cannot be fetched, those three
        /// members keep their earlier values.
        /// </summary>
        private void LoadMassEvents()
        {
            if (this.dataObject.MS.Parameters.GetEventInfo(out this.EventInfos) != 0)
            {
                this.EventInfos = null;
            }
            if (this.EventInfos == null)
            {
                return;
            }

            string xml;
            if (this.dataObject.MS.Parameters.GetParameters(out xml, MassParams.msAcqParam) == 0)
            {
                // `XElement.Parse` throws on malformed XML, and nothing here catches it.
                XElement document = XElement.Parse(xml);
                this.IdentRecords = document.Descendants("MSParam").SelectMany((XElement element) =>
                {
                    EventXmlContext context = new EventXmlContext();
                    context.element = element;
                    return context.element.Descendants("QuantSetting").SelectMany(context.ReadRecords);
                }).ToList<IdentTableRecord>();
                // `ToDictionary` throws if two records produce the same key.
                this.IdentByKey = this.IdentRecords.ToDictionary(DelegateCache.Instance.CreateRecord);
                // Each event is group-joined to the records whose key matches its `CeRecord`. A
                // group keeps only the first matching record, or the default value when nothing
                // matches.
                this.ChromGroups = this.EventInfos
                    .GroupJoin(this.IdentRecords, (MassEventInfo x) => new CeRecord(x), DelegateCache.Instance.WrapRecord, DelegateCache.Instance.PairEventWith)
                    .Select(((MassEventInfo, IEnumerable<IdentTableRecord>) x) => new ChromGroup(x.Item1, x.Item2.FirstOrDefault<IdentTableRecord>()))
                    .ToList<ChromGroup>();
            }
        }

        /// <summary>
        /// Treats both result 0 and result -99997 as success; any other code returns false. The
        /// compound-table setting is passed for both of the call's final flags.
        /// </summary>
        private bool TryGetPpmChromatogram(out MassChromatogramObject result, short precursorEventId, short precursorEventNo, int startRt, short productMassChannelNo, short productTimeNo, short productEventNo)
        {
            bool considerCompoundTable = this.GetSettings().ConsiderCompoundTable;
            IoModuleResult num = this.dataObject.MS.Chromatogram.GetChromatogrambyPpmAdvanced(out result, precursorEventId, precursorEventNo, startRt, productMassChannelNo, productTimeNo, productEventNo, considerCompoundTable, considerCompoundTable);
            return num == 0 || (int)num == -99997;
        }

        /// <summary>
        /// Uses the same success rule as `TryGetPpmChromatogram`: 0 or -99997 counts as success.
        /// </summary>
        private bool TryGetEventChromatogram(out MassChromatogramObject result, MzTransition msTimeRange)
        {
            bool considerCompoundTable = this.GetSettings().ConsiderCompoundTable;
            IoModuleResult num = this.dataObject.MS.Chromatogram.GetChromatogrambyEventAdvanced(out result, msTimeRange, true, false, considerCompoundTable, considerCompoundTable);
            return num == 0 || (int)num == -99997;
        }

        /// <summary>
        /// Scales by 1/10000 and rounds to 6 decimals, so 12345 becomes 1.2345.
        /// </summary>
        private static double ScaleTenThousandths(int value)
        {
            return Math.Round((double)value * 0.0001, 6);
        }

        /// <summary>
        /// Divides by 60000 and rounds to 6 decimals, treating the input as milliseconds. For
        /// example, 90000 becomes 1.5.
        /// </summary>
        private static double ConvertToMinute(int time)
        {
            return Math.Round((double)time * 0.000016666666666666667, 6);
        }

        /// <summary>
        /// Does the same as the `int` overload, so that `long` times avoid narrowing.
        /// </summary>
        private static double ConvertToMinute(long time)
        {
            return Math.Round((double)time * 0.000016666666666666667, 6);
        }

        /// <summary>
        /// Writes sample, file and option attributes to the report section. It also sets
        /// `MinLevel`, `IsBuilt` and `HasOverride` for later steps.
        /// </summary>
        private void WriteSampleInfo(ReportSection store)
        {
            SampleInfoObject sampleInfo = this.dataObject.SampleInfo;
            SampleInfoFileObject sampleInfoFile = this.dataObject.SampleInfoFile;
            this.MinLevel = (short)(sampleInfo.Level - 1);
            string apparatus = null;
            // Any state other than Triple, IT or TOF reaches `Logger.Unreachable`, which leaves
            // the device type null.
            switch (this.State)
            {
                case ExportMode.Triple:
                    apparatus = "Nexera/LCMS-8060";
                    break;
                case ExportMode.IT:
                    apparatus = "Nexera/LCMS-8040";
                    break;
                case ExportMode.TOF:
                    apparatus = "Nexera/LCMS-9030";
                    break;
                default:
                    Logger.Unreachable();
                    break;
            }
            Attributes.SetUserParam(store, "DEVICE_TYPE", apparatus);
            Attributes.SetUserParam(store, "SAMPLE_ID", sampleInfo.SampleID?.ToUtf16());
            Attributes.SetUserParam(store, "SAMPLE_NAME", sampleInfo.SampleName?.ToUtf16());
            Attributes.SetUserParam(store, "OPERATOR_NAME", sampleInfo.OperatorName?.ToUtf16());
            Attributes.SetUserParam(store, "ACQUISITION_DATETIME", sampleInfo.AnalysisDate.ToUniversalTime());
            Attributes.SetUserParam(store, "TRAY_NAME", sampleInfo.TrayName);
            Attributes.SetUserParam(store, "VIAL_POSITION", sampleInfo.VialNumber);
            Attributes.SetUserParam(store, "BARCODE", sampleInfo.Barcode);
            Attributes.SetUserParam(store, "SAMPLE_TYPE", sampleInfo.SampleTypeID.ToString()?.ToUtf16());
            Attributes.SetUserParam(store, "DILUTION_FACTOR", CollectionHelper.ToDoubleCountingDecimals(sampleInfo.DilutionFactor));
            Attributes.SetUserParam(store, "INJECT_AMOUNT", CollectionHelper.ToDoubleCountingDecimals(sampleInfo.InjectionVolume));
            string methodPath = sampleInfoFile.MethodFile?.ToUtf16();
            string method = Path.GetFileName(methodPath);
            Attributes.SetUserParam(store, "INSTRUMENT_MAKER", AlroliaInstrumentManufacturers.Shimadzu);
            Attributes.SetUserParam(store, "METHOD_FILE", method);
            // The full path is also written only when it is not empty and contains more than the
            // file name. For example, "dir\a.lcm" differs from its file name "a.lcm".
            if (!string.IsNullOrEmpty(methodPath) && method != methodPath)
            {
                Attributes.SetUserParam(store, "METHOD_FILE_PATH", methodPath);
            }
            Attributes.SetUserParam(store, "T_DATAFILE_PATH", sampleInfoFile.DataFile?.ToUtf16());
            Attributes.SetUserParam(store, "TUNE_FILE_PATH", sampleInfoFile.TuneFile?.ToUtf16());
            Attributes.SetUserParam(store, "BATCH_FILE_PATH", sampleInfoFile.BatchFile?.ToUtf16());
            SampleInfoContext sampleInfoOption = new SampleInfoContext();
            sampleInfoOption.sampleInfo = this.dataObject.SampleInfoOption;
            if (sampleInfoOption.sampleInfo != null)
            {
                // Reads option pairs 1 to 10 and keeps only those that have a name. Each pair is
                // then written as "SO/<name>". Two options with the same name would make
                // `ToDictionary` throw.
                Dictionary<string, string> dic = Enumerable.Range(1, 10)
                    .Select(sampleInfoOption.ReadPair)
                    .Where(DelegateCache.Instance.HasName)
                    .ToDictionary(DelegateCache.Instance.GetFirstText, (StringPair<string, string> x) => x.GetSecond());
                if (0 < dic.Count)
                {
                    foreach (KeyValuePair<string, string> data in dic)
                    {
                        Attributes.SetUserParam(store, "SO/" + data.Key, data.Value);
                    }
                }
            }
            FilePropTagObject filePropTagObject = this.dataObject.FilePropTag;

            // A non-blank user comment marks the data as built. `HasOverride` additionally
            // requires the text "polarityMode=2" and controls the branch taken in `WriteSpectra`.
            this.IsBuilt = !string.IsNullOrWhiteSpace(filePropTagObject?.UserComment);
            this.HasOverride = this.IsBuilt && filePropTagObject.UserComment.Contains("polarityMode=2");

            Attributes.SetUserParam(store, "JCAMPDX", filePropTagObject?.UserComment?.ToUtf16());
        }

        /// <summary>
        /// Reads delay times for each compound entry. With `HasOverride` set, it applies them
        /// through the context and leaves `ValuesByEvent` unchanged. Otherwise it stores them in
        /// `ValuesByEvent` keyed by event. It does nothing when `CompoundEntries2` is null or
        /// yields no entries.
        /// </summary>
        private void WriteSpectra(ReportSection store)
        {
            SpectraContext context = new SpectraContext();
            context.owner = this;
            context.section = store;
            if (this.CompoundEntries2 == null)
            {
                return;
            }
            List<ChannelPair<short, double[]>> source = this.CompoundEntries2.Select(context.ReadDelayTimes).ToList();
            if (source.Count == 0)
            {
                return;
            }
            if (this.HasOverride)
            {
                CollectionHelper.ForEachItem(source, context.ApplyDelayTimes);
                return;
            }

            // A duplicate event key among the entries would make `ToDictionary` throw.
            this.ValuesByEvent = source.ToDictionary(DelegateCache.Instance.GetKey, (ChannelPair<short, double[]> x) => x.GetSecond());
        }

        /// <summary>
        /// Returns 1 when at least one loaded event is a compound event. It returns 0 when there
        /// are none or when `EventInfos` is null.
        /// </summary>
        private int HasMassEvents()
        {
            List<MassEventInfo> events = this.EventInfos;
            bool hasAny = events != null && events.Any(DelegateCache.Instance.IsCompoundEvent);
            return hasAny ? 1 : 0;
        }

        private void WriteMassSpectra(ref int dataId)
        {
            MsExportContext context = new MsExportContext();
            context.owner = this;
            // With no events loaded, the method returns before taking an id.
            if ((this.EventInfos?.Count ?? 0) == 0)
            {
                return;
            }

            context.firstEvent = null;
            context.lastEvent = null;

            // The LINQ chain is deferred, so `TrackEvent` updates `firstEvent` and `lastEvent`
            // only when `ToDictionary` runs. Events are keyed by (event id, event no), and for a
            // repeated key only the first event is kept.
            Dictionary<(short, short), MassEventInfo> eventMap = this.EventInfos
                .Where(context.IsInRange)
                .Select(context.TrackEvent)
                .GroupBy(DelegateCache.Instance.FirstItem)
                .ToDictionary(x => x.Key, x => x.First().Item2);
            if (eventMap.Count == 0)
            {
                return;
            }

            context.ordinal = 0u;
            // When there is no first event or the retention time cannot be mapped to a scan, the
            // ordinal falls back to 99999.
            if (context.firstEvent == null || this.dataObject.MS.Spectrum.RetTimeToScan(out context.ordinal, context.firstEvent.EndRt, context.firstEvent.Event) != 0)
            {
                context.ordinal = 99999u;
            }

            int delayTime = 0;
            // The delay time stays 0 unless the compound-table setting is on and the calculation
            // succeeds.
            if (!this.GetSettings().ConsiderCompoundTable || this.dataObject.GetCalculatedDelaytime(out delayTime, DetectorNumber.msStrategyMS1) != 0)
            {
                delayTime = 0;
            }
            ChartSource chromDataObject = null;
            // The id is reserved before any spectrum is read; it is given back if nothing is
            // written.
            context.channelIndex = ++dataId;
            Func<ChartSource> createChromatogram = context.CreateChromatogram;
            AcqModes? modes = null;
            bool flag = false;
            uint count = 0u;

            uint spectrumIndex;
            int retentionTime;
            int msLevel;
            int scanType;
            uint scanNumber;
            Polarities polarity;
            int eventId;
            int eventNo;
            // Scans are numbered from 1, and the loop runs until `GetMSSpectrumInfo` returns a
            // non-zero code.
            for (spectrumIndex = 1u; this.dataObject.MS.Spectrum.GetMSSpectrumInfo(spectrumIndex, out retentionTime, out msLevel, out scanType, out scanNumber, out polarity, out eventId, out eventNo) == 0; spectrumIndex++)
            {
                (short, short) pid = ((short)eventId, (short)eventNo);
                // A spectrum is used only when its event is in the map. For snap files, it must
                // also be MS level 1.
                if (eventMap.ContainsKey(pid) && (!this.IsSnapFile() || msLevel == 1))
                {
                    MassEventInfo param = eventMap[pid];
                    MassSpectrumObject spectrum;
                    this.dataObject.MS.Spectrum.GetMSSpectrumByScan(out spectrum, spectrumIndex, true);
                    AcqModes mode = spectrum.AnalysisMode;
                    // `WriteSpectrumRecord` receives the chart by reference together with a
                    // factory, so the chart is created on first use and shared by every later
                    // spectrum.
                    this.WriteSpectrumRecord(spectrum, ref chromDataObject, ref count, createChromatogram, param, delayTime);
                    if (!modes.HasValue)
                    {
                        modes = mode;
                    }
                    else if (modes.Value != mode)
                    {
                        flag = true;
                    }
                }
            }

            // No matching spectrum was written, so the reserved id is handed back and the counter
            // is left as it was on entry.
            if (chromDataObject == null)
            {
                dataId--;
                return;
            }
            // The analysis mode is recorded only when every written spectrum reported the same
            // mode.
            if (modes.HasValue && !flag)
            {
                Attributes.SetUserParam(chromDataObject, "Analysys_mode", modes.Value.ToString());
            }
            chromDataObject.EndDataSet();
        }
    }
