/*
 * Reads an mzML file as a stream of SAX events and turns its spectra and chromatograms into
 * device-session data. Parse hands the reader a root handler; each nested handler fills one model
 * object, returns a new handler for child elements it delegates, and returns Done at its own
 * closing tag so control goes back to its parent. Header lists (software, instruments, sources,
 * samples, data processing) collect into the parser's fields, and when the element handed to
 * RunHandler opens, SetFilecontentInfo copies them into scan settings. Each closed spectrum goes
 * through parseSpectrum into RawMSData and each closed chromatogram through parseChromatogram into
 * its own analysis-settings item, with counters and step totals shared on this parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using CVID = Telrarel.ALROLIA.PWizXML.PWizCV.CVID;

namespace Telrarel.ALROLIA.MzMLReader
{
    /// <summary>
    /// Holds the conversion flags, the device session, the shared scan settings and the counters
    /// that the nested handler classes update through their back reference to this instance. Parse
    /// does not clear the header lists or counters, so a second Parse on the same instance starts
    /// from whatever the first one left.
    /// </summary>
    public class MzMLparser
    {
        /// <summary>
        /// Exposed through MzMLfilePath; only SetMzMLFilePath writes it, and Parse does not, so it
        /// stays null unless that private setter is called.
        /// </summary>
        string _filepath = null;
        /// <summary>
        /// Set when the desired analysis type contains the Qual flag; parseSpectrum drops MS1 and
        /// MSn spectra when it is false, and it is also passed to RawMSData.
        /// </summary>
        private bool _bMS1;
        /// <summary>
        /// Set when the desired analysis type contains the Quan flag; both FinalizeChromatogram and
        /// parseChromatogram return at once when it is false, so no chromatogram is converted.
        /// </summary>
        private bool _bMS2;
        /// <summary>
        /// Set when the desired analysis type contains the DAD flag; it gates
        /// electromagnetic-radiation and PDA spectra in parseSpectrum and is passed to RawMSData.
        /// </summary>
        private bool _bEMR;
        /// <summary>
        /// Set from the Analog flag in SetConvertOption; nothing else in this class reads it.
        /// </summary>
        private bool _bDAD;
        /// <summary>
        /// Set from the SIM quan flag; when false, parseChromatogram skips selected-ion
        /// chromatograms and lowers the step total by one for each.
        /// </summary>
        private bool _bMIM;
        /// <summary>
        /// Set from the SRM quan flag; when false, parseChromatogram skips
        /// selected-reaction-monitoring chromatograms and lowers the step total by one for each.
        /// </summary>
        private bool _bSIM;
        /// <summary>
        /// Session that supplies the scan settings and one analysis-settings object per converted
        /// chromatogram.
        /// </summary>
        private IDeviceSession _session;
        /// <summary>
        /// Scan settings for slot 1, fetched once in the constructor; header entries, the step
        /// total and the final Commit all go through this one object.
        /// </summary>
        private IScanSettings _scanSettings;
        /// <summary>
        /// Conversion options source: gives the analysis flags, IsTmsOnly and SaveCentroid.
        /// </summary>
        private RawCommonData _rawcom = null;
        /// <summary>
        /// Running item number. FinalizeRawData sets it to the last MS scan number, each converted
        /// chromatogram takes the next number, and FinishInstrumentParse throws if it is still zero
        /// when the run closes.
        /// </summary>
        private int _itemCount;
        /// <summary>
        /// One-based data index of the latest MS spectrum; reset to zero in SetUpRawData and
        /// incremented before use, so the first spectrum gets index 1.
        /// </summary>
        private int _SpectrumAddCounter;
        /// <summary>
        /// One-based data index of the latest DAD spectrum, kept apart from the MS counter so the
        /// two kinds number independently from 1.
        /// </summary>
        private int _ChromatDadAddCounter;
        /// <summary>
        /// Null until SetUpRawData runs on a spectrum list with a positive count; FinalizeRawData
        /// returns without work while it is null.
        /// </summary>
        private RawMSData _rawms = null;

        /// <summary>
        /// Referenceable parameter groups keyed by id; AddParamGroup stores each group as a
        /// one-element array and a later group with the same id replaces the earlier one. The
        /// constructor publishes this same dictionary through ParamGroup.Referenceable.
        /// </summary>
        internal Dictionary<string, IList<ReferenceableParamGroup>> _cvParams = new Dictionary<string, IList<ReferenceableParamGroup>>();

        // mzML 關連 fields
        private FileContent _fileContent = new FileContent();
        /// <summary>
        /// Each list below receives one empty object per matching header element, in document
        /// order, before its handler fills it, so a list's length equals the number of such
        /// elements seen.
        /// </summary>
        private IList<Instrument> _instrumentList = new List<Instrument>();
        private IList<Software> _softwareList = new List<Software>();
        /// <summary>
        /// Filled by the root handler but not read again in this class.
        /// </summary>
        private IList<SourceFile> _sourceFileList = new List<SourceFile>();
        /// <summary>
        /// Filled by the root handler but not read again in this class.
        /// </summary>
        private IList<Sample> _sampleList = new List<Sample>();
        private IList<DataProcessing> _dataProcessingList = new List<DataProcessing>();
        /// <summary>
        /// One run object for the parser's lifetime; RunHandler fills it in place through
        /// parser._run.
        /// </summary>
        private Run _run = new Run();

        /// <summary>
        /// The option flags are read from rawcom before anything else, and the scan settings are
        /// fetched here so SetFilecontentInfo and the step updates can use them during Parse.
        /// </summary>
        internal MzMLparser(IDeviceSession session, RawCommonData rawcom)
        {
            SetConvertOption(rawcom);
            _session = session;
            _rawcom = rawcom;
            // Slot number 1 is fixed; every header entry, step change and commit in this class
            // goes to that one slot.
            _scanSettings = _session.GetScanSettings(1);
            // Assigned through the type name, so the dictionary is shared by every ParamGroup; the
            // parser constructed last is the one whose groups they see.
            ParamGroup.Referenceable = _cvParams;
        }
        public string MzMLfilePath{ get {return _filepath; }} 
        private void SetMzMLFilePath(string filepath) { _filepath = filepath; }

        /// <summary>
        /// Turns option bit flags into the six booleans used to gate conversion; called once, from
        /// the constructor.
        /// </summary>
        private void SetConvertOption(RawCommonData rawcom)
        {
            AlroliaAnalysisTypes analysisType = rawcom.GetOptions().DesiredAnalysisType;
            // The form x == (x | F) holds when every bit of F is already set in x. For example,
            // with Qual and DAD both set, OR-ing Qual changes nothing so _bMS1 is true; with DAD
            // alone, the OR adds a bit and the test is false.
            _bMS1      = analysisType == (analysisType | AlroliaAnalysisTypes.Qual);
            _bMS2      = analysisType == (analysisType | AlroliaAnalysisTypes.Quan);
            _bEMR      = analysisType == (analysisType | AlroliaAnalysisTypes.DAD);
            _bDAD      = analysisType == (analysisType | AlroliaAnalysisTypes.Analog);
            // Same all-bits test, but on the quan analysis type: SIM sets _bMIM and SRM sets
            // _bSIM.
            _bMIM      = (rawcom.GetOptions().DesiredQuanAnalysisType == (rawcom.GetOptions().DesiredQuanAnalysisType | AlroliaQuanAnalysisTypes.SIM));
            _bSIM      = (rawcom.GetOptions().DesiredQuanAnalysisType == (rawcom.GetOptions().DesiredQuanAnalysisType | AlroliaQuanAnalysisTypes.SRM));
        }
        
        /// <summary>
        /// Entry point: the whole conversion runs synchronously inside ReadNodes, and both the
        /// stream and the reader are disposed by the using blocks even when a handler throws.
        /// </summary>
        public void Parse(string inputMzMLfilePath)
        {
            // Opened read-only; a missing file fails here before any handler runs.
            using (var fileStream = new FileStream(inputMzMLfilePath, FileMode.Open, FileAccess.Read))
            using (var reader = new SaxXmlReader(fileStream))
            {
                // The root handler keeps a reference to this parser, and every handler it creates
                // writes into this instance's fields and counters.
                reader.ReadNodes(new MzMLRootHandler(this));
            }
        }

        /// <summary>
        /// Writes header information into the scan settings when the run opens. Whatever software,
        /// data processing and instrument elements have not yet been seen at that point are not
        /// included, so those sections must come before the run in the file.
        /// </summary>
        private void SetFilecontentInfo(string timeString)
        {
            // Flush comes first so the entries written below start from an empty set.
            _scanSettings.Flush();
            // The manufacturer is always written as Generic, whatever the file names.
            _scanSettings.SetEntry(StringResources.Get(822779847), AlroliaInstrumentManufacturers.Generic);
            _scanSettings.SetEntry(StringResources.Get(822779473), StringResources.Get(822772955));
            // The time string is parsed with DateTime.TryParse and the current culture; an absent
            // or unparsable value simply leaves this entry out.
            if (!string.IsNullOrEmpty(timeString) && DateTime.TryParse(timeString, out DateTime dt))
                _scanSettings.SetEntry(StringResources.Get(822779806), dt);

            // Ids and versions are joined with the same separator and in the same list order, so
            // the nth id lines up with the nth version.
            if (_softwareList.Count > 0)
            {
                string softwareIds = string.Join(StringResources.Get(822772914), _softwareList.Select(x => x.GetId()));
                string softwareVersions = string.Join(StringResources.Get(822772914), _softwareList.Select(x => x.GetVersion()));
                _scanSettings.SetEntry(StringResources.Get(822779427), softwareVersions);
                _scanSettings.SetEntry(StringResources.Get(822779410), softwareIds);
            }

            // Only ids are kept from each data-processing entry; a missing section means no entry
            // at all rather than an empty one.
            var dataProcessingList = _dataProcessingList.Select(x => x.GetId()).ToList();
            if (dataProcessingList.Count > 0)
            {
                var dataProcessingListString = string.Join(StringResources.Get(822772914), dataProcessingList);
                _scanSettings.SetEntry(StringResources.Get(822779395), dataProcessingListString);
            }

            if (_instrumentList.Count > 0)
            {
                // Instruments without an instrument-model param are dropped. For the rest, the
                // model term's child CV id is looked up in CvTermTable; an unknown term gives a
                // null name.
                string[] instSerialNums = _instrumentList.Where(x => 0 < x.GetCVParams(CVID.MS_instrument_model).Count)
                                                    .Select(x => {
                                                        var modelName = CvTermTable.Find(x.GetCVParamChild(CVID.MS_instrument_model).GetCvid())?.GetAlroliaName();
                                                        var serial = x.CvParams().FirstOrDefault(x1 => x1.GetCvid() == CVID.MS_instrument_serial_number);
                                                        // With a non-empty serial number the result is the
                                                        // model name, a resource prefix, the serial and a
                                                        // resource suffix; otherwise the bare model name.
                                                        if (!string.IsNullOrEmpty(serial?.GetValue()))
                                                            return modelName + StringResources.Get(822773823) + serial.GetValue() + StringResources.Get(822773798);
                                                        else return modelName;
                                                    }).ToArray();
                // Can be empty even when instruments exist, if none of them carries a model param;
                // no entry is written then.
                if (instSerialNums.Length != 0)
                {
                    var instrumentConfigsString = string.Join(StringResources.Get(822772914), instSerialNums);
                    _scanSettings.SetEntry(StringResources.Get(822779810), instrumentConfigsString);
                }
            }
            // Closes the entry batch opened by Flush; Commit is left to FinishInstrumentParse at
            // the run's end.
            _scanSettings.ClearEntries();
        }

        /// <summary>
        /// Runs when the run closes. A run that produced no spectra or chromatogram items leaves
        /// _itemCount at zero and fails with a data-access exception instead of committing empty
        /// settings.
        /// </summary>
        private void FinishInstrumentParse()
        {
            if (_itemCount == 0)
                throw new RawDataAccessException(MessageStore.ALROLIA022001, null, null, null, StringResources.Get(822772925), StringResources.Get(822774230), 104);

            // Commits the scan settings once, after SetFilecontentInfo, the step changes and all
            // raw data have been written.
            _scanSettings.Commit();
        }

        /// <summary>
        /// Called from RunHandler when the spectrum list carries a positive count. Both data-index
        /// counters restart at zero so the first MS and the first DAD spectrum each get index 1.
        /// </summary>
        private void SetUpRawData(int scanCount)
        {
            _SpectrumAddCounter = _ChromatDadAddCounter = 0;
            // The current _itemCount and the declared scan count size the raw-data store; the MS1
            // and EMR flags tell it which kinds of spectra will come.
            _rawms = new RawMSData(_session, _scanSettings, _itemCount, scanCount, _bMS1, _bEMR);
        }
        /// <summary>
        /// Called when the spectrum list closes. It checks for cancellation, finalizes the MS data,
        /// waits for any background file task, then moves _itemCount past the spectra.
        /// </summary>
        private void FinalizeRawData()
        {
            if (_rawms == null)
                return;
            // Cancellation is raised as OperationCanceledException before finalizing, so a
            // cancelled conversion writes no finished MS data.
            if (_rawms.IsCanceled())
                throw new OperationCanceledException();

            _rawms.FinalizeMSData();

            // The task runner may be null; when present, Wait blocks until its work ends, so
            // _itemCount below is read only after that.
            if(_rawms.GetFileListTaskRunner() != null)
                _rawms.GetFileListTaskRunner().Wait();

            // Chromatogram items are numbered after this value, because parseChromatogram
            // pre-increments _itemCount.
            _itemCount = _rawms.GetLastMSScanNumber();
        }

        /// <summary>
        /// Called by SpectrumHandler at each spectrum's closing tag, with the spectrum fully read.
        /// It sorts the spectrum into MS or DAD, builds the matching info object with index,
        /// retention time, scan range and precursor, and hands it with its peak arrays to
        /// RawMSData. Spectra of neither kind, or of a kind turned off, are dropped without
        /// touching any counter.
        /// </summary>
        private void parseSpectrum(Spectrum spec)
        {
            // The cancel check on every spectrum lets a long file stop between spectra.
            if (_rawms.IsCanceled())
                throw new OperationCanceledException();

            // A spectrum is MS when it has an MS1 or MSn term and DAD when it has an
            // electromagnetic-radiation or PDA term; if both match, the MS branches below win.
            bool isMS = spec.HasCVParam(CVID.MS_MS1_spectrum) || spec.HasCVParam(CVID.MS_MSn_spectrum);
            bool isDAD = spec.HasCVParam(CVID.MS_electromagnetic_radiation_spectrum)
                      || spec.HasCVParam(CVID.MS_PDA_spectrum_OBSOLETE);
            isMS = isMS && this._bMS1;
            isDAD = isDAD && this._bEMR;

            if (!isMS && !isDAD)
                return;

            // Null when no ms-level param is present; the unit returned beside it is not used.
            uint? msLevel = spec.HasCVParam(CVID.MS_ms_level, out uint level, out CVID levelUnit, null) ? level : (uint?)null;

            // In TMS-only mode an MS spectrum of level 2 or higher gets an empty peak record and
            // nothing else. A null level compares as false, so spectra without a level go on
            // normally.
            if (isMS && _rawcom.IsTmsOnly())
            {
                if (msLevel > 1)
                {
                    _rawms.Create_SPEC_NumberOfPeaks();
                    return;
                }
            }

            IOptionalSettings masterScanData = null;
            SpectrumInfo  specData = null;
            ChromatogramInfo chromData     = null;

            // Whichever info object is built is also reached as masterScanData, so the shared
            // index, scan number and time calls below work for both kinds.
            int dataIndex = 0;
            uint msSpecScan;
            if (isMS)
            {
                specData = new SpectrumInfo();
                // Pre-increment: after SetUpRawData the first MS spectrum gets 1, the next 2, and
                // so on; the DAD counter below works the same way.
                dataIndex   = ++this._SpectrumAddCounter;
                specData.SetDataIndex((uint)dataIndex);
                masterScanData = specData;
            }
            else if (isDAD)
            {
                chromData = new ChromatogramInfo();
                dataIndex   = ++this._ChromatDadAddCounter;
                chromData.SetDataIndex((uint)dataIndex);
                masterScanData = chromData;
            }

            // The optional index comes from the id: an id containing scanId=57 gives 57; an id
            // that is itself a plain unsigned number such as 42 gives 42; any other id leaves the
            // index unset.
            if (!string.IsNullOrEmpty(spec.GetId()))
            {
                Match outUIntNo = Regex.Match(spec.GetId(), @"scanId=(\d+)");
                if (outUIntNo.Success == true && uint.TryParse(outUIntNo.Groups[1].Value, out msSpecScan))
                    masterScanData.SetOptionalIndex(msSpecScan);
                else if (uint.TryParse(spec.GetId(), out msSpecScan))
                    masterScanData.SetOptionalIndex(msSpecScan);
            }

            if (isMS)
            {
                if (msLevel.HasValue)
                {
                    // The level is cast to ushort, so only its low 16 bits are kept.
                    specData.MSLevel((ushort)msLevel.Value);
                }

                // Polarity: both positive and negative terms give Both, only one of them gives
                // that polarity, and neither gives NA.
                IList<CvParam> cvParams = spec.GetCVParams(CVID.MS_scan_polarity);
                specData.Polarity((cvParams.Any(x => x.GetCvid() == CVID.MS_positive_scan) && cvParams.Any(x => x.GetCvid() == CVID.MS_negative_scan))?AlroliaPolarityTypes.Both:
                                  (cvParams.Any(x => x.GetCvid() == CVID.MS_positive_scan) ? AlroliaPolarityTypes.Positive : (cvParams.Any(x => x.GetCvid() == CVID.MS_negative_scan))? AlroliaPolarityTypes.Negative: AlroliaPolarityTypes.NA)
                                  );
            }

            // Profile is true only when the representation child term is the profile term; a
            // centroid term or any other child leaves it false.
            bool dataIsProfile   = spec.GetCVParamChild(CVID.MS_spectrum_representation).GetCvid() == CVID.MS_profile_spectrum;

            // Create Master Scan Data
            var scans = spec.GetScanList()?.GetScans()?.Where(x => x != null)
                .Select(scan => new
                {
                    StartTime = scan.HasCVParam(CVID.MS_scan_start_time, out double startTime, out CVID timeCV, null) ? UnitConverter.ToSeconds(startTime, timeCV) : (double?)null,
                    Filter = scan.GetCVParam(CVID.MS_filter_string),
                    ScanWindow = scan.GetScanWindows()?.Select(sw => new
                    {
                        LowerLimit = sw.HasCVParamValue(CVID.MS_scan_window_lower_limit, out double lowerLimit, out CVID lowerCVID, null) ? lowerLimit : (double?)null,
                        UpperLimit = sw.HasCVParamValue(CVID.MS_scan_window_upper_limit, out double upperLimit, out CVID upperCVID, null) ? upperLimit : (double?)null
                    }).ToList()
                }).ToList();

            // Earliest start time over all scans. Times of 12.5 s and 3.0 s give 3.0; scans
            // without any time give 0 from FirstOrDefault, and a missing scan list gives 0 through
            // the null fallback.
            double rtStartTime = scans?.Where(x => x.StartTime.HasValue).Select(x => x.StartTime.Value).OrderBy(x => x).FirstOrDefault() ?? 0;

            // The retention time is stored through the shared interface, so DAD spectra get it
            // too.
            masterScanData.SetOptionalLevel(rtStartTime);

            if (isMS)
            {
                // Only windows with both limits count, flattened over all scans of the spectrum.
                var scanWindowResults = scans?.Where(x => x.ScanWindow != null)
                    .SelectMany(x => x.ScanWindow.Where(sw => sw.LowerLimit.HasValue && sw.UpperLimit.HasValue)
                        .Select(sw => new { LowerLimit = sw.LowerLimit.Value, UpperLimit = sw.UpperLimit.Value }))
                    .ToList();

                // The m/z range is stored only when exactly one complete window exists; with two
                // windows, from one scan or from two, neither is stored.
                if (scanWindowResults != null && scanWindowResults.Count == 1)
                {
                    specData.MSSpecScanLowerMz1(scanWindowResults[0].LowerLimit);
                    specData.MSSpecScanUpperMz1(scanWindowResults[0].UpperLimit);
                }
            }

            if (isMS && spec.GetPrecursors() != null)
            {
                // Each precursor is reduced to its target m/z, isolation bounds, selected-ion m/z
                // values, collision energy and dissociation-method term. A missing isolation
                // window is replaced by an empty one so its lookups simply find nothing.
                var selectedIonList = spec.GetPrecursors().Select(x => {
                    IsolationWindow isolationWindow = x.GetIsolationWindow() ?? new IsolationWindow();
                    CVID unit;
                    double? low = isolationWindow.HasCVParam(CVID.MS_isolation_window_lower_limit_OBSOLETE, out double lowerLimit, out unit, null) ? lowerLimit : (double?)null;
                    double? upper = isolationWindow.HasCVParam(CVID.MS_isolation_window_upper_limit_OBSOLETE, out double upperLimit, out unit, null) ? upperLimit : (double?)null;
                    double? targetMZ = isolationWindow.HasCVParam(CVID.MS_isolation_window_target_m_z, out double target, out unit, null) ? target : (double?)null;
                    // Offsets override the absolute limits and are measured from the target. With
                    // target 500.0, lower offset 1.0 and upper offset 1.5 the window is 499.0 to
                    // 501.5; with no target the nullable arithmetic yields null.
                    if (isolationWindow.HasCVParam(CVID.MS_isolation_window_lower_offset, out double lowerOffset, out unit, null))
                        low = targetMZ - lowerOffset;
                    if (isolationWindow.HasCVParam(CVID.MS_isolation_window_upper_offset, out double upperOffset, out unit, null))
                        upper = targetMZ + upperOffset;
                    return new {
                        targetMZ = targetMZ,
                        low      = low,
                        upper    = upper,
                        infoList = x.GetSelectedIons().Select(y => y.HasCVParam(CVID.MS_selected_ion_m_z, out double selectedMZ, out CVID selectedCVID, null) ? selectedMZ : (double?)null).ToList(),
                        ce       = x.GetActivation().HasCVParam(CVID.MS_collision_energy, out double collisionEnergy, out CVID ceCVID, null) ? collisionEnergy : (double?)null,
                        cid      = x.GetActivation().GetCVParamChild(CVID.MS_dissociation_method)
                    };
                }).ToList();

                // Only the first precursor that has at least one selected-ion m/z is used, and
                // from it the first m/z that is present. Precursors A with no m/z and B with null,
                // 445.12 give 445.12 from B.
                if (selectedIonList.Any(x => x.infoList.Any(y => y.HasValue)))
                {
                    var precursorValue = selectedIonList.First(x => x.infoList.Any(y => y.HasValue));
                    specData.SetPrecursorMZ1(precursorValue.infoList.First(x => x.HasValue).Value);
                    specData.SetActivationType(precursorValue.cid);
                    // Isolation bounds are stored only when both are known; a one-sided window is
                    // left out.
                    if (precursorValue.low.HasValue && precursorValue.upper.HasValue)
                    {
                        specData.PrecursorIsolationLower(precursorValue.low);
                        specData.PrecursorIsolationUpper(precursorValue.upper);
                    }
                }
            }

            // The x axis is the first array tagged as m/z or as wavelength, so one lookup serves
            // MS and DAD spectra; intensity is the first array tagged as intensity.
            BinaryDataArray mzArray = spec.GetBinaryDataArrays().FirstOrDefault(x => 0 < x.GetCVParams(CVID.MS_m_z_array).Count || 0 < x.GetCVParams(CVID.MS_wavelength_array).Count);
            BinaryDataArray intensityArray = spec.GetBinaryDataArrays().FirstOrDefault(x => 0 < x.GetCVParams(CVID.MS_intensity_array).Count);

            // Peaks are stored only when both arrays exist, the x data is not null and the two
            // lengths match; any other case falls to the empty-record branch below.
            if (mzArray != null && intensityArray != null && mzArray.GetData() != null && mzArray.GetData().Length == intensityArray.GetData()?.Length)
            {
                if (isMS)
                {
                    // Profile data is marked as centroided here, and the true flag asks
                    // SetMSSpecDataPeaksOut to centroid it. SaveCentroid decides whether the
                    // profile is kept beside it.
                    if (dataIsProfile)
                    {
                        specData.MSSpecPrecCentroid(true);
                        // The filter settings are fixed values passed unchanged on every profile
                        // spectrum; they are not read from the file.
                        FilterSettings parameter = new FilterSettings(0.1, 0, 0.1, false);
                        specData.SetMSSpecDataPeaksOut(mzArray.GetData().Length, mzArray.GetDoubleArray(), intensityArray.GetDoubleArray(), true, _rawcom.SaveCentroid(), parameter);
                        _rawms.Create_SPEC_NumberOfPeaks(specData);
                    }
                    else
                    {
                        // Centroid data is passed through as-is, with no centroiding and no filter
                        // settings.
                        specData.MSSpecPrecCentroid(false);
                        specData.SetMSSpecDataPeaksOut(mzArray.GetData().Length, mzArray.GetDoubleArray(), intensityArray.GetDoubleArray(), false, false, null);
                        _rawms.Create_SPEC_NumberOfPeaks(specData);
                    }
                }
                else if (isDAD)
                {
                    // DAD data goes in as wavelength/intensity pairs, counted by the x array's
                    // length.
                    chromData.SetDADScData(mzArray.GetData().Length, mzArray.GetDoubleArray(), intensityArray.GetDoubleArray());
                    _rawms.Create_SPEC_NumberOfPeaks(chromData);
                }
            }
            else
            {
                // Even with unusable arrays, a zero-peak record is written, so each data index
                // assigned above is still matched by a record.
                if (isMS)
                {
                    specData.SetMSSpecDataPeaksOut(0, null, null, false, false, null);
                    _rawms.Create_SPEC_NumberOfPeaks(specData);
                }
                else if (isDAD)
                {
                    chromData.SetDADScData(0, null, null);
                    _rawms.Create_SPEC_NumberOfPeaks(chromData);
                }
            }
        }

        /// <summary>
        /// Called when the chromatogram list opens with a positive count. The count is added to the
        /// scan settings' step total; parseChromatogram later subtracts one for each SIM or SRM
        /// chromatogram it skips.
        /// </summary>
        private void FinalizeChromatogram(int chromatogramCount)
        {
            // With the Quan flag off nothing is added, which matches parseChromatogram skipping
            // every chromatogram in that case.
            if (!_bMS2)
                return;

            IScanSettings settings = _scanSettings;
            // Added to the step already present, so two chromatogram lists with 5 and 3 entries
            // give a step raised by 8.
            settings.SetStep(settings.GetStep() + chromatogramCount);
        }

        /// <summary>
        /// Called by ChromatogramHandler at each chromatogram's closing tag. It filters out
        /// chromatograms that are not converted, classifies the rest as SIM, SRM or other, and
        /// writes one analysis-settings item with its entries and time/intensity trace.
        /// </summary>
        private void parseChromatogram(Chromatogram chrom)
        {
            if (!_bMS2)
                return;

            // Total-ion and base-peak chromatograms are skipped without changing the step total.
            if (chrom.CvParams().Any(x => x.GetCvid() == CVID.MS_total_ion_current_chromatogram || x.GetCvid() == CVID.MS_basepeak_chromatogram))
                return;
            // An absorption chromatogram is skipped only when its id equals the fixed resource id;
            // other absorption chromatograms continue.
            if (chrom.CvParams().Any(x => x.GetCvid() == CVID.MS_absorption_chromatogram) && chrom.GetId() == StringResources.Get(822772894))
                return;

            bool isSelected = false;
            bool isSelectedReaction = false;
            bool isSelectedIon = false;
            // The ion-current child term decides the kind: selected-ion-current and SIM terms set
            // isSelectedIon, the SRM term sets isSelectedReaction, and either one sets isSelected.
            CVID? cont = chrom.GetCVParamChild(CVID.MS_ion_current_chromatogram)?.GetCvid();
            if (cont == CVID.MS_selected_ion_current_chromatogram || cont == CVID.MS_selected_ion_monitoring_chromatogram)
                isSelected = isSelectedIon = true;
            else if (cont == CVID.MS_selected_reaction_monitoring_chromatogram)
                isSelected = isSelectedReaction = true;

            // A kind turned off in the options removes one from the step total before returning,
            // so the total counts only chromatograms that are converted or skipped as total-ion,
            // base-peak or absorption.
            if (isSelectedIon && !this._bMIM)
            {
                int t = _scanSettings.GetStep();
                _scanSettings.SetStep(t - 1);
                return;
            }
            else if (isSelectedReaction && !this._bSIM)
            {
                int t = _scanSettings.GetStep();
                _scanSettings.SetStep(t - 1);
                return;
            }

            // Pre-increment gives each converted chromatogram the next item number after the
            // spectra; Flush clears the item before its fields are set.
            IAnalysisSettings chromTG = _session.GetAnalysisSettings(++_itemCount);
            chromTG.Flush();
            // SIM and SRM chromatograms are MS items; anything else reaching this point is stored
            // as an analog trace.
            chromTG.SetDetectorType(isSelected ? AlroliaDetectorTypes.MS : AlroliaDetectorTypes.Analog);

            if (isSelected)
            {
                AlroliaPolarityTypes polarity = AlroliaPolarityTypes.NA;
                // Any polarity term other than negative or positive leaves NA.
                CVID? polarityCvid = chrom.GetCVParamChild(CVID.MS_scan_polarity)?.GetCvid();
                if (polarityCvid == CVID.MS_negative_scan)
                    polarity = AlroliaPolarityTypes.Negative;
                else if (polarityCvid == CVID.MS_positive_scan)
                    polarity = AlroliaPolarityTypes.Positive;
                chromTG.SetEntry(StringResources.Get(822779359), polarity);
            }

            if (isSelectedIon)
            {
                chromTG.SetAnalysisType(AlroliaQuanAnalysisTypes.SIM);

                CvParam targetMZ = chrom.GetPrecursor()?.GetIsolationWindow()?.GetCVParamChild(CVID.MS_isolation_window_target_m_z);
                // The target m/z is parsed with double.TryParse and the current culture; an
                // unparsable or missing value writes no entry.
                if (targetMZ != null && double.TryParse(targetMZ.GetValue(), out double temp))
                    chromTG.SetEntry(StringResources.Get(822779381), temp);
            }
            else if (isSelectedReaction)
            {
                // SRM stores two m/z values: the precursor's isolation target and the product's
                // isolation target, each written only when present and parsable.
                chromTG.SetAnalysisType(AlroliaQuanAnalysisTypes.SRM);

                CvParam preCursorTargetMZ = chrom.GetPrecursor()?.GetIsolationWindow()?.GetCVParamChild(CVID.MS_isolation_window_target_m_z);
                if (preCursorTargetMZ != null && double.TryParse(preCursorTargetMZ.GetValue(), out double preCursorTargetMZTemp))
                    chromTG.SetEntry(StringResources.Get(822779340), preCursorTargetMZTemp);

                CvParam productTargetMZ = chrom.GetProduct()?.GetIsolationWindow()?.GetCVParamChild(CVID.MS_isolation_window_target_m_z);
                if (productTargetMZ != null && double.TryParse(productTargetMZ.GetValue(), out double productTargetMZTemp))
                    chromTG.SetEntry(StringResources.Get(822779297), productTargetMZTemp);
            }
            else
            {
                chromTG.SetAnalysisType(AlroliaQuanAnalysisTypes.NA);
            }

            // The collision energy is read for every kind of chromatogram, not only SRM, and
            // written when the precursor's activation has a parsable value.
            CvParam collisionEnergy = chrom.GetPrecursor()?.GetActivation()?.GetCVParamChild(CVID.MS_collision_energy);
            double collisionEnergValue;
            if (collisionEnergy != null && double.TryParse(collisionEnergy.GetValue(), out collisionEnergValue))
                chromTG.SetEntry(StringResources.Get(822778958), collisionEnergValue);

            if (!string.IsNullOrEmpty(chrom.GetId()))
            {
                // For an id such as abc SRM SIC Q1=500 Q3=200, group 1 is SRM SIC Q1=500 Q3=200
                // and becomes the entry; any id that does not match is stored whole.
                Match result = Regex.Match(chrom.GetId(), @"\s+(SRM\s+SIC\s+Q(\d+).*)");
                if (result.Success)
                    chromTG.SetEntry(StringResources.Get(822778916), result.Groups[1].Value);
                else
                    chromTG.SetEntry(StringResources.Get(822778916), chrom.GetId());
            }

            // Closes the entry batch before the trace data is added and the item is committed.
            chromTG.ClearEntries();

            BinaryDataArray timeArray = chrom.GetBinaryDataArrays().FirstOrDefault(x => 0 < x.GetCVParams(CVID.MS_time_array).Count);
            BinaryDataArray intensArray = chrom.GetBinaryDataArrays().FirstOrDefault(x => 0 < x.GetCVParams(CVID.MS_intensity_array).Count);

            // The trace is analyzed only when both arrays exist and their lengths match.
            if (timeArray != null && intensArray != null && timeArray.GetData().Length == intensArray.GetData().Length)
                chromTG.Analyze(timeArray.GetDoubleArray(), intensArray.GetDoubleArray());

            // Committed even when no trace was analyzed, so the item exists with its entries but
            // no data.
            chromTG.Commit();
        }

        /// <summary>
        /// Fills one Software object created by the root handler. Its startElement reads the id
        /// (URL-decoded) and version from the opening element itself and passes other children to
        /// the base parameter-container handling.
        /// </summary>
        private sealed class SoftwareHandler : ParamContainerHandler
        {
            private Software _software;

            internal SoftwareHandler(Software software) : base(software)
            {
                _software = software;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                // The object is supplied by the constructor and never replaced, so this check can
                // only fire when the handler was built with null.
                if (_software == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522007, null, null, new NullReferenceException(StringResources.Get(822772699)), StringResources.Get(822774245), StringResources.Get(822774230), 502);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822772642))
                {
                    _software.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    _software.SetVersion(attrElem?.GetAttribute(StringResources.Get(822772625))?.Value);
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                // Done at the handler's own closing name returns control to the root handler;
                // other closing tags are ignored.
                if (localName == StringResources.Get(822772642))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one DataProcessing object. Its own element can appear under either of two names;
        /// group references, processing-method children and a pass-through element are handled, and
        /// any other child name throws.
        /// </summary>
        private sealed class DataProcessingHandler : ParamContainerHandler
        {
            private DataProcessing _dataProcessing;

            internal DataProcessingHandler(DataProcessing dataProcessing) : base(dataProcessing)
            {
                _dataProcessing = dataProcessing;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_dataProcessing == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522013, null, null, new NullReferenceException(StringResources.Get(822771947)), StringResources.Get(822774245), StringResources.Get(822774230), 680);
                }

                AttributeList attrElem = attributes as AttributeList;
                // Both names that create this handler in the root handler are accepted here, and
                // only the URL-decoded id is kept.
                if (localName == StringResources.Get(822771902) || localName == StringResources.Get(822771859))
                {
                    _dataProcessing.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772315) || localName == StringResources.Get(822771853))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822775134))
                {
                    // A group reference is stored as a new ParamGroup holding only the id; an
                    // empty reference adds nothing.
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822774797))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(groupRef))
                    {
                        ParamGroup paramGroup = new ParamGroup(string.Empty, string.Empty, string.Empty);
                        paramGroup.SetId(groupRef);
                        _dataProcessing.GetParamGroups().Add(paramGroup);
                    }
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822771836))
                {
                    // Each processing child gets its own ProcessingParams, added before its
                    // ParamListHandler fills it, so their order follows the file.
                    ProcessingParams processingParams = new ProcessingParams();
                    _dataProcessing.GetProcessingParams().Add(processingParams);
                    return new SaxStatus(new ParamListHandler(StringResources.Get(822771836), processingParams));
                }
                // Unlike the handlers that fall back to base handling, this one rejects unknown
                // children and names the element in the exception message.
                throw new RawDataAccessException(MessageStore.ALROLIA522014, null, StringResources.Get(822771819) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 701);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822771902) || localName == StringResources.Get(822771859))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Collects one spectrum's attributes, scan list, precursors, products and binary arrays,
        /// then hands the finished spectrum to parseSpectrum at its closing tag.
        /// </summary>
        private sealed class SpectrumHandler : ParamContainerHandler
        {
            private MzMLparser _parser;
            private Spectrum _spectrum;

            internal SpectrumHandler(MzMLparser parser, Spectrum spectrum) : base(spectrum)
            {
                _parser = parser;
                _spectrum = spectrum;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_spectrum == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522017, null, null, new NullReferenceException(StringResources.Get(822772064)), StringResources.Get(822774245), StringResources.Get(822774230), 819);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822772047))
                {
                    // Index and default array length are taken only when they parse as integers;
                    // other values leave them unset.
                    string index = attrElem?.GetAttribute(StringResources.Get(822774043))?.Value;
                    if (!string.IsNullOrEmpty(index) && int.TryParse(index, out int indexValue))
                        _spectrum.SetIndex(indexValue);
                    _spectrum.SetSpotId(attrElem?.GetAttribute(StringResources.Get(822773443))?.Value);
                    string arrayLength = attrElem?.GetAttribute(StringResources.Get(822774023))?.Value;
                    if (!string.IsNullOrEmpty(arrayLength) && int.TryParse(arrayLength, out int arrayLengthValue))
                        _spectrum.SetDefaultArrayLength(arrayLengthValue);
                    _spectrum.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value);
                    // Sample and group references are URL-decoded and stored as placeholder
                    // objects carrying only the id.
                    string sampleRef = attrElem?.GetAttribute(StringResources.Get(822775550))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(sampleRef))
                        _spectrum.SetSample(new Sample(sampleRef));
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822775134))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(groupRef))
                        _spectrum.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    return SaxStatus.OK;
                }
                // Either of two names creates a fresh ScanList on the spectrum and delegates to
                // BinaryDataArrayListHandler, which adds a Scan per child.
                if (localName == StringResources.Get(822772028) || localName == StringResources.Get(822772013))
                {
                    ScanList scanList;
                    _spectrum.SetScanList(scanList = new ScanList());
                    return new SaxStatus(new BinaryDataArrayListHandler(scanList));
                }
                if (localName == StringResources.Get(822771971) || localName == StringResources.Get(822773495))
                {
                    return SaxStatus.OK;
                }
                // Each precursor element appends a new Precursor, creating the list on first use,
                // and ScanEntryHandler fills it.
                if (localName == StringResources.Get(822774114))
                {
                    if (_spectrum.GetPrecursors() == null)
                        _spectrum.SetPrecursors(new List<Precursor>());
                    Precursor precursor = new Precursor();
                    _spectrum.GetPrecursors().Add(precursor);
                    return new SaxStatus(new ScanEntryHandler(precursor));
                }
                if (localName == StringResources.Get(822774098))
                {
                    if (_spectrum.GetProducts() == null)
                        _spectrum.SetProducts(new List<Product>());
                    Product product = new Product();
                    _spectrum.GetProducts().Add(product);
                    return new SaxStatus(new ProductHandler(product));
                }
                // Each binary array is added before its handler fills it; the handler gets the
                // spectrum's default array length, so that attribute must be read first, which the
                // opening-tag branch does.
                if (localName == StringResources.Get(822774080))
                {
                    BinaryDataArray binaryDataArray = new BinaryDataArray();
                    _spectrum.GetBinaryDataArrays().Add(binaryDataArray);
                    BinaryDataHandler handler = new BinaryDataHandler(binaryDataArray, _spectrum);
                    handler.DefaultArrayLength = _spectrum.GetDefaultArrayLength();
                    return new SaxStatus(handler);
                }
                if (localName == StringResources.Get(822774070) || localName == StringResources.Get(822773481))
                {
                    return SaxStatus.OK;
                }
                // A scan element met directly here is added to the existing scan list, or to a new
                // one when none exists yet.
                if (localName == StringResources.Get(822772577))
                {
                    if (_spectrum.GetScanList() == null)
                        _spectrum.SetScanList(new ScanList());
                    Scan scan = new Scan();
                    _spectrum.GetScanList().GetScans().Add(scan);
                    return new SaxStatus(new BinaryDataArrayHandler(scan));
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                // The spectrum is converted before Done returns, so all its children have been
                // read by the time parseSpectrum sees it.
                if (localName == StringResources.Get(822772047))
                {
                    _parser.parseSpectrum(_spectrum);
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Reads one parameter group's id (URL-decoded), name and location from its opening element
        /// and returns Done right away from that same call.
        /// </summary>
        private sealed class ParamHandler : ParamContainerHandler
        {
            private ParamGroup _paramGroup;

            internal ParamHandler(ParamGroup paramGroup) : base(paramGroup)
            {
                _paramGroup = paramGroup;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_paramGroup == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522006, null, null, new NullReferenceException(StringResources.Get(822772128)), StringResources.Get(822774245), StringResources.Get(822774230), 470);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822775559))
                {
                    _paramGroup.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    _paramGroup.SetName(attrElem?.GetAttribute(StringResources.Get(822772625))?.Value);
                    _paramGroup.SetLocation(attrElem?.GetAttribute(StringResources.Get(822772083))?.Value);
                    return SaxStatus.Done;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822775559))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills a ScanList: the list element itself is accepted under either of two names, and
        /// each scan element under either of two names adds a new Scan handled by
        /// BinaryDataArrayHandler.
        /// </summary>
        private sealed class BinaryDataArrayListHandler : ParamContainerHandler
        {
            private ScanList _scanList;

            internal BinaryDataArrayListHandler(ScanList scanList) : base(scanList)
            {
                _scanList = scanList;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_scanList == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522021, null, null, new NullReferenceException(StringResources.Get(822773375)), StringResources.Get(822774245), StringResources.Get(822774230), 974);
                }

                if (localName == StringResources.Get(822772028) || localName == StringResources.Get(822772013))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772577) || localName == StringResources.Get(822772586))
                {
                    Scan scan = new Scan();
                    _scanList.GetScans().Add(scan);
                    return new SaxStatus(new BinaryDataArrayHandler(scan));
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                // Done at either list name returns control to SpectrumHandler.
                if (localName == StringResources.Get(822772028) || localName == StringResources.Get(822772013))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Handles the chromatogram list: its count attribute raises the step total, each
        /// chromatogram child gets a fresh Chromatogram and ChromatogramHandler, and any other
        /// child name throws.
        /// </summary>
        private sealed class ChromatogramListHandler : ParamContainerHandler
        {
            private MzMLparser _parser;

            internal ChromatogramListHandler(MzMLparser parser) : base(null)
            {
                _parser = parser;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822775510))
                {
                    string count = attrElem?.GetAttribute(StringResources.Get(822775503))?.Value;
                    // A missing, unparsable, zero or negative count leaves the step total
                    // unchanged.
                    if (!string.IsNullOrEmpty(count) && int.TryParse(count, out int chromatogramCount) && 0 < chromatogramCount)
                        _parser.FinalizeChromatogram(chromatogramCount);
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822774129))
                {
                    Chromatogram chromatogram = new Chromatogram();
                    // The chromatogram is not stored in any list; ChromatogramHandler passes it to
                    // parseChromatogram and nothing else keeps it.
                    return new SaxStatus(new ChromatogramHandler(_parser, chromatogram));
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522023, null, StringResources.Get(822775448) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 1079);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822775510))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one ProcessingMethod: its opening element gives an order and a reference that is
        /// stored as a SourceFile, and other children go to base handling.
        /// </summary>
        private sealed class ScanHandler : ParamContainerHandler
        {
            private ProcessingMethod _processingMethod;
            /// <summary>
            /// Fallback reference set by SampleHandler; used only when the element's own reference
            /// attribute is empty.
            /// </summary>
            private string _softwareRef;

            internal ScanHandler(ProcessingMethod processingMethod) : base(processingMethod)
            {
                _processingMethod = processingMethod;
            }

            internal string GetSoftwareRef()
            {
                return _softwareRef;
            }

            internal void SetSoftwareRef(string softwareRef)
            {
                _softwareRef = softwareRef;
            }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_processingMethod == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522012, null, null, new NullReferenceException(StringResources.Get(822775090)), StringResources.Get(822774245), StringResources.Get(822774230), 646);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822775803))
                {
                    string order = attrElem?.GetAttribute(StringResources.Get(822772465))?.Value;
                    // The order is taken only when it parses as an integer.
                    if (!string.IsNullOrEmpty(order) && int.TryParse(order, out int orderValue))
                        _processingMethod.SetOrder(orderValue);
                    // The element's own URL-decoded reference wins; otherwise the fallback from
                    // SampleHandler is used, and with neither, no SourceFile is set.
                    string softwareRef = attrElem?.GetAttribute(StringResources.Get(822775760))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(softwareRef))
                        _processingMethod.SetSourceFile(new SourceFile(softwareRef));
                    else if (!string.IsNullOrEmpty(GetSoftwareRef()))
                        _processingMethod.SetSourceFile(new SourceFile(GetSoftwareRef()));
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attrElem);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822775803))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one Instrument: its id, its component list through ComponentListHandler and a
        /// URL-decoded software reference stored as a SourceFile.
        /// </summary>
        private sealed class PrecursorHandler : ParamContainerHandler
        {
            private Instrument _instrument;

            /// <summary>
            /// The parameterless form builds its own empty Instrument and reads it back from
            /// Target, the object handed to the base constructor.
            /// </summary>
            internal PrecursorHandler() : base(new Instrument(string.Empty))
            {
                _instrument = Target as Instrument;
            }

            internal PrecursorHandler(Instrument instrument) : base(instrument)
            {
                _instrument = instrument;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_instrument == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522008, null, null, new NullReferenceException(StringResources.Get(822774926)), StringResources.Get(822774245), StringResources.Get(822774230), 537);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822774843))
                {
                    _instrument.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822774809))
                {
                    // The component list belongs to the instrument and is filled in place.
                    return new SaxStatus(new ComponentListHandler(_instrument.GetComponentList()));
                }
                if (localName == StringResources.Get(822775760))
                {
                    string softwareRef = attrElem?.GetAttribute(StringResources.Get(822774797))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(softwareRef))
                        _instrument.SetSourceFile(new SourceFile(softwareRef));
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822774843))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Collects one chromatogram's attributes, its single precursor and product, and its binary
        /// arrays, then passes it to parseChromatogram at its closing tag.
        /// </summary>
        private sealed class ChromatogramHandler : ParamContainerHandler
        {
            private MzMLparser _parser;
            private Chromatogram _chromatogram;

            internal ChromatogramHandler(MzMLparser parser, Chromatogram chromatogram) : base(chromatogram)
            {
                _parser = parser;
                _chromatogram = chromatogram;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_chromatogram == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522024, null, null, new NullReferenceException(StringResources.Get(822773806)), StringResources.Get(822774245), StringResources.Get(822774230), 1102);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822774129))
                {
                    // Index is stored as the raw attribute string; array length is set only when
                    // it parses as an integer.
                    _chromatogram.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value);
                    _chromatogram.SetIndex(attrElem?.GetAttribute(StringResources.Get(822774043))?.Value);
                    string arrayLength = attrElem?.GetAttribute(StringResources.Get(822774023))?.Value;
                    if (!string.IsNullOrEmpty(arrayLength) && int.TryParse(arrayLength, out int arrayLengthValue))
                        _chromatogram.SetDefaultArrayLength(arrayLengthValue);
                    string sampleRef = attrElem?.GetAttribute(StringResources.Get(822775550))?.Value;
                    if (!string.IsNullOrEmpty(sampleRef))
                        _chromatogram.SetSample(new Sample(sampleRef));
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822774114))
                {
                    // Unlike SpectrumHandler, a chromatogram keeps one precursor and one product;
                    // a second element of either kind fills the existing object again.
                    if (_chromatogram.GetPrecursor() == null)
                        _chromatogram.SetPrecursor(new Precursor());
                    return new SaxStatus(new ScanEntryHandler(_chromatogram.GetPrecursor()));
                }
                if (localName == StringResources.Get(822774098))
                {
                    if (_chromatogram.GetProduct() == null)
                        _chromatogram.SetProduct(new Product());
                    return new SaxStatus(new ProductHandler(_chromatogram.GetProduct()));
                }
                // The default array length is handed to the array handler, read from the opening
                // tag handled earlier.
                if (localName == StringResources.Get(822774080))
                {
                    BinaryDataArray binaryDataArray = new BinaryDataArray();
                    _chromatogram.GetBinaryDataArrays().Add(binaryDataArray);
                    BinaryDataHandler handler = new BinaryDataHandler(binaryDataArray, _chromatogram);
                    handler.DefaultArrayLength = _chromatogram.GetDefaultArrayLength();
                    return new SaxStatus(handler);
                }
                if (localName == StringResources.Get(822774070))
                {
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attrElem);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                // Conversion happens before Done, after every child of the chromatogram has been
                // read.
                if (localName == StringResources.Get(822774129))
                {
                    _parser.parseChromatogram(_chromatogram);
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one Scan object: references from its opening element under either of two names, a
        /// scan-window list, and each window through ParamListHandler.
        /// </summary>
        private sealed class BinaryDataArrayHandler : ParamContainerHandler
        {
            private Scan _scan;

            internal BinaryDataArrayHandler(Scan scan) : base(scan)
            {
                _scan = scan;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_scan == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522022, null, null, new NullReferenceException(StringResources.Get(822772634)), StringResources.Get(822774245), StringResources.Get(822774230), 1008);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822772577))
                {
                    // A non-empty group or instrument reference is stored as a placeholder object
                    // holding only the reference.
                    _scan.SetSourceFileRef(attrElem?.GetAttribute(StringResources.Get(822775157))?.Value);
                    _scan.SetSpectrumRef(attrElem?.GetAttribute(StringResources.Get(822775143))?.Value);
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822775134))?.Value;
                    if (!string.IsNullOrEmpty(groupRef))
                        _scan.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    string instrumentRef = attrElem?.GetAttribute(StringResources.Get(822772514))?.Value;
                    if (!string.IsNullOrEmpty(instrumentRef))
                        _scan.SetInstrumentConfiguration(new Instrument(instrumentRef));
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772586))
                {
                    _scan.SetSourceFileRef(attrElem?.GetAttribute(StringResources.Get(822775157))?.Value);
                    // For the second element name, the spectrum reference is set only if none is
                    // present yet: a numeric scan number is formatted through a resource format
                    // string, a non-numeric one is kept as text, and without one the reference
                    // attribute is used.
                    if (string.IsNullOrEmpty(_scan.GetSpectrumRef()))
                    {
                        string scanNumber = attrElem?.GetAttribute(StringResources.Get(822772485))?.Value;
                        if (string.IsNullOrEmpty(scanNumber))
                        {
                            _scan.SetSpectrumRef(attrElem?.GetAttribute(StringResources.Get(822775143))?.Value);
                        }
                        else if (int.TryParse(scanNumber, out int scanNumberValue))
                        {
                            _scan.SetSpectrumRef(string.Format(StringResources.Get(822771962), scanNumberValue));
                        }
                        else
                        {
                            _scan.SetSpectrumRef(scanNumber);
                        }
                    }
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822775134))?.Value;
                    if (!string.IsNullOrEmpty(groupRef))
                        _scan.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772572))
                {
                    // Each scan-window list element replaces the list with a new empty one, so
                    // windows added earlier to that scan are dropped.
                    _scan.SetScanWindows(new List<ScanWindow>());
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772531))
                {
                    // Each window is added before ParamListHandler fills its limits, which
                    // parseSpectrum later reads.
                    ScanWindow scanWindow = new ScanWindow();
                    _scan.GetScanWindows().Add(scanWindow);
                    return new SaxStatus(new ParamListHandler(localName, scanWindow));
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822772577) || localName == StringResources.Get(822772586))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one Precursor: references from its opening element, one isolation window, a
        /// growing list of selected ions, one activation, and a pass-through element.
        /// </summary>
        private sealed class ScanEntryHandler : ParamContainerHandler
        {
            private Precursor _precursor;

            internal ScanEntryHandler(Precursor precursor) : base(precursor)
            {
                _precursor = precursor;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_precursor == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522018, null, null, new NullReferenceException(StringResources.Get(822775287)), StringResources.Get(822774245), StringResources.Get(822774230), 898);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822774114))
                {
                    _precursor.SetSourceFileRef(attrElem?.GetAttribute(StringResources.Get(822775157))?.Value);
                    _precursor.SetSpectrumRef(attrElem?.GetAttribute(StringResources.Get(822775143))?.Value);
                    // Only the group reference is URL-decoded; source and spectrum references are
                    // stored as read.
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822775134))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(groupRef))
                        _precursor.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822775236))
                {
                    // The isolation window and activation are created once and reused, so repeated
                    // elements fill the same object; selected ions instead get a new entry each
                    // time.
                    if (_precursor.GetIsolationWindow() == null)
                        _precursor.SetIsolationWindow(new IsolationWindow());
                    return new SaxStatus(new ParamListHandler(localName, _precursor.GetIsolationWindow()));
                }
                if (localName == StringResources.Get(822775226))
                {
                    if (_precursor.GetSelectedIons() == null)
                        _precursor.SetSelectedIons(new List<SelectedIon>());
                    SelectedIon selectedIon = new SelectedIon();
                    _precursor.GetSelectedIons().Add(selectedIon);
                    return new SaxStatus(new ParamListHandler(localName, selectedIon));
                }
                if (localName == StringResources.Get(822775212))
                {
                    if (_precursor.GetActivation() == null)
                        _precursor.SetActivation(new Activation());
                    return new SaxStatus(new ParamListHandler(localName, _precursor.GetActivation()));
                }
                if (localName == StringResources.Get(822775199))
                {
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822774114))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Top-level handler: it accepts the document's outer elements, reads the schema location,
        /// and for each header section creates the model object, adds it to the parser's list and
        /// delegates to the matching handler. Any element name it does not know throws.
        /// </summary>
        private sealed class MzMLRootHandler : SaxHandler
        {
            private MzMLparser _parser;
            /// <summary>
            /// One CV list handler is reused for every CV list element in the file.
            /// </summary>
            private CvListHandler _cvListHandler = new CvListHandler();

            internal MzMLRootHandler(MzMLparser parser)
            {
                _parser = parser;
            }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822773322))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822779513))
                {
                    // The location value is split at its first space and the second part is parsed
                    // as a URI; the last path segment is matched case-insensitively against a
                    // resource pattern, and version becomes 1 only when the first group starts
                    // with a resource prefix.
                    string location = attrElem?.GetAttribute(StringResources.Get(822773574))?.Value;
                    if (!string.IsNullOrEmpty(location))
                    {
                        string schemaFile = new Uri(location.Split(new char[] { ' ' }, 2)[1]).Segments.LastOrDefault();
                        if (!string.IsNullOrEmpty(schemaFile))
                        {
                            Match match = Regex.Match(schemaFile, StringResources.Get(822773537), RegexOptions.IgnoreCase);
                            if (match.Success && (match.Groups[1].Value?.StartsWith(StringResources.Get(822773525)) ?? false))
                            {
                                // SampleHandler reads this value to decide whether to keep a
                                // sample-level software reference.
                                version = 1;
                            }
                        }
                    }
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822773308) || localName == StringResources.Get(822773291) || localName == StringResources.Get(822773261)
                    || localName == StringResources.Get(822773726) || localName == StringResources.Get(822773674) || localName == StringResources.Get(822773743)
                    || localName == StringResources.Get(822773683) || localName == StringResources.Get(822773606))
                {
                    // These eight names are accepted as plain containers; their children come back
                    // to this handler.
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822773599))
                {
                    return new SaxStatus(_cvListHandler);
                }
                if (localName == StringResources.Get(822775624))
                {
                    // The file-content section goes to SpectrumListRootHandler, which fills the
                    // parser's single FileContent object.
                    return new SaxStatus(new SpectrumListRootHandler(_parser._fileContent));
                }
                if (localName == StringResources.Get(822773640))
                {
                    // A new group is created for each section, and AddParamGroup stores it once
                    // its handler is done with it.
                    return new SaxStatus(new ReferenceableParamGroupHandler(new ReferenceableParamGroup(string.Empty), AddParamGroup));
                }
                if (localName == StringResources.Get(822772642))
                {
                    // Each header object is added to its list before its handler fills it, so an
                    // entry exists even if the element carries no attributes.
                    Software software = new Software(string.Empty, string.Empty);
                    _parser._softwareList.Add(software);
                    return new SaxStatus(new SoftwareHandler(software));
                }
                if (localName == StringResources.Get(822774843))
                {
                    Instrument instrument = new Instrument(string.Empty);
                    _parser._instrumentList.Add(instrument);
                    return new SaxStatus(new PrecursorHandler(instrument));
                }
                if (localName == StringResources.Get(822772193))
                {
                    SourceFile sourceFile = new SourceFile(string.Empty);
                    _parser._sourceFileList.Add(sourceFile);
                    return new SaxStatus(new SourceFileHandler(sourceFile));
                }
                if (localName == StringResources.Get(822775300))
                {
                    Sample sample = new Sample(string.Empty);
                    _parser._sampleList.Add(sample);
                    return new SaxStatus(new SampleHandler(sample));
                }
                if (localName == StringResources.Get(822771902) || localName == StringResources.Get(822771859))
                {
                    DataProcessing dataProcessing = new DataProcessing();
                    _parser._dataProcessingList.Add(dataProcessing);
                    return new SaxStatus(new DataProcessingHandler(dataProcessing));
                }
                if (localName == StringResources.Get(822772348))
                {
                    // SetFilecontentInfo runs here, on the run's opening element, before
                    // RunHandler reads anything inside the run; the start-time attribute is passed
                    // as the string to parse.
                    string timeString = attrElem?.GetAttribute(StringResources.Get(822772275))?.Value;
                    _parser.SetFilecontentInfo(timeString);
                    return new SaxStatus(new RunHandler(_parser));
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522003, null, StringResources.Get(822773535) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 407);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822779513))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }

            /// <summary>
            /// Stores the group under its id in the shared dictionary, replacing any earlier group
            /// with the same id.
            /// </summary>
            private void AddParamGroup(ReferenceableParamGroup paramGroup)
            {
                _parser._cvParams[paramGroup.GetId()] = new ReferenceableParamGroup[] { paramGroup };
            }
        }

        /// <summary>
        /// Fills the parser's FileContent: parameter list, parameter groups and contacts; two
        /// container names pass through, and any other element throws.
        /// </summary>
        private sealed class SpectrumListRootHandler : SaxHandler
        {
            private FileContent _fileContent;

            internal SpectrumListRootHandler(FileContent fileContent)
            {
                _fileContent = fileContent;
            }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_fileContent == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522004, null, null, new NullReferenceException(StringResources.Get(822775695)), StringResources.Get(822774245), StringResources.Get(822774230), 430);
                }

                if (localName == StringResources.Get(822775624) || localName == StringResources.Get(822775568))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822775614))
                {
                    // The file-content parameters are filled in place on the existing object.
                    return new SaxStatus(new ParamListHandler(localName, _fileContent.GetFileContentParams()));
                }
                if (localName == StringResources.Get(822775559))
                {
                    // Each parameter group is added to the content before ParamHandler reads its
                    // attributes.
                    ParamGroup paramGroup = new ParamGroup(string.Empty, string.Empty, string.Empty);
                    _fileContent.GetParamGroups().Add(paramGroup);
                    return new SaxStatus(new ParamHandler(paramGroup));
                }
                if (localName == StringResources.Get(822775030))
                {
                    // Each contact gets its own object, filled by ParamListHandler.
                    Contact contact = new Contact();
                    _fileContent.GetContacts().Add(contact);
                    return new SaxStatus(new ParamListHandler(localName, contact));
                }
                if (localName == StringResources.Get(822775012) || localName == StringResources.Get(822774994))
                {
                    return SaxStatus.OK;
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522005, null, StringResources.Get(822774978) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 448);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822775624))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Handles the spectrum list: each spectrum child gets a fresh Spectrum and
        /// SpectrumHandler, and unknown children throw. The list's closing tag finalizes the raw MS
        /// data.
        /// </summary>
        private sealed class SpectrumListHandler : ParamContainerHandler
        {
            private MzMLparser _parser;

            internal SpectrumListHandler(MzMLparser parser) : base(null)
            {
                _parser = parser;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822772326))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772047))
                {
                    Spectrum spectrum = new Spectrum();
                    // The spectrum is not stored anywhere; it lives only until parseSpectrum has
                    // converted it.
                    return new SaxStatus(new SpectrumHandler(_parser, spectrum));
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522016, null, StringResources.Get(822773454) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 794);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822772326))
                {
                    // FinalizeRawData runs once, after the last spectrum, and moves _itemCount
                    // past the spectra before any chromatogram is numbered.
                    _parser.FinalizeRawData();
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one Product: only its own element and an isolation window are accepted, and any
        /// other child throws.
        /// </summary>
        private sealed class ProductHandler : SaxHandler
        {
            private Product _product;

            internal ProductHandler(Product product)
            {
                _product = product;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_product == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522019, null, null, new NullReferenceException(StringResources.Get(822772477)), StringResources.Get(822774245), StringResources.Get(822774230), 945);
                }

                if (localName == StringResources.Get(822774098))
                {
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822775236))
                {
                    // The isolation window is created once and filled again by a repeated element.
                    if (_product.GetIsolationWindow() == null)
                        _product.SetIsolationWindow(new IsolationWindow());
                    return new SaxStatus(new ParamListHandler(localName, _product.GetIsolationWindow()));
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522020, null, StringResources.Get(822772422) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 953);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822774098))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one SourceFile: id and version from its opening element, and for each CV child a
        /// CV param found by accession.
        /// </summary>
        private sealed class SourceFileHandler : ParamContainerHandler
        {
            private SourceFile _sourceFile;

            internal SourceFileHandler(SourceFile sourceFile) : base(sourceFile)
            {
                _sourceFile = sourceFile;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_sourceFile == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522009, null, null, new NullReferenceException(StringResources.Get(822771730)), StringResources.Get(822774245), StringResources.Get(822774230), 573);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822772193))
                {
                    _sourceFile.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    _sourceFile.SetVersion(attrElem?.GetAttribute(StringResources.Get(822772162))?.Value);
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772206))
                {
                    string accession = attrElem?.GetAttribute(StringResources.Get(822772144))?.Value;
                    // An accession that CvTermTable does not know is skipped before GetCvid is
                    // called.
                    if (!string.IsNullOrEmpty(accession) && CvTermTable.Find(accession) != null)
                        _sourceFile.AddCVParam(CvTermTable.Find(accession).GetCvid(), string.Empty, CVID.CVID_Unknown);
                    // The version is set again from this child's attribute, replacing the value
                    // read from the opening element, even when the child has none.
                    _sourceFile.SetVersion(attrElem?.GetAttribute(StringResources.Get(822772162))?.Value);
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822772193))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills the parser's single Run object and drives the conversion's main steps: it sets up
        /// raw data when the spectrum list opens, delegates the spectrum and chromatogram lists,
        /// and commits the scan settings at the run's closing tag.
        /// </summary>
        private sealed class RunHandler : ParamContainerHandler
        {
            private MzMLparser _parser;
            private Run _run;

            public RunHandler(MzMLparser parser) : base(parser._run)
            {
                _parser = parser;
                _run = parser._run;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_run == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522015, null, null, new NullReferenceException(StringResources.Get(822772379)), StringResources.Get(822774245), StringResources.Get(822774230), 733);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822772348))
                {
                    // Only the id is URL-decoded; instrument, software and group references are
                    // stored as placeholder objects holding the raw reference.
                    _run.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    _run.SetStartTimeStamp(attrElem?.GetAttribute(StringResources.Get(822772275))?.Value);
                    string instrumentRef = attrElem?.GetAttribute(StringResources.Get(822772262))?.Value;
                    if (!string.IsNullOrEmpty(instrumentRef))
                        _run.SetDefaultInstrument(new Instrument(instrumentRef));
                    string softwareRef = attrElem?.GetAttribute(StringResources.Get(822772238))?.Value;
                    if (!string.IsNullOrEmpty(softwareRef))
                        _run.SetSoftware(new Software(softwareRef, string.Empty));
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822772734))?.Value;
                    if (!string.IsNullOrEmpty(groupRef))
                        _run.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822772326))
                {
                    string count = attrElem?.GetAttribute(StringResources.Get(822775503))?.Value;
                    // Raw data is set up only for a positive count; otherwise _rawms stays null
                    // and FinalizeRawData later does nothing.
                    if (!string.IsNullOrEmpty(count) && int.TryParse(count, out int scanCount) && 0 < scanCount)
                        _parser.SetUpRawData(scanCount);
                    return new SaxStatus(new SpectrumListHandler(_parser));
                }
                if (localName == StringResources.Get(822775510))
                {
                    return new SaxStatus(new ChromatogramListHandler(_parser));
                }
                if (localName == StringResources.Get(822772315))
                {
                    return SaxStatus.OK;
                }
                // A group reference child replaces any group reference already set from the
                // opening element.
                if (localName == StringResources.Get(822775134))
                {
                    string groupRef = attrElem?.GetAttribute(StringResources.Get(822774797))?.Value?.UrlDecode();
                    if (!string.IsNullOrEmpty(groupRef))
                        _run.SetParamGroupRef(new ParamGroup(groupRef, string.Empty, string.Empty));
                    return SaxStatus.OK;
                }
                return base.startElement(localName, attributes);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822772348))
                {
                    // Runs after the spectrum and chromatogram lists have closed, so _itemCount
                    // reflects both before the zero check and Commit.
                    _parser.FinishInstrumentParse();
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }

        /// <summary>
        /// Fills one Sample: its URL-decoded id, a software reference kept only when version is 1,
        /// and one ProcessingMethod per processing child; any other child throws.
        /// </summary>
        private sealed class SampleHandler : ParamContainerHandler
        {
            private Sample _sample;
            private string _softwareRef;

            internal SampleHandler(Sample sample) : base(null)
            {
                _sample = sample;
            }

            public override bool ShouldCallDelegateStartElementAgain { get { return true; } }

            public override bool ShouldCallEndElementOnEmpty { get { return true; } }

            public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            {
                if (_sample == null)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA522010, null, null, new NullReferenceException(StringResources.Get(822775373)), StringResources.Get(822774245), StringResources.Get(822774230), 609);
                }

                AttributeList attrElem = attributes as AttributeList;
                if (localName == StringResources.Get(822775300))
                {
                    _sample.SetId(attrElem?.GetAttribute(StringResources.Get(822774032))?.Value?.UrlDecode());
                    if (version == 1)
                    {
                        // Held on this handler and passed to each ScanHandler created later, as
                        // the fallback when that element has no reference of its own.
                        _softwareRef = attrElem?.GetAttribute(StringResources.Get(822775760))?.Value;
                    }
                    return SaxStatus.OK;
                }
                if (localName == StringResources.Get(822775803))
                {
                    // Each processing method is added to the sample before ScanHandler fills it,
                    // so their order follows the file.
                    ProcessingMethod processingMethod = new ProcessingMethod();
                    _sample.GetProcessingMethods().Add(processingMethod);
                    ScanHandler handler = new ScanHandler(processingMethod);
                    if (!string.IsNullOrEmpty(_softwareRef))
                    {
                        handler.SetSoftwareRef(_softwareRef);
                    }
                    return new SaxStatus(handler);
                }
                throw new RawDataAccessException(MessageStore.ALROLIA522011, null, StringResources.Get(822775746) + localName, null, StringResources.Get(822774245), StringResources.Get(822774230), 625);
            }

            public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            {
                if (localName == StringResources.Get(822775300))
                {
                    return SaxStatus.Done;
                }
                return SaxStatus.OK;
            }
        }
    }
}
