/*
 * Wraps one function of a versatile data pack and serves chromatograms, spectra and scan lookups
 * from it. A chromatogram function is built with a function reader whose stored chromatogram
 * supplies the data. A scanned-spectra function is built with scan indexes and reads scans from
 * the shared file reader. Most public members first test IsScannedSpectraFunction to pick the
 * right source and return null for the other kind. For scanned spectra, TIC, BPC and XIC either
 * read intensities straight from scan index entries when no filter applies, or stream scans
 * through SpectraScanEnumeratorWithFilterCondition and reduce each scan to one chromatogram point.
 * These enumerations are lazy, so the file is read when they are walked, and each walk reads it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zenronex.Abf.V2
{
    public partial class AbfFunction
    {
        /// <summary>
        /// Source for every descriptor-forwarding property below; both constructors set it.
        /// </summary>
        protected VdpFunctionDescriptor _description;
        /// <summary>
        /// Set only by the chromatogram constructor, so IsQuantAnalysis, IsQualAnalysis and the
        /// chromatogram paths need an instance built that way.
        /// </summary>
        protected VdpFunctionReader _substantialFunctionForChromatogram;
        /// <summary>
        /// Set only by the scanned-spectra constructor; the scan enumerators skip its entry 0,
        /// whose position GetWholeScansEnumerator uses as the place to start reading the function.
        /// </summary>
        protected VersatileDataIndex _scannedFunctionsScanIndex;
        protected VersatileDataIndex _scannedFunctionsSpectraIndex;
        /// <summary>
        /// Shared reader whose Position each scan-reading method sets just before constructing a
        /// VdpScanReader on it.
        /// </summary>
        protected VersatileDataFileReader _fileReader;
        protected VersatileDataPack _versatileDataPackReader;
        /// <summary>
        /// When true, the filtered chromatogram paths pass their output through
        /// SuppressZeroIntensity, and the filtered scan enumerator drops scans that have no peaks.
        /// </summary>
        private bool _doSkipEmptyScans;
        private Action<int, int> _percentReportAction;

        #region " CONSTRUCTORS "

        /// <summary>
        /// Used for chromatogram functions: the scan indexes stay null, and the data comes from the
        /// function reader's Chromatogram.
        /// </summary>
        internal AbfFunction(VersatileDataFileReader fileReader, VersatileDataPack vdPackReader, VdpFunctionDescriptor functionDescriptor, VdpFunctionReader functionReader)
		{
			_fileReader = fileReader;
			_versatileDataPackReader = vdPackReader;
			_description = functionDescriptor;
			_substantialFunctionForChromatogram = functionReader;
		}

        /// <summary>
        /// Used for scanned-spectra functions: no function reader is kept, and the scan index
        /// drives every scan lookup.
        /// </summary>
        internal AbfFunction(VersatileDataFileReader fileReader, VersatileDataPack vdPackReader, VdpFunctionDescriptor functionDescriptor, VersatileDataIndex scannedFunctionsScanIndex, VersatileDataIndex scannedFunctionsSpectraIndex)
        {
            this._fileReader = fileReader;
            this._versatileDataPackReader = vdPackReader;
            this._description = functionDescriptor;
            this._scannedFunctionsScanIndex = scannedFunctionsScanIndex;
            this._scannedFunctionsSpectraIndex = scannedFunctionsSpectraIndex;
        }

        #endregion //" CONSTRUCTORS "

        #region " PROPERTIES "

        public VdpFunctionDescriptor Description { get { return this._description; } }

        /// <summary>
        /// This method is supposed to be used only by global functions.
        /// </summary>
        /// <returns></returns>
        internal VdpFunctionReader GetFunctionReaderForChromatogram() { return this._substantialFunctionForChromatogram; }


        public int FunctionNumber { get { return this._description.FunctionNumber; } }



        public VdpFunctionTypes FunctionTypes { get { return this._description.FunctionType; } }

        public bool IsAnalogFunction { get { return this._description.IsAnalogFunction; } }
        public bool IsMsFunction { get { return this._description.IsMsFunction; } }
        public bool IsMrmQuantAnalysis { get { return this._description.IsMrmQuantAnalysis; } }

        public bool IsScannedSpectraFunction { get { return this._description.IsScannedSpectraFunction; } }
        /// <summary>
        /// Defined as the plain negation of IsScannedSpectraFunction, so every function is exactly
        /// one of the two kinds.
        /// </summary>
        public bool IsChromatogramFunction { get { return !this._description.IsScannedSpectraFunction; } }

        public string MrmCompoundName { get { return this._description.MrmCompoundName; } }
        public string MrmCompoundTypeString { get { return this._description.MrmCompoundTypeString; } }
        public string MrmCompoundIStdGroupString { get { return this._description.MrmCompoundIStdGroupString; } }
        public double? MrmCompoundRetentionTime { get { return this._description.MrmCompoundRetentionTime; } }
        public double? MrmTransitionQ1 { get { return this._description.MrmTransitionQ1; } }
        public double? MrmTransitionQ3 { get { return this._description.MrmTransitionQ3; } }
        public double? MrmTransitionStartTime { get { return this._description.MrmTransitionStartTime; } }
        public string MsScanTypeString { get { return this._description.MsScanTypeString; } }
        public string MsScanModeString { get { return this._description.MsScanModeString; } }
        public string MsPolarityString { get { return this._description.MsPolarityString; } }
        public string MsEventString { get { return this._description.MsEventString; } }
        public string MsSegmentString { get { return this._description.MsSegmentString; } }
        public int? MsEventNo { get { return this._description.MsEventNo; } }
        public int? MsSegmentNo { get { return this._description.MsSegmentNo; } }
        public int? ScanSegmentNo { get { return this._description.ScanSegmentNo; } }
        public int? TimeSegmentNo { get { return this._description.TimeSegmentNo; } }

        public ValueRange<double> TimeRange { get { return this._description.TimeRange; } }
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType { get { return this._description.MsMsAcquisitionType; } }
        public bool? IsAnalyteForQuantAnalysis { get { return this._description.IsAnalyteForQuantAnalysis; } }
        public int? MrmTransitionId { get { return this._description.MrmTransitionId; } }
        public int? MrmExperimentId { get { return this._description.MrmExperimentId; } }

        public int? MsChannelNo { get { return this._description.MsChannelNo; } }
        public double? MsCollisionEnergy { get { return this._description.MsCollisionEnergy; } }

        public string TextDescription { get { return this._description.Description; } }
        public string MrmCompoundIdNos { get { return this._description.MrmCompoundIdNos; } }
        public ValueRange<double> MrmCompoundRtRange { get { return this._description.MrmCompoundRtRange; } }
        public VdpCompoundIdentificationTypes CompoundIdentificationType { get { return this._description.CompoundIdentificationType; } }

        public double? CompoundIdentRelativeInt { get { return this._description.CompoundIdentRelativeInt; } }
        public double? CalibrationCompoundConcentration { get { return this._description.CalibrationCompoundConcentration; } }

        /// <summary>
        /// Unlike the properties above, this one and IsQualAnalysis read the function reader rather
        /// than the descriptor.
        /// </summary>
        public bool IsQuantAnalysis { get { return this._substantialFunctionForChromatogram.IsQuantAnalysis; } }

        public bool IsQualAnalysis { get { return this._substantialFunctionForChromatogram.IsQualAnalysis; } }

        public bool DoSkipEmptyScans { get { return _doSkipEmptyScans; } set { _doSkipEmptyScans = value; } }

        public Action<int, int> PercentProgressReportAction { get { return _percentReportAction; } set { _percentReportAction = value; } }

        #endregion


        #region " Data retrieving methods from VdpFunctionReader "

        /// <summary>
        /// Gives null for scanned-spectra functions; otherwise gives the PeaksList of the function
        /// reader's chromatogram.
        /// </summary>
        public List<ChromatogramPeak> GetChromatogramOfChromatogramFunction
        {
            get
            {
                if (this.IsScannedSpectraFunction) { return null; }
                return this._substantialFunctionForChromatogram.Chromatogram.PeaksList;
            }
        }


        /// <summary>
        /// #abf.abf.procedure
        /// This funciton can be used for catculating a total ion chromatogram from scaened spectra data.
        /// The TIC value is made from reading previously or newly constructed scan-aspect index.
        /// </summary>
        /// <returns></returns>
        public List<ChromatogramPeakFromScan> Get_TIC(DataRetrievalFilterConditions filterCondition = null)
        {
            // ToList walks the lazy enumerator at once, so any file reading happens during this
            // call.
            return this.GetTicPeaksEnumerator(filterCondition).ToList();
        }

        /// <summary>
        /// Picks one of four paths: index-only or scan-by-scan for scanned spectra, and stored
        /// points unfiltered or filtered for chromatogram functions.
        /// </summary>
        public IEnumerable<ChromatogramPeakFromScan> GetTicPeaksEnumerator(DataRetrievalFilterConditions filterCondition = null)
        {
            if (this.IsScannedSpectraFunction)
            {
                if (filterCondition == null || filterCondition.HasNoEffectiveCondition)
                {
                    // Shortcut with no scan reads: each index entry after entry 0 becomes one
                    // point. DoSkipEmptyScans is not applied on this path.
                    return this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairs().Skip(1).Select(
                              positionValuePair => new ChromatogramPeakFromScan(positionValuePair));
                }

                // Every scan that passes the filter is read from the file and reduced to the sum
                // of its peak intensities.
                IEnumerable<ChromatogramPeakFromScan> convertedEnumerator = ConvertScanDataCollectionToTIC(this.SpectraScanEnumeratorWithFilterCondition(filterCondition));
                if (this.DoSkipEmptyScans) { return convertedEnumerator.SuppressZeroIntensity(); }
                return convertedEnumerator;
            }
            else
            {
                // Chromatogram functions test HasEffectiveConditionForChromatogram, not
                // HasNoEffectiveCondition, to decide whether any filtering is needed.
                if (filterCondition == null || !filterCondition.HasEffectiveConditionForChromatogram)
                {
                    return this._substantialFunctionForChromatogram.Chromatogram.PeaksList.Select(
                              chromPeak => new ChromatogramPeakFromScan(chromPeak));
                }

                IEnumerable<ChromatogramPeakFromScan> convertedEnumerator = this._substantialFunctionForChromatogram.Chromatogram.PeaksList.Where(
                    chromPeak =>
                    {
                        //  RtMzRanges is considered here not for filtering out individual data points to be loaded
                        //  but for throwing away any MS/MS chromatograms..
                        //  If RtMzRanges is set, no MS/MS chromatogram (confirmation stage chrom) should be worth being fed to SPP.
                        if (filterCondition?.RtMzRanges?.Any(x => x.IsInRange(chromPeak.Time)) == true) { return false; }
                        // Retention-time bounds are inclusive: with a lower bound of 2.0, a point
                        // at 2.0 is kept and a point at 1.99 is dropped.
                        if (filterCondition.RtLowerBound.HasValue && chromPeak.Time < filterCondition.RtLowerBound.Value) { return false; }
                        if (filterCondition.RtUpperBound.HasValue && filterCondition.RtUpperBound.Value < chromPeak.Time) { return false; }
                        // The intensity bound is inclusive too, and it is tested on each stored
                        // point rather than on individual spectrum peaks.
                        if (filterCondition.IntensityLowerBound.HasValue && chromPeak.Intensity < filterCondition.IntensityLowerBound.Value) { return false; }

                        return true;
                    }).Select(chromPeak => new ChromatogramPeakFromScan(chromPeak));
                if (this.DoSkipEmptyScans) { return convertedEnumerator.SuppressZeroIntensity(); }
                return convertedEnumerator;
            }            
        }

        /// <summary>
        /// #abf.abf.procedure
        /// This funciton can be used for catculating a base peak chromatogram from scaned spectra.
        /// The BPC value is made from reading previously or newly constructed scan-aspect index.
        /// </summary>
        /// <returns></returns>
        public List<ChromatogramPeakFromScan> Get_BPC(DataRetrievalFilterConditions filterCondition = null)
        {
            // Like Get_TIC, this materializes the lazy sequence at once.
            return this.GetBpcPeaksEnumerator(filterCondition).ToList();
        }

        /// <summary>
        /// Mirrors GetTicPeaksEnumerator. For chromatogram functions both paths yield the same
        /// stored points, because each point holds only one intensity.
        /// </summary>
        public IEnumerable<ChromatogramPeakFromScan> GetBpcPeaksEnumerator(DataRetrievalFilterConditions filterCondition = null)
        {

            if (this.IsScannedSpectraFunction)
            {
                if (filterCondition == null || filterCondition.HasNoEffectiveCondition)
                {
                    // Same index-only shortcut as the TIC path, including skipping entry 0, but the
                    // intensity is the base peak kept in the index entry.
                    return this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairs().Skip(1).Select(
                              positionValuePair => new ChromatogramPeakFromScan(positionValuePair) { Intensity = ((VdpScanDescriptor)positionValuePair.Value).HasTotalIonBasePeak ? ((VdpScanDescriptor)positionValuePair.Value).BasePeakIntensity : 0f });
                }
                
                // The full path reads every scan that passes the filter and keeps its most intense
                // peak, using ConvertScanDataCollectionToBPC.
                IEnumerable<ChromatogramPeakFromScan> convertedEnumerator = ConvertScanDataCollectionToBPC(this.SpectraScanEnumeratorWithFilterCondition(filterCondition));
                if (this.DoSkipEmptyScans) { return convertedEnumerator.SuppressZeroIntensity(); }
                return convertedEnumerator;
            }
            else
            {
                if (filterCondition == null || !filterCondition.HasEffectiveConditionForChromatogram)
                {
                    return this._substantialFunctionForChromatogram.Chromatogram.PeaksList.Select(
                              chromPeak => new ChromatogramPeakFromScan(chromPeak));
                }

                IEnumerable<ChromatogramPeakFromScan> convertedEnumerator = this._substantialFunctionForChromatogram.Chromatogram.PeaksList.Where(
                    chromPeak =>
                    {
                        // Same point filter as the TIC chromatogram path: points inside any RT/m/z
                        // range are dropped, and then the RT and intensity bounds are applied.
                        if (filterCondition?.RtMzRanges?.Any(x => x.IsInRange(chromPeak.Time)) == true) { return false; }
                        if (filterCondition.RtLowerBound.HasValue && chromPeak.Time < filterCondition.RtLowerBound.Value) { return false; }
                        if (filterCondition.RtUpperBound.HasValue && filterCondition.RtUpperBound.Value < chromPeak.Time) { return false; }
                        if (filterCondition.IntensityLowerBound.HasValue && chromPeak.Intensity < filterCondition.IntensityLowerBound.Value) { return false; }

                        return true;
                    }).Select(chromPeak => new ChromatogramPeakFromScan(chromPeak));
                if (this.DoSkipEmptyScans) { return convertedEnumerator.SuppressZeroIntensity(); }
                return convertedEnumerator;
            }

        }



        public List<ChromatogramPeakFromScan> Get_XIC(double mzCenter, double mzTolerance, DataRetrievalFilterConditions filterCondition = null, bool takeTicInsteadOfBpc = false)
        {
            // Materializes the XIC at once; it is null-safe only because GetXicPeaksEnumerator
            // returns null before any lazy work starts.
            return GetXicPeaksEnumerator(mzCenter, mzTolerance, filterCondition, takeTicInsteadOfBpc).ToList();
        }


        /// <summary>
        /// #DataRetrievalFilterConditions
        /// Another condition is available in "DataRetrievalFilterConditions filterCondition" argument.
        /// This method is almost equal to Get_XIC with central mz with a tolerance, except for flexibility of "filterCondition".
        /// </summary>
        /// <param name="mzCenter"></param>
        /// <param name="mzTolerance"></param>
        /// <param name="filterCondition"></param>
        /// <returns></returns>
        public IEnumerable<ChromatogramPeakFromScan> GetXicPeaksEnumerator(double mzCenter, double mzTolerance, DataRetrievalFilterConditions filterCondition = null, bool takeTicInsteadOfBpc = false)
        {
            // A negative center or tolerance throws; a tolerance of 0 is allowed and gives the
            // single-value window from mzCenter to mzCenter.
            if (mzCenter < 0) { throw new ArgumentOutOfRangeException(this + ".GetXicPeaksEnumerator(double mzCenter, double mzTolerance, DataRetrievalFilterConditions filterCondition)"); }
            if (mzTolerance < 0) { throw new ArgumentOutOfRangeException(this + ".GetXicPeaksEnumerator(double mzCenter, double mzTolerance, DataRetrievalFilterConditions filterCondition)"); }
            // Chromatogram functions get null rather than an empty sequence.
            if (!this.IsScannedSpectraFunction) { return null; }

            // The m/z window is put on a new condition built from the caller's, rather than on the
            // caller's object itself.
            var convertingCondition = new DataRetrievalFilterConditions(filterCondition);

            // Without RT/m/z ranges the window becomes global m/z bounds cast to float; for
            // example, center 500.25 and tolerance 0.05 give 500.2 to 500.3. With ranges, a new
            // range element with no RT limits and the same window is added.
            if (convertingCondition.RtMzRanges == null)
            {
                convertingCondition.MzLowerBound = (float)(mzCenter - mzTolerance);
                convertingCondition.MzUpperBound = (float)(mzCenter + mzTolerance);
            }
            else
            {
                convertingCondition.RtMzRanges.Add(new RtMzRangeElem(null, null, mzCenter - mzTolerance, mzCenter + mzTolerance));
            }

            // The same window is also passed to ReadScan as mzRangesForXIC for each scan that is
            // read.
            List<ValueRange<double>> xicRanges = new List<ValueRange<double>>() { new ValueRange<double>(mzCenter - mzTolerance, mzCenter + mzTolerance) };

            // takeTicInsteadOfBpc chooses between the summed intensity and the most intense peak
            // of each scan within the window.
            IEnumerable<ChromatogramPeakFromScan> convertedEnumerator = takeTicInsteadOfBpc ? this.ConvertScanDataCollectionToTIC(this.SpectraScanEnumeratorWithFilterCondition(convertingCondition, false, xicRanges))
                                                                                            : this.ConvertScanDataCollectionToBPC(this.SpectraScanEnumeratorWithFilterCondition(convertingCondition, false, xicRanges));
            if (this.DoSkipEmptyScans) { return convertedEnumerator.SuppressZeroIntensity(); }
            return convertedEnumerator;
        }

        #region "IEnumerator<ScanDataProvider> converter"

        /// <summary>
        /// Lazy: yields exactly one point per input scan, including scans with no peaks.
        /// </summary>
        public IEnumerable<ChromatogramPeakFromScan> ConvertScanDataCollectionToBPC(IEnumerable<IScanDataProvider> scansCollection)
        {
            foreach (var cgpSource in scansCollection)
            {
                // Starting at 0, a scan with no peaks yields intensity 0 and m/z NaN, as the TIC path.
                float intensityToCompare = 0;
                float mzToCompare = float.NaN;
                foreach (SpectrumPeak sp in cgpSource.SpectrumPeaksCollection)
                {
                    // The comparison is strict, so ties keep the first peak: peaks (m/z 100, 5),
                    // (200, 9), (300, 9) give intensity 9 at m/z 200. Peaks with intensity 0 or
                    // below are never chosen.
                    if (intensityToCompare < sp.Intensity)
                    {
                        intensityToCompare = sp.Intensity;
                        mzToCompare = (float)sp.Mz;
                    }
                }

                // ScanSerialNumber is cast to uint, and the descriptor is attached so callers can
                // reach the scan's metadata.
                ChromatogramPeakFromScan cgp = new ChromatogramPeakFromScan((uint)cgpSource.ScanDescriptor.ScanSerialNumber, cgpSource.ScanDescriptor.RTinMinutes, intensityToCompare, mzToCompare);
                cgp.MsLevel = cgpSource.ScanDescriptor.MsLevel;
                cgp.BaseOriginalScanDescriptor = cgpSource.ScanDescriptor;

                yield return cgp;
            }
        }

        /// <summary>
        /// Lazy: yields exactly one point per input scan. The intensity is the sum of all peak
        /// intensities, and the m/z comes from the most intense peaks.
        /// </summary>
        public IEnumerable<ChromatogramPeakFromScan> ConvertScanDataCollectionToTIC(IEnumerable<IScanDataProvider> scansCollection)
        {
            foreach (var cgpSource in scansCollection)
            {
                float intensityToCompare = 0;
                float mzToCompare;
                // The null-conditional call covers a null peak collection. ToList lets Max,
                // FindAll and the sum walk the peaks without enumerating the source several times.
                List<SpectrumPeak> spectrumPeaksTmp = cgpSource.SpectrumPeaksCollection?.ToList();
                if (spectrumPeaksTmp != null && spectrumPeaksTmp.Count != 0)
                {
                    float maxIntensity = spectrumPeaksTmp.Max(spectrumPeak => spectrumPeak.Intensity);
                    // The m/z is the average over all peaks sharing the maximum: peaks (100, 5),
                    // (200, 9), (300, 9) give m/z 250 and intensity 23, whereas the BPC converter
                    // gives 200.
                    mzToCompare = (float)spectrumPeaksTmp.FindAll(spectrumPeak => spectrumPeak.Intensity == maxIntensity)
                        .Average(spectrumPeak => spectrumPeak.Mz);
                    foreach (SpectrumPeak sp in spectrumPeaksTmp)
                    {
                        // The sum is kept in float.
                        intensityToCompare += sp.Intensity;
                    }
                }
                else
                {
                    // An empty or null peak collection gives intensity 0 and m/z NaN.
                    mzToCompare = float.NaN;
                }

                ChromatogramPeakFromScan cgp = new ChromatogramPeakFromScan((uint)cgpSource.ScanDescriptor.ScanSerialNumber, cgpSource.ScanDescriptor.RTinMinutes, intensityToCompare, mzToCompare);
                cgp.MsLevel = cgpSource.ScanDescriptor.MsLevel;
                cgp.BaseOriginalScanDescriptor = cgpSource.ScanDescriptor;

                yield return cgp;
            }
        }
        #endregion

        public IEnumerable<IEnumerable<ChromatogramPeakFromScan>> GetMultipleChromatogramsEnumerator(IList<ValueRange<double>> xicRanges, VdpChromatogramTypes ticBpcRequired = VdpChromatogramTypes.None, DataRetrievalFilterConditions filterCondition = null, bool takeTicInsteadOfBpcForEachXic = false, Action<IScanDataProvider> additionalScanAction = null, IList<ScanToXicExtraCondition> scanToXicExtraConditionsList = null)
        {
            // Passes false for the last two options and keeps only each chromatogram's
            // ListOfChromPeaksFromScanHolder from the extra-info enumerator.
            return GetMultipleChromatogramsWithExtraInfoEnumerator(xicRanges, ticBpcRequired, filterCondition, takeTicInsteadOfBpcForEachXic, additionalScanAction, scanToXicExtraConditionsList, false, false)
                .Select(chromWithExtraInfo => chromWithExtraInfo.ListOfChromPeaksFromScanHolder);
        }



        public IEnumerable<IEnumerable<ChromatogramPeakFromScan>> GetMultipleChromatogramsEnumerator(IEnumerable<ValueCenterWidth<double>> xicCenterWidths, VdpChromatogramTypes ticBpcRequired = VdpChromatogramTypes.None, DataRetrievalFilterConditions filterCondition = null, bool takeTicInsteadOfBpcForEachXic = false, Action<IScanDataProvider> additionalScanAction = null)
        {
            // Each center/width pair is converted to a range through ValueRange's explicit
            // conversion, and no per-XIC extra conditions are passed.
            List<ValueRange<double>> xicRanges = xicCenterWidths.Select(x => (ValueRange<double>)x).ToList();
            return this.GetMultipleChromatogramsEnumerator(xicRanges, ticBpcRequired, filterCondition, takeTicInsteadOfBpcForEachXic, additionalScanAction, null);
        }

        public IEnumerable<IEnumerable<ChromatogramPeakFromScan>> GetMultipleChromatogramsEnumerator(IEnumerable<double> xicCenters, double xicTolerance, VdpChromatogramTypes ticBpcRequired = VdpChromatogramTypes.None, DataRetrievalFilterConditions filterCondition = null, bool takeTicInsteadOfBpcForEachXic = false, Action<IScanDataProvider> additionalScanAction = null)
        {
            // Each center c becomes the range c − tolerance to c + tolerance; for example, 300
            // with 0.5 gives 299.5 to 300.5.
            List<ValueRange<double>> xicRanges = xicCenters.Select(xic => new ValueRange<double>(xic - xicTolerance, xic + xicTolerance)).ToList();
            return this.GetMultipleChromatogramsEnumerator(xicRanges, ticBpcRequired, filterCondition, takeTicInsteadOfBpcForEachXic, additionalScanAction, null);
        }
        #endregion 






        #region " Data retrieving methods from scans "




        /// <summary>
        /// An unknown serial number gives an empty list, while a chromatogram function gives null.
        /// </summary>
        public List<SpectrumPeak> Get_Spectrum(int scanSerialNumber)
        {
            if (this.IsScannedSpectraFunction)
            {
                var positionValuePair = this._scannedFunctionsScanIndex.SearchScanIndexByScanSerialNumber((uint)scanSerialNumber, false);
                if (positionValuePair == null) { return new List<SpectrumPeak>(); }

                // Moves the shared reader, so any later read must set its own position first.
                this._fileReader.Position = positionValuePair.Position;
                VdpScanReader vdpScanReader = new VdpScanReader(this._fileReader);
                // Drilling attributes are not read on this single-scan path, whereas the filtered
                // enumerator reads them.
                vdpScanReader.ReadScan(withDrillingAttributes: false);
                return vdpScanReader.Spectrum.PeaksList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// "count scan indices" doesn't always means a number of scans in a data file because
        /// MS function files can have more than 1 indices (MS count and MS/MS count).
        /// </summary>
        public int CountScanIndices { get { if (this.IsScannedSpectraFunction) return this._scannedFunctionsScanIndex.CountScanIndices; else return 0; } }








        /// <summary>
        /// An unknown serial number gives an unread VdpScanReader on the reader's current position,
        /// not null; a chromatogram function gives null.
        /// </summary>
        public VdpScan GetVdpScan_ByScanSerialNumber(int scanSerialNumber)
        {
            if (this.IsScannedSpectraFunction)
            {
                var indexInformation = this._scannedFunctionsScanIndex.SearchScanIndexByScanSerialNumber((uint)scanSerialNumber, false);
                if (indexInformation == null) return new VdpScanReader(this._fileReader);

                this._fileReader.Position = indexInformation.Position;
                VdpScanReader vdp = new VdpScanReader(this._fileReader);
                vdp.ReadScan(withDrillingAttributes: false);
                return vdp;
            }
            else { return null; }
        }

        #region "VdpScan Getter Methods"
        /// <summary>
        /// Unlike the serial-number lookup, this method has no not-found branch: the index is
        /// passed straight to GetScanIndexPositionValuePairByIndex.
        /// </summary>
        public VdpScan GetVdpScan_ByIndex(int index)
        {
            if (this.IsScannedSpectraFunction)
            {
                var indexInformation = this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairByIndex(index);
                this._fileReader.Position = indexInformation.Position;
                VdpScanReader vdp = new VdpScanReader(this._fileReader);
                vdp.ReadScan(withDrillingAttributes: false);
                return vdp;
            }
            else { return null; }
        }

        /// <summary>
        /// Has no IsScannedSpectraFunction check, so it needs the scan index. It starts at entry
        /// 0's position and lets a function reader enumerate every scan of the block.
        /// </summary>
        public IEnumerable<VdpScan> GetWholeScansEnumerator()
        {
            this._fileReader.Position = this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairs()[0].Position;
            VdpFunctionReader vdpFuncReader = new VdpFunctionReader(this._fileReader);
            return vdpFuncReader.ReadFunctionToGetScanEnumerator(hasAlreadyReadBeginOfFunctionBlock: false);
        }
        #endregion //"VdpScan Getter Methods"









        /// <summary>
        /// Main scan stream behind the filtered TIC, BPC and XIC. With no effective condition it
        /// returns GetWholeScansEnumerator, which ignores skipActualRetrievalOfSpectra,
        /// mzRangesForXIC, firstLastScanDataHolder and DoSkipEmptyScans.
        /// </summary>
        public IEnumerable<IScanDataProvider> SpectraScanEnumeratorWithFilterCondition(DataRetrievalFilterConditions filterCondition, bool skipActualRetrievalOfSpectra = false, IList<ValueRange<double>> mzRangesForXIC = null, FirstLastScanDataHolder firstLastScanDataHolder = null)
        {
            if (filterCondition == null || filterCondition.HasNoEffectiveCondition)
            {
                return this.GetWholeScansEnumerator();
            }

            // Nothing is read yet; the sub-enumerator is a lazy iterator.
            var rawEnumerator = spectraScanEnumeratorWithFilterConditionSub(filterCondition, skipActualRetrievalOfSpectra, mzRangesForXIC, firstLastScanDataHolder);

            if (!filterCondition.IntensityLowerBound.HasValue && filterCondition.RelativeIntensityCutoffRatio != null)
            {
                // The relative cutoff only applies when no absolute intensity bound is set.
                // Finding the maximum runs the lazy scan sequence fully, and Count runs it again,
                // before the filtered pass reads it a third time; each pass rereads the file. A
                // scan with no peaks counts as 0.
                double maxIntensity = rawEnumerator == null || rawEnumerator.Count() == 0 ? 0 : rawEnumerator.Max(x => x.SpectrumPeaksCollection.Select(spPeak => spPeak.Intensity).DefaultIfEmpty().Max());
                // For example, a maximum of 1000 and a ratio of 0.05 give a threshold of 50. A
                // peak at exactly 50 is kept, and one at 49.9 is dropped.
                double intensityThreshold = maxIntensity * filterCondition.RelativeIntensityCutoffRatio.Value;
                return rawEnumerator.Select(scanTmp =>
                    {
                        // Each scan is rebuilt as a new ScanDataProvider holding only the peaks at
                        // or above the threshold; a scan whose peaks all fall below it is still
                        // yielded, with no peaks.
                        ScanDataProvider target = new ScanDataProvider(scanTmp, false);
                        foreach (var spPeakTmp in scanTmp.SpectrumPeaksCollection.Where(spPeak => intensityThreshold <= spPeak.Intensity)) { target.AddSpectrumPeak(spPeakTmp); }
                        return target;
                    });
            }

            return rawEnumerator;
        }

        /// <summary>
        /// Lazy iterator over index entries after entry 0. Entries without a VdpScanDescriptor are
        /// skipped, and the descriptor filter runs before any file read, so filtered-out scans cost
        /// no read.
        /// </summary>
        protected IEnumerable<IScanDataProvider> spectraScanEnumeratorWithFilterConditionSub(DataRetrievalFilterConditions filterCondition, bool skipActualRetrievalOfSpectra = false, IList<ValueRange<double>> mzRangesForXIC = null, FirstLastScanDataHolder firstLastScanDataHolder = null)
        {
            var indexPositionEnumerator = this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairs().Skip(1);
            
            foreach (var positionValuePair in indexPositionEnumerator)
            {
                VdpScanDescriptor scanDescriptor = positionValuePair.Value as VdpScanDescriptor;  //  valueObject can be null, so casted like this
                if (scanDescriptor == null) continue;
                if (this.IsScanFilteredOut(scanDescriptor, filterCondition)) continue;

                // Position must be set immediately before constructing the reader, because the
                // shared reader may have been moved elsewhere since the previous yield.
                this._fileReader.Position = positionValuePair.Position;
                VdpScanReader vdpScan = new VdpScanReader(this._fileReader);
                
                try
                {
                    // Reads with drilling attributes and passes the XIC ranges through, unlike the
                    // single-scan getters.
                    vdpScan.ReadScan(true, skipActualRetrievalOfSpectra, mzRangesForXIC);
                }
                catch (NullReferenceException ex1)
                {
                    // A NullReferenceException from the read is rethrown with a hint about byte
                    // alignment appended to its message.
                    var ex2 = new NullReferenceException(ex1.Message  + "; maybe there is an unusal byte alignment (e.g. number of bytes to assign RT of next scan in Q2 part) in the data file.", ex1.InnerException);
                    throw ex2;
                }                
                catch (Exception ex)
                {
                    throw ex;                    
                }

                // The holder records the first and latest scans read, before the empty-scan check,
                // so an empty scan that is then skipped can still become EndScan.
                if (firstLastScanDataHolder != null)
                {
                    if (firstLastScanDataHolder.StartScan == null)
                    {
                        firstLastScanDataHolder.StartScan = vdpScan;
                    }
                    firstLastScanDataHolder.EndScan = vdpScan;
                }

                // Empty scans are dropped here only after they have been read and recorded.
                if (this.DoSkipEmptyScans && vdpScan.Spectrum.PeaksList.Count == 0) continue;
                else { yield return vdpScan; }
            }
        }


        #region "IScanDataProvider must-be-passed filtering condition"
        /// <summary>
        /// Returns true when the scan must be dropped. The descriptor callback runs first, for
        /// every descriptor that reaches this method, including ones that are then dropped.
        /// </summary>
        private bool IsScanFilteredOut(VdpScanDescriptor descriptor, DataRetrievalFilterConditions filterCondition)
        {
            if (filterCondition.ScanAssociatedActionByScanDescriptor != null) { filterCondition.ScanAssociatedActionByScanDescriptor(descriptor); }


            // The Only levels also drop scans whose level is unknown, while the Preferable levels
            // drop only scans known to be of the other level. A null level, NoSelection and the
            // Always values do not filter.
            switch (filterCondition.MsLevel)
            {
                case VdpMsLevel.MS1Only:
                    if (descriptor.MsLevel.HasValue && descriptor.MsLevel.Value == VdpMsLevel.MS1Only) { break; }
                    return true;
                case VdpMsLevel.MS1Preferable:
                    if (descriptor.MsLevel.HasValue && (descriptor.MsLevel.Value == VdpMsLevel.MS2Only || descriptor.MsLevel.Value == VdpMsLevel.MS2Preferable)) { return true; }
                    break;
                case VdpMsLevel.MS2Only:
                    if (descriptor.MsLevel.HasValue && descriptor.MsLevel.Value == VdpMsLevel.MS2Only) { break; }
                    return true;
                case VdpMsLevel.MS2Preferable:
                    if (descriptor.MsLevel.HasValue && (descriptor.MsLevel.Value == VdpMsLevel.MS1Only || descriptor.MsLevel.Value == VdpMsLevel.MS1Preferable)) { return true; }
                    break;
                case VdpMsLevel.NoSelection:
                case VdpMsLevel.AlwaysTrue:
                case VdpMsLevel.AlwaysFalse:
                default:
                    break;
            }


            // Only a known opposite polarity drops a scan; scans with unknown polarity are kept.
            // NC, Both and a null value do not filter.
            switch (filterCondition.Polarity)
            {
                case VdpPolarity.NC:
                case VdpPolarity.Both:
                    default:
                    break;
                case VdpPolarity.Positive:
                    if (descriptor.Polarity.HasValue && descriptor.Polarity.Value == VdpPolarity.Negative) { return true; }                    
                    break;
                case VdpPolarity.Negative:
                    if (descriptor.Polarity.HasValue && descriptor.Polarity.Value == VdpPolarity.Positive) { return true; }                    
                    break;
            }


            // Once a precursor condition is set, scans without a precursor are dropped, and the
            // rest must pass IsPrecursorValueWithinTheCondition.
            if (filterCondition.PrecursorMz.HasValue)
            {
                if (!descriptor.PrecursorMz.HasValue) { return true; }

                if (!filterCondition.IsPrecursorValueWithinTheCondition(descriptor.PrecursorMz.Value)) { return true; }
            }

            return false;
        }
        #endregion "IScanDataProvider must-be-passed filtering condition"

        #endregion




        #region "Retention Time / ScanSerialNumber converter"

        /// <summary>
        /// Gives null for chromatogram functions, for unknown serial numbers and for entries
        /// without a scan descriptor.
        /// </summary>
        public float? Get_RetentionTimeInMinutes(uint scanSerialNumber)
        {
            if (!this.IsScannedSpectraFunction) { return null; }

            var positionValuePair = this._scannedFunctionsScanIndex.SearchScanIndexByScanSerialNumber(scanSerialNumber, false);
            if (positionValuePair == null) { return null; }

            VdpScanDescriptor scanDescriptor = positionValuePair.Value as VdpScanDescriptor;  //  valueObject can be null, so casted like this
            if (scanDescriptor == null) return null;

            return scanDescriptor.RTinMinutes;
        }


        public uint? Find_ScanSerialNumber(float retentionTimeInMinutes)
        {
            if (!this.IsScannedSpectraFunction) { return null; }

            // Unlike the serial-number lookups, this search is called with true as its second
            // argument; the same three null cases apply.
            var positionValuePair = this._scannedFunctionsScanIndex.SearchScanIndexByRetentionTimeInMinutes(retentionTimeInMinutes, true);
            if (positionValuePair == null) { return null; }

            VdpScanDescriptor scanDescriptor = positionValuePair.Value as VdpScanDescriptor;  //  valueObject can be null, so casted like this
            if (scanDescriptor == null) return null;

            return scanDescriptor.ScanSerialNumber;
        }

        private VdpScanDescriptor getScanDescByIndex(int index)
        {
            // The index counts from the first pair, including entry 0, which the enumerators skip;
            // a value that is not a descriptor gives null.
            VdpScanDescriptor retVal = this._scannedFunctionsScanIndex.GetScanIndexPositionValuePairs()[index].Value as VdpScanDescriptor;  //  valueObject can be null, so casted like this
            return retVal;
        }
        #endregion

        #region " FirstLastScrapePattern "

        /// <summary>
        /// Passed into spectraScanEnumeratorWithFilterConditionSub, which sets StartScan to the
        /// first scan read and overwrites EndScan with each later one.
        /// </summary>
        public class FirstLastScanDataHolder
        {
            private VdpScanReader startScan;
            private VdpScanReader endScan;
            /// <summary>
            /// Makes the comparison in ConfirmToTurnOffReadSetMS2PrecursorUserSpecifiedValueFlag
            /// happen only on its first call after StartScan is set.
            /// </summary>
            private bool startScan_Once;

            public FirstLastScanDataHolder()
            {
            }

            internal VdpScanReader StartScan { get => startScan; set => startScan = value; }
            internal VdpScanReader EndScan { get => endScan; set => endScan = value; }

            /// <summary>
            /// Iterator, so nothing runs until it is walked. It then yields EndScan exactly once,
            /// after setting its MS2 precursor flag and copying the filter values onto it.
            /// </summary>
            internal IEnumerable<IScanDataProvider> ReadSetMS2PrecursorUserSpecifiedValueWhileEnumerating(IScanDataProvider vdpScanTmp, DataRetrievalFilterConditions filterCondition)
            {
                ((ScanDataProviderAbs)(IScanDataProvider)EndScan).ReadSetMS2PrecursorUserSpecifiedValue = true;
                ApplyFilterConditionValues((ScanDataProviderAbs)(IScanDataProvider)EndScan, filterCondition);
                // The flag is cleared again at most once in the holder's life: on the first call
                // after StartScan is set, and only if vdpScanTmp is not StartScan.
                if (ConfirmToTurnOffReadSetMS2PrecursorUserSpecifiedValueFlag(vdpScanTmp)) { ((ScanDataProviderAbs)(IScanDataProvider)EndScan).ReadSetMS2PrecursorUserSpecifiedValue = false; }

                yield return EndScan;
            }

            private void ApplyFilterConditionValues(ScanDataProviderAbs scan, DataRetrievalFilterConditions filterCondition)
            {
                if (scan == null) { return; }
                // A null filter, a null field or NC polarity leaves the scan's own value in place.
                if (filterCondition != null && filterCondition.Polarity.HasValue && filterCondition.Polarity.Value != VdpPolarity.NC) { scan.Polarity = filterCondition.Polarity; }
                if (filterCondition != null && filterCondition.MsLevel.HasValue) { scan.MsLevel = filterCondition.MsLevel; }
                if (filterCondition != null && filterCondition.PrecursorMz.HasValue) { scan.PrecursorMz = filterCondition.PrecursorMz; }
            }

            private bool ConfirmToTurnOffReadSetMS2PrecursorUserSpecifiedValueFlag(IScanDataProvider vdpScanTmp)
            {
                // If the first call after StartScan is set is made with StartScan itself, it
                // returns false and marks the check done, so no later call can return true.
                if (StartScan == null || startScan_Once) { return false; }
                startScan_Once = true;

                if (StartScan.Equals(vdpScanTmp)) { return false; }
                return true;
            }
        }
        #endregion  //"FirstLastScrapePattern"
    }
}
