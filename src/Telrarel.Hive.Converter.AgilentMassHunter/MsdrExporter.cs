/*
 * Converts one acquisition folder, read through the mass-spectrometry data reader, into a single
 * sample in the output data file. The sample gets instrument and sample attributes, summary
 * counts, a TIC section of spectra, SRM and SIM chromatograms, and non-MS detector chromatograms
 * and UV sections. The call order is fixed: SetSourcePath, then OpenAndValidate, then
 * CreateHeader, which runs AddInstrumentInformation and then WriteScans. WriteScans first runs
 * counting passes, which also load method-file key scans and groups into fields, and then writes
 * data sets numbered from one counter passed by ref. Issues collected during writing are sent as
 * messages and then cleared.
 */
using Agilent.MassSpectrometry.DataAnalysis;
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MSLevel = Agilent.MassSpectrometry.DataAnalysis.MSLevel;

internal sealed partial class MsdrExporter : ConversionReaderBase
{
    /// <summary>
    /// Scan-type flags are tested with a bitwise AND against a record's MSScanType, which can carry
    /// several flags at once. A test passes only when every bit of the constant is set in the
    /// value.
    /// </summary>
    private const MSScanType FullScanType = MSScanType.Scan;
    private const MSScanType SelectedIonScanType = MSScanType.SelectedIon;
    private const MSScanType ContributionScanType = MSScanType.MultipleReaction;
    private const MSScanType ProductScanType = MSScanType.ProductIon;
    private const MSScanType PrecursorScanType = MSScanType.PrecursorIon;
    private const MSScanType NeutralGainScanType = MSScanType.NeutralGain;
    private const MSScanType NeutralLossScanType = MSScanType.NeutralLoss;

    /// <summary>
    /// Chromatogram kinds requested from the reader for multiple-reaction and selected-ion
    /// extraction. Each is paired with the matching scan-type filter when a BDAChromFilter is
    /// built.
    /// </summary>
    private const ChromType ContributionChromType = ChromType.MultipleReaction;
    private const ChromType SelectedIonChromType = ChromType.SelectedIonMonitoring;

    /// <summary>
    /// Device kinds select a path. TOF lets MetaDataWatchDog load key scans for the join in
    /// WriteScans. The three UV kinds feed DAD chromatograms and UV sections. The two analog kinds
    /// feed analog chromatograms.
    /// </summary>
    private const DeviceType TofDeviceType = DeviceType.TOF;
    private const DeviceType UvDeviceTypeA = DeviceType.DiodeArrayDetector;
    private const DeviceType AnalogDeviceTypeA = DeviceType.AnalogDigitalConverter;
    private const DeviceType AnalogDeviceTypeB = DeviceType.ADCA;
    private const DeviceType UvDeviceTypeB = DeviceType.VariableWavelengthDetector;
    private const DeviceType UvDeviceTypeC = DeviceType.MultiWavelengthDetector;

    /// <summary>
    /// Non-MS signals are always requested as stored chromatograms, both when counting and when
    /// writing.
    /// </summary>
    private const StoredDataType SignalDataType = StoredDataType.Chromatograms;

    /// <summary>
    /// File-name part of a sample-info value, set in AddInstrumentInformation. It names the method
    /// subfolder opened by OpenMethodFile, so it must be set before WriteScans runs. It stays null
    /// when no non-empty value was seen.
    /// </summary>
    private string _analysisFileName;
    /// <summary>
    /// Scan records left after the MRM and SIM exclusion and the optional key-scan join. Each keeps
    /// its reader index, its scan type and the matched key, which is null when no key scans were
    /// loaded. Built in WriteScans and read by WriteTicSection.
    /// </summary>
    private IList<(int Index, IMSScanRecord ScanRecord, MSScanType ScanType, ScanRangeKey KeyScan)> _filteredScanRecords;
    /// <summary>
    /// Opened in OpenAndValidate and closed there after CreateHeader returns, so all reading must
    /// happen within that call.
    /// </summary>
    private IMsdrDataReader _dataReader;
    /// <summary>
    /// Stays null unless CreateMhdScanRecord ran. While null, WriteScans keeps every filtered scan
    /// instead of joining against keys.
    /// </summary>
    private IList<ScanRangeKey> _keyScanRecords;
    /// <summary>
    /// Holds a deferred LINQ query over the method items. Each enumeration, such as the Count in
    /// MetaDataWatchDog and the loop in WriteProfileMsChromatograms, groups and sorts them again.
    /// </summary>
    private IEnumerable<IGrouping<GroupKey, ScanEntry>> _groupedKeyScans;
    /// <summary>
    /// Latest report found in the method folder. WriteProfileMsChromatograms uses it as a fallback
    /// source for a chromatogram's value attribute and skips it when null.
    /// </summary>
    private ReportIndex _reportIndex;
    /// <summary>
    /// These three lists collect identifiers while data is written. Each list is emptied after its
    /// issues are sent, so a later report starts fresh.
    /// </summary>
    private List<string> _excludedScans = new List<string>();
    private List<string> _oversizedDataScans = new List<string>();
    private List<string> _nonexistentChromatograms = new List<string>();

    /// <summary>
    /// Only stores the output file; nothing is read until SetSourcePath is called.
    /// </summary>
    public MsdrExporter(DataFile dataFile)
    {
        SetDataFile(dataFile);
    }

    /// <summary>
    /// Entry point of a conversion. It stores the path and runs the whole read between Begin and
    /// End on the data file, which must be a RecordWriter for the casts to succeed. An exception
    /// from OpenAndValidate leaves before End is reached.
    /// </summary>
    public override void SetSourcePath(string path)
    {
        sourcePath = path;
        ((RecordWriter)GetDataFile()).Begin();
        OpenAndValidate();
        ((RecordWriter)GetDataFile()).End();
    }

    /// <summary>
    /// Read analysis data.
    /// </summary>
    public void OpenAndValidate()
    {
        // Cancellation is rethrown unchanged so the caller can stop. Three kinds of failure each
        // become a RawDataAccessException with their own message: I/O errors carrying an HResult,
        // a missing native library, and any other exception, including an I/O error without an
        // HResult, which fails the filter. OpenDataFile returning false is treated like the last
        // kind.
        var result = false;
        try
        {
            _dataReader = new MassSpecDataReader();
            result = _dataReader.OpenDataFile(sourcePath);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (IOException ex) when (ExceptionFilter.TryGetHResult(ex, out _))
        {
            throw new RawDataAccessException(MessageStore.ALROLIA031014, ex);
        }
        catch (DllNotFoundException ex)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA031015, ex);
        }
        catch (Exception ex)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA031007, ex);
        }

        if (result == false)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA031007);
        }

        // Everything is read while the file is open. CloseDataFile is reached only when
        // CreateHeader returns normally.
        CreateHeader();

        _dataReader.CloseDataFile();
    }

    /// <summary>
    /// Writes sample number 1. AddInstrumentInformation must run before WriteScans, because it
    /// commits the sample attributes and sets _analysisFileName, which OpenMethodFile needs when
    /// WriteScans loads the method file.
    /// </summary>
    private void CreateHeader()
    {
        CountSink entry = GetDataFile().CreateSample(1);
        entry.Begin();
        IBDASampleData[] sampleInfos = _dataReader.GetSampleCollection();

        AddInstrumentInformation(entry, sampleInfos);
        WriteScans(entry);

        entry.End();
    }

    /// <summary>
    /// Maps each sample-info entry, by its internal name, onto one attribute of the entry. It also
    /// keeps one entry's value in batchIndex, which is later used to find this run's position in an
    /// XML file beside the data folder. Entries whose names match no branch are ignored.
    /// </summary>
    private void AddInstrumentInformation(CountSink entry, IBDASampleData[] sampleInfos)
    {
        string batchIndex = string.Empty;

        var isDone = false;
        // The manufacturer is written as a fixed value, not taken from the sample data.
        AttributeWriter.SetAttribute<AlroliaInstrumentManufacturers>(entry, StringLookup.GetString(-72661404), AlroliaInstrumentManufacturers.Agilent);
        AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661230), StringLookup.GetString(-72659484));

        foreach (IBDASampleData sampleInfo in sampleInfos)
        {
            string internalName = sampleInfo.InternalName;
            if (internalName == StringLookup.GetString(-72659520))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661295), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659536))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661312), sampleInfo.DisplayValue);
                // When several entries match, the last one's value is the one used for the XML
                // lookup.
                batchIndex = sampleInfo.DisplayValue;
            }
            else if (internalName == StringLookup.GetString(-72659564))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659834), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659504))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659862), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659588))
            {
                // An empty value is skipped. Otherwise only the file-name part is kept in the
                // field; for example, dir\run.m gives run.m. The full value is written as a second
                // attribute only when it had a directory part.
                if (!string.IsNullOrEmpty(sampleInfo.DisplayValue))
                {
                    _analysisFileName = Path.GetFileName(sampleInfo.DisplayValue);
                    AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661344), _analysisFileName);
                    if (sampleInfo.DisplayValue != _analysisFileName)
                    {
                        AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659867), sampleInfo.DisplayValue);
                    }
                }
            }
            else if (internalName == StringLookup.GetString(-72659639))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659902), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659627))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661493), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659688))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661477), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659722))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661506), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659552))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659876), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659752))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72659921), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659796))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661595), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659621) || internalName == StringLookup.GetString(-72659789))
            {
                // Two internal names can both supply the acquisition time. isDone makes the first
                // value that parses win, and later ones are ignored. The exact formats are tried
                // first using the current culture, since the provider is null, then a general
                // parse. The result is stored as UTC. A value that fails both parses leaves the
                // attribute unset, so a later entry can still supply it.
                if (!string.IsNullOrWhiteSpace(sampleInfo.DisplayValue) && !isDone)
                {
                    if (DateTimeOffset.TryParseExact(sampleInfo.DisplayValue,
                        new[] { StringLookup.GetString(-72659918),
                            StringLookup.GetString(-72659949),
                            StringLookup.GetString(-72657921),
                            StringLookup.GetString(-72657959),
                            StringLookup.GetString(-72658010),
                            StringLookup.GetString(-72658043),
                            StringLookup.GetString(-72658073)
                        },
                        null, DateTimeStyles.AllowWhiteSpaces, out var offsetDateTime))
                    {
                        AttributeWriter.SetAttribute<DateTime>(entry, StringLookup.GetString(-72661459), offsetDateTime.UtcDateTime);
                        isDone = true;
                    }
                    else if (DateTimeOffset.TryParse(sampleInfo.DisplayValue, out offsetDateTime))
                    {
                        AttributeWriter.SetAttribute<DateTime>(entry, StringLookup.GetString(-72661459), offsetDateTime.UtcDateTime);
                        isDone = true;
                    }
                }
            }
            else if (internalName == StringLookup.GetString(-72659731))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72661439), sampleInfo.DisplayValue);
            }
            else if (internalName == StringLookup.GetString(-72659654))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72658105), sampleInfo.DisplayValue);
            }
        }

        // The suffix is joined by string concatenation, not Path.Combine, so no separator is added
        // between the directory and the suffix.
        var acqXmlPath = Path.GetDirectoryName(sourcePath) + StringLookup.GetString(-72658136);
        // The XML is read only when the file exists and batchIndex, with a fixed substring
        // removed, parses as an integer. An empty batchIndex fails the parse and skips the XML.
        if (File.Exists(acqXmlPath) && int.TryParse(batchIndex.Replace(StringLookup.GetString(-72658126), string.Empty), out var startSeq))
        {
            string methodPath = string.Empty;
            string acqStartTime = string.Empty;
            var vialPos = new List<string>();

            // FileShare.ReadWrite lets the file open even while another process holds it open for
            // writing.
            using (var xmlStream = new FileStream(acqXmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var xml = XmlReader.Create(xmlStream, new XmlReaderSettings() { IgnoreComments = true, IgnoreWhitespace = true }))
            {
                // The loop is a streaming state machine. nodeName holds the local name of the
                // previous node, so a text node is credited to the element read just before it.
                // Text captured for four element names gives the method path, the start time, a
                // type name and a value. The type and value are handled and then cleared whenever
                // an element with a fifth name is read.
                var beginSeqPos = false;
                var done = false;
                string currentMethodPath = string.Empty;
                string currentAcqStartTime = string.Empty;
                string nodeName = string.Empty;
                string elmentName = string.Empty;
                string val = string.Empty;
                var vials = new List<string>();

                while (xml.Read())
                {
                    if (xml.HasValue)
                    {
                        // ToLower with CompareTo equal to zero makes the element-name match
                        // case-insensitive. Only non-empty text nodes are captured.
                        if (nodeName.ToLower().CompareTo(StringLookup.GetString(-72658163)) == 0 && xml.NodeType == XmlNodeType.Text && xml.Value.ToString().Length > 0)
                        {
                            currentMethodPath = xml.Value.ToString();
                        }
                        if (nodeName.ToLower().CompareTo(StringLookup.GetString(-72658145)) == 0 && xml.NodeType == XmlNodeType.Text && xml.Value.ToString().Length > 0)
                        {
                            currentAcqStartTime = xml.Value.ToString();
                        }
                        if (nodeName.ToLower().CompareTo(StringLookup.GetString(-72658193)) == 0 && xml.NodeType == XmlNodeType.Text && xml.Value.ToString().Length > 0)
                        {
                            elmentName = xml.Value.ToString();
                        }
                        if (nodeName.ToLower().CompareTo(StringLookup.GetString(-72658179)) == 0 && xml.NodeType == XmlNodeType.Text && xml.Value.ToString().Length > 0)
                        {
                            val = xml.Value.ToString();
                        }
                    }

                    // LocalName matches both the start and end tags of this element, so the
                    // pending type and value are handled at the first of them and are then empty
                    // at the second.
                    if (xml.LocalName.ToLower().CompareTo(StringLookup.GetString(-72658231)) == 0)
                    {
                        if (elmentName.Length > 0)
                        {
                            var type = elmentName.ToLower().Trim();
                            if (type == StringLookup.GetString(-72658235))
                            {
                                // An empty value is skipped; otherwise the first character is dropped
                                // before the number check, so only values like a letter and then digits
                                // are kept.
                                if (val.Trim().Length > 0 && int.TryParse(val.Trim().Substring(1), out _))
                                {
                                    vials.Add(val.Trim());
                                }
                            }
                            else if (type == StringLookup.GetString(-72658126))
                            {
                                // The sequence entry equal to startSeq starts collecting. The next
                                // different sequence number after that sets done and stops
                                // reading. For example, with startSeq 3 and entries 1, 2, 3, 4,
                                // collection starts at 3 and reading stops at 4.
                                if (int.TryParse(val, out var seqValue) && seqValue == startSeq)
                                {
                                    beginSeqPos = true;
                                }
                                else if (beginSeqPos)
                                {
                                    done = true;
                                }
                            }
                            else if (type == StringLookup.GetString(-72658258))
                            {
                                // These three types each append their trimmed value as one part of
                                // the vial record, even when it is empty.
                                vials.Add(val.Trim());
                            }
                            else if (type == StringLookup.GetString(-72658248))
                            {
                                vials.Add(val.Trim());
                            }
                            else if (type == StringLookup.GetString(-72658296))
                            {
                                vials.Add(val.Trim());
                            }
                            else if (type == StringLookup.GetString(-72658285))
                            {
                                // This type closes a vial record. The record is kept only inside
                                // the wanted sequence and only with exactly four parts. The method
                                // path and start time are taken from the latest captured values at
                                // that point. The parts are cleared in every case, so an
                                // incomplete record is dropped.
                                if (beginSeqPos && vials.Count == 4)
                                {
                                    methodPath = currentMethodPath;
                                    acqStartTime = currentAcqStartTime;
                                    vialPos.Add(string.Join(StringLookup.GetString(-72658333), (IEnumerable<string>)vials));
                                }
                                vials.Clear();
                            }
                            if (done)
                            {
                                break;
                            }
                        }
                        elmentName = val = string.Empty;
                    }

                    nodeName = xml.LocalName;
                }
            }
            // All three attributes are written only when at least one vial position was found. The
            // positions are joined one per line.
            if (ListHelper.HasItems<string>(vialPos))
            {
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72658309), methodPath);
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72658368), acqStartTime);
                AttributeWriter.SetAttribute(entry, StringLookup.GetString(-72658385), string.Join(Environment.NewLine, vialPos));
            }
        }
        // Commits the attributes set above, whether or not the XML file was read.
        entry.Commit();
    }

    /// <summary>
    /// The counting passes run first. They set the counts, and they load _keyScanRecords and
    /// _groupedKeyScans, which the join below and WriteProfileMsChromatograms use. WriteCounts must
    /// then run before any section or chromatogram is created.
    /// </summary>
    public void WriteScans(CountSink entry)
    {
        MetaDataWatchDog();
        CreateChargeCountNonMsData();

        // Every scan index from 0 to the total minus one is queried. Records carrying the
        // multiple-reaction or selected-ion flag are dropped, because those are written as
        // chromatograms instead. The query is lazy and is run once by the ToList below.
        IEnumerable<(int Index, IMSScanRecord ScanRecord)> scanRecords = Enumerable.Range(0, (int)_dataReader.MSScanFileInformation.TotalScansPresent)
            .Select(QueryScanRecord)
            .Where(x => (x.ScanRecord.MSScanType & ContributionScanType) != ContributionScanType && !((x.ScanRecord.MSScanType & SelectedIonScanType) == SelectedIonScanType));

        // With key scans, a scan is kept only when its tuple equals a key's tuple position by
        // position. Scans matching no key drop out, and a scan matching several keys appears once
        // per key. Tuple equality is exact, so the double values must match exactly.
        List<(int Index, IMSScanRecord ScanRecord, MSScanType ScanType, ScanRangeKey KeyScan)> joinedScanRecords = _keyScanRecords == null
            ? scanRecords.Select(x => (x.Index, x.ScanRecord, x.ScanRecord.MSScanType, (ScanRangeKey)null)).ToList()
            : scanRecords.Join(_keyScanRecords,
                x => (GetDeviceCategoryMsScanType(x.ScanRecord.MSScanType), x.ScanRecord.TimeSegment, x.ScanRecord.MZOfInterest),
                key => (key.GetScanType(), key.GetMsLevel(), Math.Abs(key.GetScanValue())),
                (x, key) => (x.Index, x.ScanRecord, x.ScanRecord.MSScanType, key)).ToList();

        _filteredScanRecords = joinedScanRecords.Select(x => (x.Index, x.ScanRecord, x.ScanType, x.KeyScan)).ToList();

        // In MS1-only mode, the MS1 count becomes 1 when any kept record is a full scan at MS
        // level. Otherwise the value set earlier stays.
        if (ShouldKeepOnlyMs1Spectra())
        {
            if (_filteredScanRecords.Any(x => (x.ScanType & FullScanType) == FullScanType && x.ScanRecord.MSLevel == MSLevel.MS))
            {
                SetMs1Count(1);
            }
        }

        WriteCounts(entry);

        // Each written section or chromatogram takes the next number, so dataSetCount is both the
        // running index and the total written; zero at the end means nothing was exported.
        int dataSetCount = 0;
        if (_dataReader.FileInformation.IsMSDataPresent())
        {
            if (HasTicScans() || HasBpcScans())
            {
                IBDAMSScanFileInformation scanInfo = _dataReader.FileInformation.MSScanFileInformation;

                var isAdded = false;
                // isAdded is set for MRM and SIM files even when their chromatograms were not
                // requested. The exception below therefore fires only when the file has neither
                // flag and no TIC spectrum was written.
                if ((scanInfo.ScanTypes & ContributionScanType) == ContributionScanType)
                {
                    if (HasBpcScans() && GetQuanAlternateRequested())
                    {
                        WriteProfileMsChromatograms(ref dataSetCount);
                    }

                    isAdded = true;
                }

                if ((scanInfo.ScanTypes & SelectedIonScanType) == SelectedIonScanType)
                {
                    if (HasBpcScans() && GetQuanRequested())
                    {
                        WriteTwcChromatograms(ref dataSetCount);
                    }

                    isAdded = true;
                }

                if (HasTicScans())
                {
                    // The TIC section counts as added only if it kept its index;
                    // WriteTicSection takes back its index when no spectrum was written.
                    var targetAdded = dataSetCount;
                    WriteTicSection(ref dataSetCount);
                    if (targetAdded < dataSetCount)
                    {
                        isAdded = true;
                    }
                }
                if (!isAdded)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA531008, null,
                        StringLookup.GetString(-72658421) + scanInfo.ScanTypes.ToString() + StringLookup.GetString(-72658409));
                }
            }
        }

        // Non-MS detectors are skipped in full-scan-only mode, matching the same check in
        // CreateChargeCountNonMsData.
        if (_dataReader.FileInformation.IsNonMSDataPresent() && !IsFullScanOnly())
        {
            WriteNonMsData(ref dataSetCount);
        }

        // Zero here means no section or chromatogram was written by any path, which is reported as
        // an error.
        if (dataSetCount == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA031009);
        }
    }

    /// <summary>
    /// Maps MS/MS flags to a ScanKind for the key-scan join. The order of tests sets precedence
    /// when several flags are present; for example, Precursor together with Product gives
    /// PrecursorScan. Plain full scans give NA.
    /// </summary>
    private ScanKind GetDeviceCategoryMsScanType(MSScanType value)
    {
        if ((value & PrecursorScanType) == PrecursorScanType)
        {
            return ScanKind.PrecursorScan;
        }
        if ((value & ProductScanType) == ProductScanType)
        {
            return ScanKind.ProductScan;
        }
        if ((value & NeutralLossScanType) == NeutralLossScanType)
        {
            return ScanKind.ConstantNeutralLossOrGainScan;
        }
        if ((value & NeutralGainScanType) == NeutralGainScanType)
        {
            return ScanKind.ConstantNeutralLossOrGainScan;
        }

        return ScanKind.NA;
    }

    /// <summary>
    /// Counting pass run before any writing. With the TIC requested and MS1-only mode off, the MS1
    /// count becomes 1 in two cases: the file has full scans, or it is a TOF file with at least one
    /// MS/MS scan type. The TOF case also loads the key scans. Otherwise the count is set to 0.
    /// </summary>
    private void MetaDataWatchDog()
    {
        if (!_dataReader.FileInformation.IsMSDataPresent()) return;
        IBDAMSScanFileInformation msScanFileInformation = _dataReader.FileInformation.MSScanFileInformation;

        if (GetTicRequested() && !ShouldKeepOnlyMs1Spectra())
        {
            var hasMS = (msScanFileInformation.ScanTypes & FullScanType) == FullScanType;
            if (msScanFileInformation.DeviceType == TofDeviceType && 0 < GetMsScanTypes(msScanFileInformation.ScanTypes).Count())
            {
                CreateMhdScanRecord();
                hasMS = true;
            }
            SetMs1Count(hasMS ? 1 : 0);
        }

        if (GetBpcRequested())
        {
            if (GetQuanAlternateRequested() && ((msScanFileInformation.ScanTypes & ContributionScanType) == ContributionScanType))
            {
                CreateScanRecordForMsSpectrumProfile();
                // One MS2 entry is counted per key-scan group, matching the one chromatogram per
                // group written by WriteProfileMsChromatograms, though groups with no chromatogram are
                // skipped there.
                SetMs2Count(GetMs2Count() + _groupedKeyScans.Count());
            }
            if (GetQuanRequested() && ((msScanFileInformation.ScanTypes & SelectedIonScanType) == SelectedIonScanType))
            {
                // Adds one per SIM ion listed in the file information.
                SetMs2Count(GetMs2Count() + msScanFileInformation.SIMIons.Length);
            }
        }
    }

    /// <summary>
    /// Counting pass for UV devices only. Each non-empty signal adds one to the product count. A
    /// non-empty TWC sets the precursor count to 1 rather than adding to it, so several devices
    /// still give 1.
    /// </summary>
    private void CreateChargeCountNonMsData()
    {
        if (!_dataReader.FileInformation.IsNonMSDataPresent() || IsFullScanOnly())
            return;

        var dataInterface = _dataReader as INonmsDataReader;

        // Get all analog/other devices defined for this acq method
        var devs = dataInterface.GetNonmsDevices();

        if (devs == null || devs.Length == 0)
        {
            return;
        }

        foreach (var device in devs)
        {
            if (device.DeviceType == UvDeviceTypeA || device.DeviceType == UvDeviceTypeB || device.DeviceType == UvDeviceTypeC)
            {
                // Handle SIGNALS
                if (GetCompoundRequested())
                {
                    var chromInfos = dataInterface.GetSignalInfo(device, SignalDataType);
                    if (chromInfos.Length != 0)
                    {
                        foreach (var chromInfo in chromInfos)
                        {
                            var chromData = dataInterface.GetSignal(chromInfo);
                            if (chromData != null && chromData.TotalDataPoints != 0)
                            {
                                SetProductCount(GetProductCount() + 1);
                            }
                        }
                    }
                }

                // Handle TWC
                if (GetEicRequested())
                {
                    var chrom = dataInterface.GetTWC(device);
                    if (chrom != null && chrom.TotalDataPoints != 0)
                    {
                        SetPrecursorCount(1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Yields each of the four MS/MS flags present in the value, in a fixed order. MetaDataWatchDog
    /// only counts the results.
    /// </summary>
    private IEnumerable<MSScanType> GetMsScanTypes(MSScanType value)
    {
        MSScanType[] values = { ProductScanType, PrecursorScanType, NeutralLossScanType, NeutralGainScanType };
        foreach (var v in values)
        {
            if ((value & v) == v)
                yield return v;
        }
    }

    /// <summary>
    /// Takes the next data-set index and writes one MS section. The section count is the total
    /// number of scans present, not the number written. Full scans are grouped by MS level and
    /// collision energy. When any MS or All-level group has a non-zero energy, the method reads a
    /// retention-time range, warning if none is found. It also sets energyThreshold to the smallest
    /// absolute energy over all groups and names the section by whether All-level groups exist.
    /// </summary>
    private void WriteTicSection(ref int dataSetCount)
    {
        long totalScans = _dataReader.MSScanFileInformation.TotalScansPresent;
        DataFile dataFile = GetDataFile();
        SectionWriter section = dataFile.CreateSection(++dataSetCount);
        section.Begin();
        section.SetDetectorType(AlroliaDetectorTypes.MS);
        section.SetCount((uint)totalScans);
        section.Commit();

        double? energyThreshold = null;
        AlroliaValueRange<double> timeRange = null;
        ILookup<LevelEnergyKey<MSLevel, double>, int> levelEnergies = _filteredScanRecords
            .Where(x => (x.ScanType & FullScanType) == FullScanType)
            .Select(x => new Triple<int, MSLevel, double>(x.ScanRecord.ScanID, x.ScanRecord.MSLevel, x.ScanRecord.CollisionEnergy))
            .ToLookup(x => new LevelEnergyKey<MSLevel, double>(x.GetSecond(), x.GetThird()), x => x.GetFirst());

        if (0 < levelEnergies.Count(x => (x.Key.GetLevel() == MSLevel.MS || x.Key.GetLevel() == MSLevel.All) && !(x.Key.GetEnergy() == 0d)))
        {
            timeRange = RangeReader.ReadRetentionTimeRange(sourcePath);
            if (timeRange == null)
            {
                string message = StringLookup.GetString(-72658496);
                GetResultDetail().SendMessage(MessageStore.ALROLIA531001, message);
            }
            // For example, groups at MS with energy 0 and with energy 20 give a threshold of 0, so
            // in MS1-only mode every scan with a positive collision energy is skipped.
            energyThreshold = levelEnergies.Select(x => Math.Abs(x.Key.GetEnergy())).Min();
            if (levelEnergies.Any(x => x.Key.GetLevel() == MSLevel.All))
            {
                section.SetName(StringLookup.GetString(-72658575));
            }
            else
            {
                section.SetName(StringLookup.GetString(-72658621));
            }
        }

        uint spectrumIndex = 0u;
        foreach (var filteredScanRecord in _filteredScanRecords)
        {
            IMSScanRecord scanRecord = filteredScanRecord.ScanRecord;
            // && binds tighter than ||. Outside MS1-only mode, every filtered record is written.
            // In that mode, MSMS records are skipped, and so are records whose energy is above the
            // threshold when one exists.
            if (!ShouldKeepOnlyMs1Spectra() || scanRecord.MSLevel != MSLevel.MSMS && (!energyThreshold.HasValue || !(scanRecord.CollisionEnergy > energyThreshold.Value)))
            {
                SpectrumWriter spectrum = section.CreateSpectrum(++spectrumIndex);
                spectrum.Begin();
                // The fragmentor-voltage attribute is written only for positive voltages.
                if (scanRecord.FragmentorVoltage > 0d)
                {
                    AttributeWriter.SetAttribute<double>(spectrum, StringLookup.GetString(-72660224), scanRecord.FragmentorVoltage);
                }
                WriteScanSpectrum(spectrum, filteredScanRecord.Index, energyThreshold, timeRange, filteredScanRecord.KeyScan, filteredScanRecord.ScanType);
                spectrum.End();
            }
        }
        // An empty section is not closed and its index is handed back, so the caller sees
        // dataSetCount unchanged.
        if (spectrumIndex > 0u)
        {
            // Sends the excluded and oversized scan messages once, only for a section that is
            // kept.
            ReportScanIssues();
            section.End();
            return;
        }
        dataSetCount = dataSetCount - 1;
    }

    /// <summary>
    /// Applies only to a calibration with exactly two steps whose second step has the given power
    /// flags and six coefficients, and it needs at least two X points. The first two masses are
    /// turned into times. A precision, capped at five digits, is taken from their difference, and
    /// both times are scaled to integer bins. For example, times 12.3456 and 12.3461 with four
    /// digits give bins 123456 and 123461, so firstBin is 123456 and binStep is 5.
    /// </summary>
    private bool TryWriteTofCalibration(SpectrumWriter writer, IBDASpecData spectrum)
    {
        if (spectrum.TofCalibration != null && spectrum.TofCalibration.StepCount() == 2)
        {
            var tradStep = (Agilent.MassSpectrometry.ITofCalStepTrad)spectrum.TofCalibration.GetStep(0);
            var polyStep = (Agilent.MassSpectrometry.ITofCalStepPoly)spectrum.TofCalibration.GetStep(1);
            if (polyStep.PowerFlags == 2730L && polyStep.Coefficients.Length == 6)
            {
                var times = new double[2];
                var masses = new double[] { spectrum.XArray[0], spectrum.XArray[1] };
                spectrum.TofCalibration.MassesToTimes(masses, times);
                int digits = GetDecimalPlaces(times[1] - times[0]);
                if (digits > 5)
                {
                    digits = 5;
                }
                double scale = Math.Pow(10d, digits);
                int[] bins = times.Select(x => (int)Math.Round(x * scale)).ToArray();
                int firstBin = bins[0];
                int binStep = bins[1] - bins[0];
                // Layout of the 13 values: A and To, six polynomial coefficients, TMin, TMax,
                // first bin, bin step, and digit count. The points are then written with null X
                // values.
                var coefficients = new double[13];
                coefficients[0] = tradStep.A;
                coefficients[1] = tradStep.To;
                for (int i = 0; i < polyStep.Coefficients.Length; i++)
                {
                    coefficients[i + 2] = polyStep.Coefficients[i];
                }
                coefficients[8] = polyStep.TMin;
                coefficients[9] = polyStep.TMax;
                coefficients[10] = firstBin;
                coefficients[11] = binStep;
                coefficients[12] = digits;
                writer.SetPoints(null, Array.ConvertAll<float, double>(spectrum.YArray, x => x), coefficients, 1);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts the characters after the point in the invariant string. A whole number gives 0. For
    /// an exponent form the exponent text is counted too; for example, 1.5E-05 gives 5, and 1E-05,
    /// which has no point, gives 0.
    /// </summary>
    private static int GetDecimalPlaces(double value)
    {
        string[] parts = value.ToString(CultureInfo.InvariantCulture).Split(new char[] { '.' });
        if (parts.Length < 2)
        {
            return 0;
        }
        return parts[1].Length;
    }

    /// <summary>
    /// Fills _keyScanRecords, which makes WriteScans use the join. It throws when the method XML
    /// cannot be found.
    /// </summary>
    private void CreateMhdScanRecord()
    {
        MethodFile methodFile = OpenMethodFile().Item2;
        _keyScanRecords = methodFile.GetItems().Select(x => new ScanRangeKey(x)).ToList();
    }

    /// <summary>
    /// More than ten excluded scans are reported by count alone; ten or fewer are also listed by
    /// name. Oversized scans always get a count line, and names are added only for ten or fewer.
    /// Both lists are cleared after sending.
    /// </summary>
    private void ReportScanIssues()
    {
        if (_excludedScans.Count > 0)
        {
            var message = new StringBuilder();
            if (_excludedScans.Count > 10)
            {
                message.Append(string.Format(StringLookup.GetString(-72658643), _excludedScans.Count));
            }
            else
            {
                message.Append(string.Format(StringLookup.GetString(-72658705), _excludedScans.Count));
                string scans = string.Join(StringLookup.GetString(-72658780), _excludedScans);
                message.AppendLine(scans);
            }
            GetResultDetail().SendMessage(MessageStore.ALROLIA531003, message);
            _excludedScans.Clear();
        }
        if (_oversizedDataScans.Count > 0)
        {
            var message = new StringBuilder();
            message.AppendLine(string.Format(StringLookup.GetString(-72658755), _oversizedDataScans.Count));
            if (_oversizedDataScans.Count <= 10)
            {
                string scans = string.Join(StringLookup.GetString(-72658888), _oversizedDataScans);
                message.AppendLine(scans);
            }
            GetResultDetail().SendMessage(MessageStore.ALROLIA531002, message);
            _oversizedDataScans.Clear();
        }
    }

    /// <summary>
    /// Reports groups that had no chromatogram and chromatograms that no group used. Both are
    /// listed in full, whatever their number.
    /// </summary>
    private void ReportChromatogramIssues(HashSet<ChromKey> unusedKeys)
    {
        if (_nonexistentChromatograms.Count > 0)
        {
            var message = new StringBuilder();
            message.AppendLine(string.Format(StringLookup.GetString(-72658895), _nonexistentChromatograms.Count));
            message.Append(string.Join(StringLookup.GetString(-72658780), _nonexistentChromatograms));
            GetResultDetail().SendMessage(MessageStore.ALROLIA531004, message);
            _nonexistentChromatograms.Clear();
        }
        if (unusedKeys.Count > 0)
        {
            var message = new StringBuilder();
            message.AppendLine(string.Format(StringLookup.GetString(-72656910), unusedKeys.Count));
            message.Append(string.Join(StringLookup.GetString(-72658780), unusedKeys.Select(x => x.ToString())));
            GetResultDetail().SendMessage(MessageStore.ALROLIA531004, message);
        }
    }

    /// <summary>
    /// Builds the method folder from the source path, a fixed subfolder and the method name, which
    /// falls back to a fixed name when _analysisFileName is empty. Two XML file names are tried in
    /// turn, and RawDataAccessException is thrown when neither exists. The folder is returned too,
    /// so the caller can open the report index there.
    /// </summary>
    private (string, MethodFile) OpenMethodFile()
    {
        string methodName = string.IsNullOrEmpty(_analysisFileName) ? StringLookup.GetString(-72656965) : _analysisFileName;
        string methodFolder = Path.Combine(sourcePath, StringLookup.GetString(-72657009), methodName);
        string xmlPath = Path.Combine(methodFolder, StringLookup.GetString(-72656999));
        if (!File.Exists(xmlPath))
        {
            xmlPath = Path.Combine(methodFolder, StringLookup.GetString(-72657056));
        }
        if (!File.Exists(xmlPath))
        {
            throw new RawDataAccessException(MessageStore.ALROLIA531010, null, StringLookup.GetString(-72657040));
        }
        var methodFile = new MethodFile(xmlPath);
        return (methodFolder, methodFile);
    }

    /// <summary>
    /// 寄与成分グループの作成.
    /// </summary>
    private void CreateScanRecordForMsSpectrumProfile()
    {
        // Groups are ordered by compound, precursor, product and energy. This order sets the
        // chromatogram numbering in WriteProfileMsChromatograms.
        var (methodFolder, methodFile) = OpenMethodFile();
        _groupedKeyScans = methodFile.GetItems()
            .GroupBy(x => new GroupKey(x))
            .OrderBy(group => group.Key.CompoundName)
            .ThenBy(group => group.Key.Precursor)
            .ThenBy(group => group.Key.Product)
            .ThenBy(group => group.Key.Energy);

        // May yield null; WriteProfileMsChromatograms checks for that before use.
        _reportIndex = ReportIndex.OpenLatest(methodFolder);
    }

    /// <summary>
    /// Reads every multiple-reaction chromatogram, one per scan segment, keyed by ChromKey.
    /// unusedKeys starts as all of those keys. Each method group is looked up by its key. A group
    /// with no chromatogram is recorded and takes no index. Otherwise the group's segments are
    /// stitched, in item time order, into one trace with checks on time, m/z and energy, and any
    /// failed check throws.
    /// </summary>
    private void WriteProfileMsChromatograms(ref int dataSetCount)
    {
        IBDAChromFilter chromFilter = new BDAChromFilter();
        chromFilter.ChromatogramType = ContributionChromType;
        chromFilter.MSScanTypeFilter = ContributionScanType;
        chromFilter.ExtractOneChromatogramPerScanSegment = true;
        chromFilter.DoCycleSum = false;
        ILookup<ChromKey, IBDAChromData> allUids = _dataReader.GetChromatogram(chromFilter).ToLookup(x => new ChromKey(x));
        HashSet<ChromKey> unusedKeys = allUids.Select(x => x.Key).ToHashSet();

        foreach (var charge in _groupedKeyScans)
        {
            ChromKey analysisInfoKey = charge.Key;
            if (!allUids.Contains(analysisInfoKey))
            {
                _nonexistentChromatograms.Add(charge.Key.ToString());
                continue;
            }

            ChromatogramWriter handle = GetDataFile().CreateChromatogram(++dataSetCount);
            handle.Begin();

            double[] xValues = null;
            float[] yValues = null;
            AlroliaValueRange<double> precursorRange = null;
            var firstMismatchAllowed = true;
            var scanTimeStart = 0.0;
            var scanStart = 0.0;
            var scanEnd = 0.0;
            var chromFoundCount = 0;
            var prevPolarity = IonPolarity.Unassigned;
            // scanTimeStart is the end time of the last appended segment. Once it is positive,
            // each item's time must be within 1 of it in both directions. For example, a previous
            // end of 5.0 and an item time of 6.5 differ by 1.5, which throws the later-than error.
            // A null item time makes both comparisons false and skips the check.
            foreach (var item in charge.OrderBy(x => x.GetTime()))
            {
                chromFoundCount++;
                if (0d < scanTimeStart)
                {
                    if (1d < scanTimeStart - item.GetTime())
                    {
                        throw new RawDataAccessException(MessageStore.ALROLIA531011, null, StringLookup.GetString(-72657165) + string.Format(StringLookup.GetString(-72657230), chromFoundCount, item.GetTime(), scanTimeStart, dataSetCount, item));
                    }
                    if (1d < item.GetTime() - scanTimeStart)
                    {
                        throw new RawDataAccessException(MessageStore.ALROLIA531012, null, StringLookup.GetString(-72657350) + string.Format(StringLookup.GetString(-72657413), chromFoundCount, item.GetTime(), scanTimeStart, dataSetCount, item));
                    }
                }

                IBDAChromData[] chromInfos;
                // With a time, only the chromatogram whose start is nearest to it is used, and a
                // tie keeps the earlier one because OrderBy is stable. Without a time, all of the
                // key's chromatograms are used in start order.
                if (item.GetTime().HasValue)
                {
                    chromInfos = new[]
                    {
                        allUids[analysisInfoKey]
                            .Select(x => new TimedChromatogram<IBDAChromData, double>(x, Math.Abs(x.AcquiredTimeRange[0].Start - item.GetTime().Value)))
                            .OrderBy(x => x.GetDistance())
                            .First()
                            .GetItem()
                    };
                }
                else
                {
                    chromInfos = allUids[analysisInfoKey].OrderBy(x => x.AcquiredTimeRange[0].Start).ToArray();
                }
                unusedKeys.Remove(analysisInfoKey);

                for (int i = 0; i < chromInfos.Length; i++)
                {
                    var chromInfo = chromInfos[i];
                    // The first assigned polarity is kept. A later, different polarity that is not
                    // Unassigned turns it into Mixed. Unassigned never changes the value.
                    if (prevPolarity == IonPolarity.Unassigned)
                    {
                        prevPolarity = chromInfo.IonPolarity;
                    }
                    else if (chromInfo.IonPolarity != IonPolarity.Unassigned && chromInfo.IonPolarity != prevPolarity)
                    {
                        prevPolarity = IonPolarity.Mixed;
                    }
                    scanStart = ChromMath.GetPrecursorMz(chromInfo);
                    scanEnd = ChromMath.GetProductMz(chromInfo);
                    // For an item's first chromatogram, a start more than 0.1 away from the item
                    // time is tolerated only until some item has matched within 0.1. For example,
                    // a first item off by 0.05 clears the flag, and a later item off by 0.3 then
                    // throws.
                    if (i == 0)
                    {
                        if (item.GetTime().HasValue)
                        {
                            double difference = Math.Abs(chromInfo.AcquiredTimeRange[0].Start - item.GetTime().Value);
                            if (0.1 < difference)
                            {
                                if (!firstMismatchAllowed)
                                {
                                    throw new RawDataAccessException(MessageStore.ALROLIA531013, null, StringLookup.GetString(-72657509)
                                        + string.Format(StringLookup.GetString(-72657589), dataSetCount, item.GetPrimary(), item.GetSecondary(), item.GetEnergy(), item.GetTime())
                                        + string.Format(StringLookup.GetString(-72657625), scanStart, scanEnd, chromInfo.CollisionEnergy, chromInfo.AcquiredTimeRange[0].Start));
                                }
                            }
                            else
                            {
                                firstMismatchAllowed = false;
                            }
                        }
                    }
                    else
                    {
                        // Later chromatograms within one item must start within 1 of the previous
                        // segment's end.
                        if (1d < scanTimeStart - chromInfo.AcquiredTimeRange[0].Start)
                        {
                            throw new RawDataAccessException(MessageStore.ALROLIA531011, null, StringLookup.GetString(-72657165) + string.Format(StringLookup.GetString(-72657637), i, chromInfo.AcquiredTimeRange[0].Start, scanTimeStart, dataSetCount, item));
                        }
                        if (1d < chromInfo.AcquiredTimeRange[0].Start - scanTimeStart)
                        {
                            throw new RawDataAccessException(MessageStore.ALROLIA531012, null, StringLookup.GetString(-72657350) + string.Format(StringLookup.GetString(-72657759), i, chromInfo.AcquiredTimeRange[0].Start, scanTimeStart, dataSetCount, item));
                        }
                    }

                    // The first segment's arrays are used by reference. Each Concat after that
                    // builds new arrays, so the trace grows in stitching order.
                    if (xValues == null)
                    {
                        xValues = chromInfo.XArray;
                        yValues = chromInfo.YArray;
                    }
                    else
                    {
                        xValues = xValues.Concat(chromInfo.XArray).ToArray();
                        yValues = yValues.Concat(chromInfo.YArray).ToArray();
                    }

                    if (precursorRange == null)
                    {
                        precursorRange = new AlroliaValueRange<double>(chromInfo.AcquiredTimeRange[0].Start, chromInfo.AcquiredTimeRange[0].End);
                    }
                    else
                    {
                        precursorRange.Update(new[] { chromInfo.AcquiredTimeRange[0].Start, chromInfo.AcquiredTimeRange[0].End });
                    }
                    scanTimeStart = chromInfo.AcquiredTimeRange[0].End;
                    // Every segment's precursor m/z, product m/z and collision energy must each
                    // lie within 0.1 of the item's values.
                    if (0.1 < Math.Abs(scanStart - item.GetPrimary()) || 0.1 < Math.Abs(scanEnd - item.GetSecondary()) || 0.1 < Math.Abs(chromInfo.CollisionEnergy - item.GetEnergy()))
                    {
                        throw new RawDataAccessException(MessageStore.ALROLIA531013, null, StringLookup.GetString(-72657844)
                            + string.Format(StringLookup.GetString(-72657589), dataSetCount, item.GetPrimary(), item.GetSecondary(), item.GetEnergy(), item.GetTime())
                            + string.Format(StringLookup.GetString(-72657625), scanStart, scanEnd, chromInfo.CollisionEnergy, chromInfo.AcquiredTimeRange[0].Start));
                    }
                }
            }

            handle.SetTimeRange(precursorRange);
            handle.SetDetectorType(AlroliaDetectorTypes.MS);
            handle.SetQuanType(AlroliaQuanAnalysisTypes.SRM);
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661889), charge.Key.Precursor);
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661950), charge.Key.Product);
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661763), charge.Key.Energy);
            AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72661817), charge.Key.CompoundName);
            AttributeWriter.SetAttribute<AlroliaPolarityTypes>(handle, StringLookup.GetString(-72661908), GetPolarityType(prevPolarity));

            // The value attribute comes from the first item when it has one. Otherwise the report
            // index is searched, a non-zero result counting as found, and the measurement's third
            // value is written when present.
            if (charge.Count() >= 1 && charge.First().GetValue().HasValue)
            {
                AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661846), charge.First().GetValue());
            }
            else if (_reportIndex != null)
            {
                GroupKey groupKey = charge.Key;
                if ((int)_reportIndex.FindMeasurement(groupKey.CompoundName, groupKey.Precursor, groupKey.Product, groupKey.Energy, out Measurement measurement) != 0)
                {
                    if (measurement.GetThirdValue().HasValue)
                    {
                        AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661846), measurement.GetThirdValue().Value);
                    }
                }
            }

            // Attributes are committed before the points are written and the chromatogram is
            // ended, the same order used by every writer here.
            handle.Commit();
            SpectrumPoints.WriteChromatogramPoints(handle, xValues, yValues);
            handle.End();
        }

        // Sent once after all groups, so each missing group and each unused chromatogram is listed
        // once.
        ReportChromatogramIssues(unusedKeys);
    }

    /// <summary>
    /// Writes each selected-ion chromatogram, one per scan segment, as its own data set. They are
    /// sorted by mass-range start and then by acquisition start. The first mass range is read as a
    /// center-and-width range for the two m/z attributes.
    /// </summary>
    public void WriteTwcChromatograms(ref int dataSetCount)
    {
        IBDAChromFilter chromFilter = new BDAChromFilter();
        chromFilter.ChromatogramType = SelectedIonChromType;
        chromFilter.MSScanTypeFilter = SelectedIonScanType;
        chromFilter.ExtractOneChromatogramPerScanSegment = true;
        chromFilter.DoCycleSum = false;

        var sortedChromData = _dataReader.GetChromatogram(chromFilter)
            .OrderBy(x => x.MeasuredMassRange[0].Start)
            .ThenBy(x => x.AcquiredTimeRange[0].Start);
        foreach (var chromInfo in sortedChromData)
        {
            var timeRange = new AlroliaValueRange<double>(chromInfo.AcquiredTimeRange[0].Start, chromInfo.AcquiredTimeRange[0].End);
            ChromatogramWriter handle = GetDataFile().CreateChromatogram(++dataSetCount);
            handle.Begin();
            handle.SetDetectorType(AlroliaDetectorTypes.MS);
            handle.SetTimeRange(timeRange);
            handle.SetQuanType(AlroliaQuanAnalysisTypes.SIM);
            var massRange = chromInfo.MeasuredMassRange[0] as CenterWidthRange;
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661834), massRange.Center);
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661883), massRange.Width);
            AttributeWriter.SetAttribute<AlroliaPolarityTypes>(handle, StringLookup.GetString(-72661908), GetPolarityType(chromInfo.IonPolarity));
            AttributeWriter.SetAttribute<double>(handle, StringLookup.GetString(-72661763), chromInfo.CollisionEnergy);
            AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72657883), StringLookup.GetString(-72657915));
            handle.Commit();
            SpectrumPoints.WriteChromatogramPoints(handle, chromInfo.XArray, chromInfo.YArray);
            handle.End();
        }
    }

    /// <summary>
    /// Writes one chromatogram for each non-empty signal of each analog or UV device, plus one DAD
    /// section of UV spectra per UV device when its TWC has points. An error reading one signal is
    /// reported and that signal is skipped. An error listing a device's signals is reported and
    /// that device's signals are skipped.
    /// </summary>
    public void WriteNonMsData(ref int dataSetCount)
    {
        var dataInterface = _dataReader as INonmsDataReader;
        var devs = dataInterface.GetNonmsDevices();
        if (devs == null || devs.Length == 0)
        {
            return;
        }

        foreach (var device in devs)
        {
            if (device.DeviceType == AnalogDeviceTypeB || device.DeviceType == AnalogDeviceTypeA)
            {
                if (HasCompoundScans())
                {
                    try
                    {
                        var signalInfos = dataInterface.GetSignalInfo(device, SignalDataType);
                        if (signalInfos.Length != 0)
                        {
                            foreach (var signalInfo in signalInfos)
                            {
                                try
                                {
                                    var chromData = dataInterface.GetSignal(signalInfo);
                                    if (chromData != null && chromData.TotalDataPoints != 0)
                                    {
                                        ChromatogramWriter handle = GetDataFile().CreateChromatogram(++dataSetCount);
                                        handle.Begin();
                                        handle.SetDetectorType(AlroliaDetectorTypes.Analog);
                                        handle.SetQuanType(AlroliaQuanAnalysisTypes.NA);
                                        AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72661817), StringLookup.GetString(-72655921) + chromData.SignalName + StringLookup.GetString(-72655909) + chromData.SignalDescription);
                                        AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72657883), string.Format(StringLookup.GetString(-72655917), device.DeviceType));
                                        handle.Commit();
                                        SpectrumPoints.WriteChromatogramPoints(handle, chromData.XArray, chromData.YArray);
                                        handle.End();
                                    }
                                }
                                catch (Exception e)
                                {
                                    GetResultDetail().SendMessage(MessageStore.ALROLIA531006, StringLookup.GetString(-72655961) + signalInfo.SignalName + StringLookup.GetString(-72655997) + e.Message);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        GetResultDetail().SendMessage(MessageStore.ALROLIA531005, StringLookup.GetString(-72656041) + e.Message);
                    }
                }
            }

            if (device.DeviceType == UvDeviceTypeA || device.DeviceType == UvDeviceTypeB || device.DeviceType == UvDeviceTypeC)
            {
                // Handle SIGNALS
                if (HasCompoundScans())
                {
                    try
                    {
                        var signalInfos = dataInterface.GetSignalInfo(device, SignalDataType);
                        if (signalInfos.Length != 0)
                        {
                            foreach (var signalInfo in signalInfos)
                            {
                                try
                                {
                                    var chromData = dataInterface.GetSignal(signalInfo);
                                    if (chromData != null && chromData.TotalDataPoints != 0)
                                    {
                                        ChromatogramWriter handle = GetDataFile().CreateChromatogram(++dataSetCount);
                                        handle.Begin();
                                        handle.SetDetectorType(AlroliaDetectorTypes.DAD);
                                        handle.SetQuanType(AlroliaQuanAnalysisTypes.NA);
                                        AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72661817), StringLookup.GetString(-72655921) + chromData.SignalName + StringLookup.GetString(-72655909) + chromData.SignalDescription);
                                        AttributeWriter.SetAttribute(handle, StringLookup.GetString(-72657883), string.Format(StringLookup.GetString(-72656177), device.DeviceType));
                                        handle.Commit();
                                        SpectrumPoints.WriteChromatogramPoints(handle, chromData.XArray, chromData.YArray);
                                        handle.End();
                                    }
                                }
                                catch (Exception e)
                                {
                                    GetResultDetail().SendMessage(MessageStore.ALROLIA531006, StringLookup.GetString(-72655961) + signalInfo.SignalName + StringLookup.GetString(-72655997) + e.Message);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        GetResultDetail().SendMessage(MessageStore.ALROLIA531005, StringLookup.GetString(-72656041) + e.Message);
                    }
                }

                // Handle TWC
                if (HasEicScans())
                {
                    var chrom = dataInterface.GetTWC(device);
                    if (chrom != null && chrom.TotalDataPoints != 0)
                    {
                        // The section count is the number of TWC time points. A time point with no
                        // spectra is skipped, so fewer spectra can be written, and the section is
                        // ended and keeps its index either way.
                        SectionWriter section = GetDataFile().CreateSection(++dataSetCount);
                        section.Begin();
                        section.SetDetectorType(AlroliaDetectorTypes.DAD);
                        AttributeWriter.SetAttribute(section, StringLookup.GetString(-72656169), string.Format(StringLookup.GetString(-72656219), device.DeviceType));
                        section.Commit();
                        section.SetCount((uint)chrom.XArray.Length);

                        uint spectrumIndex = 0u;
                        for (int i = 0; i < chrom.XArray.Length; i++)
                        {
                            // A zero-width range at one TWC time requests the UV spectra acquired
                            // at exactly that time.
                            IRange range = new MinMaxRange(chrom.XArray[i], chrom.XArray[i]);
                            IBDASpecData[] spectra = dataInterface.GetUVSpectrum(device, range);
                            if (spectra == null)
                            {
                                continue;
                            }
                            // A single spectrum is written as it is. Any other number, including
                            // an empty array, goes to the else branch, which joins the non-empty
                            // spectra into one.
                            if (spectra.Length == 1)
                            {
                                SpectrumWriter spectrum = section.CreateSpectrum(++spectrumIndex);
                                spectrum.Begin();
                                spectrum.SetRetentionTime(new double?(chrom.XArray[i]));
                                spectrum.Commit();
                                SpectrumPoints.WriteSpectrumPoints(spectrum, spectra[0].XArray, spectra[0].YArray, false);
                                spectrum.End();
                            }
                            else
                            {
                                double[] xValues = null;
                                float[] yValues = null;
                                foreach (var specData in spectra)
                                {
                                    if (specData.TotalDataPoints != 0)
                                    {
                                        if (xValues == null)
                                        {
                                            xValues = specData.XArray;
                                            yValues = specData.YArray;
                                        }
                                        else
                                        {
                                            xValues = xValues.Concat(specData.XArray).ToArray();
                                            yValues = yValues.Concat(specData.YArray).ToArray();
                                        }
                                    }
                                }
                                SpectrumWriter spectrum = section.CreateSpectrum(++spectrumIndex);
                                spectrum.Begin();
                                spectrum.SetRetentionTime(new double?(chrom.XArray[i]));
                                spectrum.Commit();
                                SpectrumPoints.WriteSpectrumPoints(spectrum, xValues, yValues, false);
                                spectrum.End();
                            }
                        }
                        section.End();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a spectrum's MS level to 1 or 2. All-level data uses its collision energy: 0 gives 1
    /// and any other value gives 2, so energy 20 gives 2. Unlisted levels give 1.
    /// </summary>
    private ushort GetPrepUtilValue(IBDASpecData bdaSpecData)
    {
        if (bdaSpecData.MSLevelInfo == MSLevel.MS)
        {
            return 1;
        }
        else if (bdaSpecData.MSLevelInfo == MSLevel.MSMS)
        {
            return 2;
        }
        else if (bdaSpecData.MSLevelInfo == MSLevel.All)
        {
            if (bdaSpecData.CollisionEnergy == 0)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }
        return 1;
    }

    /// <summary>
    /// Mixed, as set by the polarity merge in WriteProfileMsChromatograms, becomes Both. Unassigned
    /// and any other value become NA.
    /// </summary>
    private AlroliaPolarityTypes GetPolarityType(IonPolarity polarityType)
    {
        switch (polarityType)
        {
            case IonPolarity.Positive:
                return AlroliaPolarityTypes.Positive;
            case IonPolarity.Negative:
                return AlroliaPolarityTypes.Negative;
            case IonPolarity.Mixed:
                return AlroliaPolarityTypes.Both;
            default:
                return AlroliaPolarityTypes.NA;
        }
    }

    /// <summary>
    /// Adds nothing to the base disposal. The reader is closed at the end of OpenAndValidate
    /// instead.
    /// </summary>
    protected override void Dispose2(bool disposing)
    {
        base.Dispose2(disposing);
    }

    /// <summary>
    /// Pairs each record with its index so that the index survives the filtering and the join in
    /// WriteScans. It needs the reader to be open.
    /// </summary>
    private (int Index, IMSScanRecord ScanRecord) QueryScanRecord(int value)
    {
        return (value, _dataReader.GetScanRecord(value));
    }
}
