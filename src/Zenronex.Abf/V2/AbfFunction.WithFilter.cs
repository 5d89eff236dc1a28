/*
 * Turns the scan index and stored waveform data of a scanned-spectra function into streams of
 * scans, and then into chromatograms. SpectraScanEnumeratorWithFilterCondition works in one of two
 * ways. It either resolves whole m/z ranges and calls itself once per range, or, when given
 * ranges, selects index entries by m/z and retention time and reads scans from a per-range file
 * through a configured action unit. ExtractedIonChromatogramGeneratorWithFilter consumes that
 * stream and sums positive intensities per requested range into one XIC each, then may append a
 * TIC or BPC. Scans dropped as skippable go to an optional FirstLastScanDataHolder instead of
 * being yielded, and the instance flag DoSkipEmptyScans decides in several places whether empty
 * scans become zero points or vanish.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using System.Xml.Serialization ;


using Zenronex.Altevio.RalsaBex ;
using Zenronex.Altevio.RalsaBex.Collections ;

using Zenronex.Analysis.Spectrometry ;
using Zenronex.Abf.CvtV2 ;
using Zenronex.Abf.V2.Collections ;
using Zenronex.Core.Spectrometry.Vdp ;

using Rsb = Zenronex.Altevio.RalsaBex.StringExpression ;

namespace Zenronex.Abf.V2
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0059:値の不必要な代入", Justification = "<保留中>")]
    public partial class AbfFunction
    {
        public partial class FirstLastScanDataHolder
        {
            /// <summary>
            /// Yields up to two providers. First comes the pending first scan, prepared with
            /// isSkippable, ahead of whatever follows. Then comes either currentScanData or, when
            /// that is null, the stored last scan. A null current scan therefore acts as the end
            /// signal that flushes LastScanData.
            /// </summary>
            public IEnumerable<IScanDataProvider> GetTwoAtBestDataProvidersEnumerator ( IScanDataProvider currentScanData, bool isSkippable )
            {
                if ( IsFirstScanDataPending ( currentScanData ) )
                {
                    PrepareScanData ( (ScanDataProviderAbs)FirstScanData, isSkippable ) ;
                    yield return FirstScanData ;
                }

                // A null current scan marks the end of the stream, so the held-back last scan is
                // prepared and emitted and nothing else follows.
                if ( currentScanData == null )
                {
                    if ( LastScanData != null )
                    {
                        PrepareScanData ( (ScanDataProviderAbs)LastScanData, isSkippable ) ;
                        yield return LastScanData ;
                    }
                    yield break ;
                }

                yield return currentScanData ;
                // Runs only when the caller resumes after taking currentScanData, so a held last
                // scan is dropped once a later real scan has been delivered; a caller that stops
                // early leaves it set.
                LastScanData = null ;
            }
        }

        /// <summary>
        /// The mode is chosen by mzRanges. With no ranges, it resolves ranges itself and delegates,
        /// one recursive call per range; with ranges, it reads scans directly. Scans flagged
        /// IsSkippableWhenSuppressZeroIntensity, or empty ones when DoSkipEmptyScans applies, are
        /// handed to flHolder (created on demand) instead of being yielded. Nothing is yielded for
        /// functions that are not scanned spectra.
        /// </summary>
        public IEnumerable<IScanDataProvider> SpectraScanEnumeratorWithFilterCondition ( IDataRetrievalFilterConditions cond = null,
                                                                                         bool                          doAdjustMzAtApex = false,
                                                                                         IList<ValueRange<double>>   mzRanges = null,
                                                                                         FirstLastScanDataHolder        flHolder = null
                                                                                       )
        {
            if ( ! IsScannedSpectraFunction )
            {
                yield break ;
            }

            // Without a condition or ranges, the index must be loaded because the per-range path
            // reads _scannedFunctionsScanIndex. Being an iterator, the exception surfaces on the
            // first MoveNext, not at the call.
            if ( ( cond               == null ) && 
                 ( mzRanges           == null ) && 
                 ( _scannedFunctionsScanIndex == null ) )
            {
                throw new AbfConversionForNotLoadMasterFunctionsIndexException() ;
            }

            if ( ( mzRanges          == null ) || 
                 ( mzRanges.Count == 0 )  )
            {
                var wholeMzRngs             = WholeMzRanges ;
                // Falls back to a single range from 0.0 to 10000.0 when the function reports no
                // whole m/z ranges.
                IList<ValueRange<double>> p = ( wholeMzRngs != null ) ? wholeMzRngs : new ValueRange<double>[] { new ValueRange<double>(0.0, 10000.0) } ;

                switch ( ScanMode )
                {
                    case VdfScanMode.SingleReaction:
                        // MRM scans are read with a copy of cond whose MS1Range is the first whole
                        // range when no condition was given, and otherwise the condition's own
                        // MS1Range.
                        DataRetrievalFilterConditions mrmCond = new DataRetrievalFilterConditions(cond) { MS1Range = ( cond == null ) ? p[0] : cond.MS1Range } ;
                        foreach ( var v in MrmScanEnumeratorWithFilterCondition(mrmCond, doAdjustMzAtApex) )
                        {
                            if ( ( v != null ) && v.IsSkippableWhenSuppressZeroIntensity )
                            {
                                flHolder?.SetWhenNeccesaryAndCreate().SetForeignScanData ( v ) ;

                                continue ;
                            }

                            yield return v ;
                        }
                        break ;
        
        
                    default:
        
                        for ( var n = 0 ; n < p.Count ; n ++ )
                        {                 
                            IDataRetrievalFilterConditions tempCond ;

                            // Without an effective condition, each range gets a fresh condition
                            // widened by 0.5 on both sides; for example, range 100–200 becomes
                            // bounds 99.5–200.5. If no whole ranges are known, cond is passed
                            // through unchanged.
                            if ( ( cond == null ) || ( cond != null && cond.HasNoEffectiveCondition ) )
                            {   
                                if ( wholeMzRngs != null )
                                {
                                    DataRetrievalFilterConditions cnd = new DataRetrievalFilterConditions() ;
                                    cnd.MzLowerBound = (float)p[n].Lo - 0.5f ;
                                    cnd.MzUpperBound = (float)p[n].Hi + 0.5f ;
                                    tempCond         = cnd ;
                                }
                                else
                                {
                                    tempCond         = cond ; // cond == null or cond has no effective condition
                                }
                            }
                            else
                            {
    /// Mz combination
                                tempCond = cond ;
                                // With an effective condition, the same cond object is reused for
                                // every range. The representative-m/z test against p[n] is
                                // attached to it only when AdditionalCondition is empty, so later
                                // iterations find it already set.
                                if ( tempCond != null )
                                {
    /// Mz Slicing
                                    if ( tempCond.AdditionalCondition == null )
                                    {
                                        tempCond.AdditionalCondition = ( sd ) =>
                                        {
                                            return ( p[n].Lo <= sd.RepresentativeMz ) && ( sd.RepresentativeMz <= p[n].Hi ) ;
                                        } ;
                                    }
                                }

                                if ( tempCond == null )
                                {
                                    DataRetrievalFilterConditions cnd = new DataRetrievalFilterConditions() ;
                                    cnd.MzLowerBound = (float)p[n].Lo - 0.5f ;
                                    cnd.MzUpperBound = (float)p[n].Hi + 0.5f ;
                                    tempCond         = cnd ;
                                }
                            }

                            // Recursive call with the single range p[n] and without holder, so it
                            // goes through the per-range code below rather than this branch.
                            foreach ( var v in SpectraScanEnumeratorWithFilterCondition(tempCond, doAdjustMzAtApex, new ValueRange<double>[] { p[n] }) )
                            {                    
                                // Skippable scans from the recursive call are routed to the holder
                                // here, since the inner call was given none.
                                if ( ( v != null ) && v.IsSkippableWhenSuppressZeroIntensity )
                                {
                                    flHolder?.SetWhenNeccesaryAndCreate().SetForeignScanData ( v ) ;

                                    continue ;
                                }

                                yield return v ;
                            }
                        }        
                        break ;
                }
                
                yield break ;
            }


            // Each range is handled on its own, so an index entry inside two overlapping ranges is
            // read once for each.
            foreach ( var mzRng in mzRanges )
            {
                // Index entries are chosen by WLocation falling inside the range, both bounds
                // inclusive.
                var csIndex = _scannedFunctionsScanIndex
                             .Where ( vp => ( mzRng.Lo <= vp.WLocation && vp.WLocation <= mzRng.Hi ) )
                             .ToArray() ;

                if ( ( cond != null ) && ( ! cond.HasNoEffectiveCondition ) )
                {
    /// Retention Time Slicing
                    if ( cond.IsValidRt )
                    {
                        // A null RT bound leaves that side open; for example, RtLowerBound null
                        // and RtUpperBound 5.0 keeps entries with PLocation up to 5.0. This
                        // slicing applies only to effective conditions with a valid RT.
                        csIndex = csIndex.Where ( vp => ( ( ( cond.RtLowerBound == null ) || ( (double)cond.RtLowerBound <= vp.PLocation ) ) && 
                                                          ( ( cond.RtUpperBound == null ) || ( vp.PLocation <= (double)cond.RtUpperBound ) ) ) 
                                ).ToArray() ;
                    }
                }
                
                // Ranges with no matching entries are skipped before any file is requested.
                if ( ! csIndex.Any() )
                {
                    continue ;
                }

                var fileForTotalWaveform = ExportedData.GetScanDataCollectionBinaryFileForTotalWaveForm ( Id, 
                                                                                                          mzRng.Lo, mzRng.Hi, 
                                                                                                          ScanDataType.Centroid 
                                                                                                          ) ; 
                
                // The action unit tells the retriever how to build peaks and providers: positions
                // are multiplied by 60, and wavelength and intensity are read as they are. The
                // three variants below differ only in the peak check, the provider type and the
                // updater.
                Func<ActionUnit<ClvQuantPeak,ScanDataProviderAbs>> actionUnitRetriever ;
                
                
                // With no condition, every peak is accepted and no conversion parameters are
                // applied.
                if ( cond == null )
                {
                    actionUnitRetriever = 
                        (  ) => new ActionUnit<ClvQuantPeak,ScanDataProviderAbs>() 
                                { 
                                    GetPeak                = ( () => new ClvQuantPeak() ),
                                    PositionGetter         = ( ( p ) => { return p.Position * 60 ; } ),
                                    WavelengthGetter       = ( ( p ) => { return p.Wavelength   ; } ),
                                    IntensityGetter        = ( ( p ) => { return (double?)( p.Intensity ) ; } ),
                                    IsValidPeakChecker     = null,
                                    GetScanDataProviderAbs = () => new ScanDataProviderForClvRecord(),
                                    Updater                = null
                                };
                }
                else if ( Rsb.IsOnNetMasterFunction(Id) )
                {
                    // For on-net master functions, a peak must have a non-negative scaled position
                    // and a wavelength inside the current range. Providers are on-net centroid
                    // ones, and SetConversionParam applies the condition's IonSpecificity.
                    actionUnitRetriever = 
                        (   ) => new ActionUnit<ClvQuantPeak,ScanDataProviderAbs>() 
                                    { 
                                        GetPeak                = ( () => new ClvQuantPeak() ),
                                        PositionGetter         = ( ( p ) => { return p.Position * 60 ; } ),
                                        WavelengthGetter       = ( ( p ) => { return p.Wavelength   ; } ),
                                        IntensityGetter        = ( ( p ) => { return (double?)( p.Intensity ) ; } ),
                                        IsValidPeakChecker     = ( ( p ) => { return ( 0.0 <= p.Position * 60 ) && 
                                                                                     ( mzRng.Lo <= p.Wavelength ) && 
                                                                                     ( p.Wavelength <= mzRng.Hi ) ; } ),
                                        GetScanDataProviderAbs = () => new ScanDataProviderForOnNetDetectionCentroid(),
                                        Updater                = ( (p) => { return SetConversionParam ( p, cond.IonSpecificity ) ; } )
                                    } ;
                }
                else //Not OnNet Master Function
                {
                    // Other functions with a condition use the same peak check and updater as the
                    // on-net case, but build ScanDataProviderForClvRecord providers.
                    actionUnitRetriever = 
                        (  ) => new ActionUnit<ClvQuantPeak,ScanDataProviderAbs>() 
                                { 
                                    GetPeak                = ( () => new ClvQuantPeak() ),
                                    PositionGetter         = ( ( p ) => { return p.Position * 60 ; } ),
                                    WavelengthGetter       = ( ( p ) => { return p.Wavelength   ; } ),
                                    IntensityGetter        = ( ( p ) => { return (double?)( p.Intensity ) ; } ),
                                    IsValidPeakChecker     = ( ( p ) => { return ( 0.0 <= p.Position * 60 ) && 
                                                                                 ( mzRng.Lo <= p.Wavelength ) && 
                                                                                 ( p.Wavelength <= mzRng.Hi ) ; } ),
                                    GetScanDataProviderAbs = () => new ScanDataProviderForClvRecord(),
                                    Updater                = ( (p) => { return SetConversionParam ( p, cond.IonSpecificity ) ; } )
                                } ;
                }
            
                // A fresh action unit is built per range, so its lambdas capture that range's
                // mzRng.
                foreach ( var sdp in _scanDataProviderRetriever<ClvQuantPeak,ScanDataProviderAbs>
                                     ( fileForTotalWaveform, 
                                       csIndex, 
                                       actionUnitRetriever() ) )
                {
                    // Runs before the scan is handed out, so callers that read sdp during the
                    // yield see it already adjusted.
                    if ( doAdjustMzAtApex )
                    {
                        // The first of all requested ranges containing the base-peak-based centre
                        // wins, not necessarily the range being read; if none contains it, the
                        // current range is used. Example: with ranges 100–110 and 105–115, a
                        // centre of 107 and the second range being read, 100–110 is applied.
                        var applicableMzRng = mzRanges.FirstOrDefault ( mr => ( mr.Lo <= sdp.BasePeakBasedRepresentativeMzCenter ) && 
                                                                              ( sdp.BasePeakBasedRepresentativeMzCenter <= mr.Hi ) 
                                                                      ) ?? mzRng ;
                        
                        // On-net providers have their peak list cut to the chosen range, while
                        // others recompute their representative m/z within it.
                        if ( sdp.IsOnNetSdpImpl )
                        {
                            sdp.SpectrumPeaksCollection = sdp.SpectrumPeaksCollection 
                                                              .Where ( p => ( applicableMzRng.Lo <= p.X ) && 
                                                                            ( p.X <= applicableMzRng.Hi ) 
                                                              ).ToList() ;
                        }
                        else
                        {
                            sdp.UpdateScanRepresentativeMz ( (float)applicableMzRng.Lo, (float)applicableMzRng.Hi ) ;
                        }
                    }

                    // Only with a condition are empty scans held back and yielded scans explicitly
                    // marked as not skippable; without one, every scan passes through as
                    // retrieved.
                    if ( ( sdp != null ) && ! ( cond is null ) )
                    {
                        // An empty scan is dropped only when DoSkipEmptyScans is set, and it still
                        // reaches flHolder when one is supplied.
                        if ( ( sdp.SpectrumPeaksCollection.Count() == 0 ) && 
                             ( DoSkipEmptyScans                        == true ) )
                        {
                            flHolder?.SetWhenNeccesaryAndCreate().SetForeignScanData ( sdp ) ;
                            continue ;
                        }

                        sdp.IsSkippableWhenSuppressZeroIntensity = false ;
                        yield return sdp ;
                    }
                    else
                    {
                        yield return sdp ;
                    }
                }
            }
        }
    
    #region Generator

        /// <summary>
        /// Yields one XIC per requested m/z range, then possibly a TIC or BPC chosen by
        /// targetMolecularIonName. Nothing is yielded for functions that are not scanned spectra.
        /// Because this is an iterator, the exception and the write to filterConditions.RtMzRanges
        /// happen only during enumeration.
        /// </summary>
        public IEnumerable<ChromatogramWithExtraInfo> ExtractedIonChromatogramGeneratorWithFilter ( IList<ValueRange<double>>                        mzRanges, 
                                                                                                    string                                           targetMolecularIonName,
                                                                                                    DataRetrievalFilterConditions                    filterConditions, 
                                                                                                    Func<ValueRange<double>,IScanDataProvider,bool>  scanSelectorForMzRange,
                                                                                                    Action<IScanDataProvider>                        scanDataUpdater, 
                                                                                                    bool                                             doAdjustRepMzInDataGrid, 
                                                                                                    bool                                             doSkipEmptyScans, 
                                                                                                    bool                                             throwExceptionWhenNoDataIsFound )
    {
        if ( IsScannedSpectraFunction )
        {
            if ( ! ( mzRanges is null || ( mzRanges.Count <= 0 ) ) )
            {
                // Folds all ranges together with MergeWith; the result serves below as the outer
                // Lo/Hi window for peaks.
                var mzSelection = mzRanges.Aggregate ( (v1,v2) => v1.MergeWith ( v2 ) ) ;

                // The scan condition is a copy with its m/z bounds cleared, so scans are selected
                // by the range list rather than by a single m/z window.
                var scanDataCondition = new DataRetrievalFilterConditions ( filterConditions )
                                        {
                                            MzLowerBound = null,
                                            MzUpperBound = null
                                        } ;

                // RtMzRanges is written to the caller's filterConditions object, after the copy
                // above was taken.
                if ( filterConditions is not null )
                {
                    filterConditions.RtMzRanges = RtMzRanges ( mzRanges, 
                                                               filterConditions.RtLowerBound, 
                                                               filterConditions.RtUpperBound 
                                                             ) ;
                }
                
                // A holder for skipped scans exists only when empty scans are dropped and missing
                // data should not raise; otherwise the enumerator discards skipped scans.
                var fullInfoFlHolder = ( doSkipEmptyScans && ( ! throwExceptionWhenNoDataIsFound ) ) ? new FirstLastScanDataHolder() : null ;

                // Because mzRanges is non-empty here, the enumerator takes its per-range path, and
                // false leaves representative m/z unadjusted.
                var dataSources      = SpectraScanEnumeratorWithFilterCondition ( scanDataCondition, 
                                                                                  false,
                                                                                  mzRanges,
                                                                                  fullInfoFlHolder
                                                                                ) ;

                // One selection per range, in input order, named by its ToString; a null
                // scanSelectorForMzRange accepts every scan.
                var dsWthFilters     = mzRanges.SelectMany ( mr => new [] {
                                                                             ( MzRng  : mr, 
                                                                               Name   : mr.ToString(), 
                                                                               Filter : (Func<IScanDataProvider,bool>)( sdp => scanSelectorForMzRange?.Invoke ( mr, sdp ) ?? true ) )
                                                                          } )
                                               .ToList() ;

                // Slot i of both arrays belongs to selection i. A list stays null until some scan
                // contributes to it, which later produces a placeholder chromatogram.
                var listSepBySelection    = new List<SelectedScanPeak>[dsWthFilters.Count] ;
                var polaritiesOnSelection = new VdpPolarity[dsWthFilters.Count] ;

                bool hasDatum = false ;
                foreach ( var sdp in dataSources )
                {
                    // A deferred query, so the filters run again each time selections is
                    // enumerated below, which can be more than once per scan.
                    var selections       = dsWthFilters.Select ( (v,c) => ( v.MzRng, Index : c, v.Filter ) )
                                                       .Where ( v => v.Filter ( sdp ) ) ;

                    // Only peaks with positive intensity count, and a null peak collection is
                    // treated as empty.
                    var listSelectedAsMz = sdp.SpectrumPeaksCollection?
                                              .Where ( p => ( 0 < p.Intensity ) )
                                              .ToList() ?? new List<SpectrumPeak>() ;
                    
                    if ( 0 < listSelectedAsMz.Count )
                    {
                        var dssfFront      = selections.Select ( v => new SelectionAccumulator ( v ) ) 
                                                       .ToList() ;

                        // The break relies on peaks being in ascending Mz order: the first peak
                        // above mzSelection.Hi ends the loop. Bounds are tested on Mz, while
                        // accumulators receive X.
                        foreach ( var p in listSelectedAsMz )
                        {
                            if ( p.Mz < mzSelection.Lo )
                                continue ;
                            
                            if ( mzSelection.Hi < p.Mz )
                                break ;

                            // Every accumulator sees each peak and keeps only those inside its own
                            // range.
                            dssfFront.ApplyForEach ( v => v.Update ( p.X, p.Intensity ) ) ;
                        }

                        // Every selected range gets one point for this scan, even when no peak
                        // fell in it; that point then has intensity 0 and a null m/z.
                        dssfFront.ApplyForEach ( v => ( listSepBySelection[v.Index] ??= new List<SelectedScanPeak>() )
                                                      .Add ( new SelectedScanPeak ( sdp, v.Intensity, v.RepresentativeMz ) ) ) ;
                    }
                    else // empty scan has been detected
                    {
                        // Empty scans add zero points to every selected range unless the instance
                        // DoSkipEmptyScans is set; the doSkipEmptyScans parameter only affects the
                        // holder.
                        if ( DoSkipEmptyScans == false )
                        {
                            selections.ApplyForEach ( v => ( listSepBySelection[v.Index] ??= new List<SelectedScanPeak>() )
                                                           .Add ( new SelectedScanPeak ( sdp, 0.0f, null ) ) ) ;
                        }
                    }

                    // A later scan overwrites the polarity stored for a selection, and selections
                    // never given one keep the enum's default value.
                    if ( sdp.Polarity is not null )
                    {
                        selections.ApplyForEach ( sq => polaritiesOnSelection[sq.Index] = (VdpPolarity)sdp.Polarity ) ;    
                    }

                    // Called for every scan, including empty ones, after its points are recorded.
                    scanDataUpdater?.Invoke ( sdp ) ;
                    hasDatum = true ;
                }

                // hasDatum counts scans, not peaks, so a stream of only empty scans does not
                // raise.
                if ( throwExceptionWhenNoDataIsFound && ! hasDatum )
                {
                    throw new AbfConversionException ( "data not retrived for " + filterConditions?.ToStringAsSimCondition() + " when calling ExtractedIonChromatogramGeneratorWithFilter" ) ;
                }

                for ( var chosenSelection = 0; chosenSelection < dsWthFilters.Count; ++ chosenSelection )
                {
                    // A selection that received no points still yields a chromatogram, holding one
                    // default peak.
                    if ( listSepBySelection[chosenSelection] == null )
                    {
                        yield return new ChromatogramWithExtraInfo(
                                         new ChromatogramPeakFromScan[1] { new ChromatogramPeakFromScan() },
                                         VdpChromatogramTypes.XIC, 
                                         dsWthFilters[chosenSelection].MzRng,
                                         dsWthFilters[chosenSelection].Name,
                                         polaritiesOnSelection[chosenSelection] 
                                     ) ;
                        continue ;
                    }
                    // Points are mapped lazily from the list, and m/z is carried only when
                    // doAdjustRepMzInDataGrid is set.
                    yield return new ChromatogramWithExtraInfo ( 
                                     listSepBySelection[chosenSelection].Select ( p => new ChromatogramPeakFromScan ( p.RetentionTime, 
                                                                                                                      p.Intensity, 
                                                                                                                      p.ScanNumber, 
                                                                                                                      doAdjustRepMzInDataGrid ? p.Mz : (float?)null 
                                                                                                                    )
                                     ),
                                     VdpChromatogramTypes.XIC, 
                                     dsWthFilters[chosenSelection].MzRng,
                                     dsWthFilters[chosenSelection].Name,
                                     polaritiesOnSelection[chosenSelection]
                                 ) ;
                }

                listSepBySelection    = null ;
                dsWthFilters          = null ;
            }
            
            // Runs after any XICs, and also when mzRanges was null or empty; at most one of TIC or
            // BPC is produced, chosen by targetMolecularIonName.
            if ( ( ( filterConditions == null ) || filterConditions.HasNoEffectiveCondition ) )
            {
                if ( targetMolecularIonName.IsTIC() )
                {
                    // Without an effective condition, the TIC is built straight from the index,
                    // leaving out its first entry, with PLocation as the time and WLocation as the
                    // value; the BPC below uses SValue as the value instead.
                    yield return new ChromatogramWithExtraInfo ( 
                                     _scannedFunctionsScanIndex.Skip(1)
                                      .Select(p=>new ChromatogramPeakFromScan(p.PLocation,p.WLocation)),
                                     VdpChromatogramTypes.TIC, null, null, VdpPolarity.NC ) ;
                    yield break ;
                }

                if ( targetMolecularIonName.IsBPC() )
                {
                    yield return new ChromatogramWithExtraInfo ( 
                                     _scannedFunctionsScanIndex.Skip(1)
                                      .Select(p=>new ChromatogramPeakFromScan(p.PLocation,p.SValue)), 
                                     VdpChromatogramTypes.BPC, null, null, VdpPolarity.NC ) ;
                    yield break ;
                }
            }
            else
            {
                if ( targetMolecularIonName.IsTIC() )
                {
                    // With a condition, scans are read and converted, and when DoSkipEmptyScans is
                    // set, zero-intensity points are also removed through SuppressZeroIntensity.
                    var ppp = ConvertScanDataCollectionToTIC ( SpectraScanEnumeratorWithFilterCondition ( filterConditions ) ) ;
                    yield return ( new ChromatogramWithExtraInfo ( DoSkipEmptyScans ? ( ppp.SuppressZeroIntensity() ) : ( ppp ) , VdpChromatogramTypes.TIC, null, null, VdpPolarity.NC ) ) ;
                    yield break ;
                }
                if ( targetMolecularIonName.IsBPC() )
                {
                    var xxx = ConvertScanDataCollectionToBPC ( SpectraScanEnumeratorWithFilterCondition ( filterConditions ) ) ;
                    yield return ( new ChromatogramWithExtraInfo ( DoSkipEmptyScans ? ( xxx.SuppressZeroIntensity() ) : ( xxx ), VdpChromatogramTypes.BPC, null, null, VdpPolarity.NC ) ) ;
                    yield break ;
                }
            }
        }
    }
        
    #endregion

    #region HereAccessor

        /// <summary>
        /// Each index entry inside the overall m/z window becomes an RT window of PValue plus or
        /// minus interval4RetentionTimeAsMonitoringTarget, and overlapping windows are joined; from
        /// and upto serve only as a fallback. Example: an interval of 0.5 and PValues 2.0 and 2.8
        /// give windows 1.5–2.5 and 2.3–3.3, which combine to 1.5–3.3.
        /// </summary>
        private IList<ValueRange<double>> RtMzRanges ( IList<ValueRange<double>> mzRanges, double? from = null, double? upto = null ) 
        {
            // The window test uses the lowest Lo and the highest Hi of the ranges.
            // Example: ranges 100–101 and 200–201 take index entries with 100 <= WValue <= 201.
            var retTimeList = from rt in _scannedFunctionsScanIndex
                              where
                                  ( (double)( mzRanges.Min ( r => r.Lo ) ) <= rt.WValue ) &&
                                  ( rt.WValue <= (double)( mzRanges.Max ( r => r.Hi ) ) ) 
                              select
                                  new ValueRange<double> (rt.PValue - interval4RetentionTimeAsMonitoringTarget, rt.PValue + interval4RetentionTimeAsMonitoringTarget) ;

            // When no entry matches, the result is a one-element array whose single entry is null,
            // not an empty list.
            if ( ! retTimeList.Any() )
            {
                return new ValueRange<double>[1] ;
            }
        
            // The query is deferred, so it scans the index again here after Any.
            var combined = CombineOverlappedRanges ( retTimeList ).ToList() ;
            
            if ( combined.Count == 0 )
            {
                // The fallback window runs from "from" (default 0.0) to upto (default
                // double.MaxValue).
                return new ValueRange<double> [] { new ValueRange<double> ( from ?? 0.0, upto ?? double.MaxValue ) } ;
            }

            return combined ;        
        }

        /// <summary>
        /// Sweeps the ranges sorted by Lo, joining each one whose Lo is not above the running Hi,
        /// so touching ranges are joined too; the joined range takes the newcomer's Hi. Example:
        /// 1–5, 3–8 and 10–12 give 1–8 and 10–12.
        /// </summary>
        private static IEnumerable<ValueRange<double>> CombineOverlappedRanges ( IEnumerable<ValueRange<double>> ranges )
        {
            ValueRange<double> merged = null ;

            foreach ( var rng in ranges.OrderBy ( r => (double)r.Lo ) )
            {
                if ( merged != null )
                {
                    if ( rng.Lo <= merged.Hi )
                    {
                        merged = new ValueRange<double> ( merged.Lo, rng.Hi ) ;
                        continue ;
                    }

                    yield return merged ;
                    // A new range is built from the input, so yielded ranges are new objects
                    // rather than the input instances.
                    merged = new ValueRange<double> ( (IValueRange)rng ) ;
                    continue ;
                }

                merged = new ValueRange<double> ( (IValueRange)rng ) ;
            }

            // Emits the last open range; empty input yields nothing.
            if ( merged != null )
            {
                yield return merged ;
            }
        }

    #endregion


    #region Multinomials

        /// <summary>
        /// One point per scan: the summed intensity at the scan's retention time and number. An
        /// empty scan gives a zero point unless DoSkipEmptyScans is set.
        /// </summary>
        private IEnumerable<ChromatogramPeakFromScan> ConvertScanDataCollectionToTIC ( IEnumerable<IScanDataProvider> scans ) 
        {
            foreach ( var scan in scans )
            {
                if ( 0 < scan.SpectrumPeaksCollection.Count() )
                {
                    yield return new ChromatogramPeakFromScan ( scan.RetentionTime, scan.SpectrumPeaksCollection.Sum(p=>p.Intensity), scan.ScanNumber ) ;
                    continue ;
                }
                if ( DoSkipEmptyScans )
                    continue ;

                yield return new ChromatogramPeakFromScan ( scan.RetentionTime, 0.0f, scan.ScanNumber ) ;
            }
            yield break ;
        }

        /// <summary>
        /// The base peak is the first peak with the highest intensity, since the strict comparison
        /// keeps earlier ties, and its X is recorded. If every intensity is zero or less, the point
        /// has intensity 0 and position 0.
        /// </summary>
        private IEnumerable<ChromatogramPeakFromScan> ConvertScanDataCollectionToBPC ( IEnumerable<IScanDataProvider> scans ) 
        {
            foreach ( var scan in scans )
            {
                if ( 0 < scan.SpectrumPeaksCollection.Count() )
                {
                    float max  = 0.0f ;
                    float mPos = 0.0f ;
                    foreach ( var p in scan.SpectrumPeaksCollection )
                    {
                        if ( max < p.Intensity )
                        {
                            max  = p.Intensity ;
                            mPos = p.X ;
                        }
                    }

                    yield return new ChromatogramPeakFromScan ( scan.RetentionTime, max, scan.ScanNumber, mPos ) ;
                    continue ;
                }
                if ( DoSkipEmptyScans )
                    continue ;

                yield return new ChromatogramPeakFromScan ( scan.RetentionTime, 0.0f, scan.ScanNumber ) ;
            }
            yield break ;
        }

    #endregion

    #region SelectionHelpers

        /// <summary>
        /// Accumulates one selection's share of a single scan: the sum of in-range intensities and
        /// the m/z of the strongest in-range peak. A fresh instance is created per scan and
        /// selection.
        /// </summary>
        private class SelectionAccumulator
        {
            /// <summary>
            /// Starts at 0, so only a positive intensity can set RepresentativeMz, which stays null
            /// until then.
            /// </summary>
            private float _maxIntensity ;

            public SelectionAccumulator ( (ValueRange<double> MzRng, int Index, Func<IScanDataProvider,bool> Filter) selection )
            {
                MzRng = selection.MzRng ;
                Index = selection.Index ;
            }

            public ValueRange<double> MzRng            { get ; }
            public int                Index            { get ; }
            public float              Intensity        { get ; private set ; }
            public float?             RepresentativeMz { get ; private set ; }

            /// <summary>
            /// Bounds are inclusive. Example with range 100–101: peaks (100.2, 50), (100.7, 80) and
            /// (101.5, 90) give Intensity 130 and RepresentativeMz 100.7, since the third peak lies
            /// outside.
            /// </summary>
            public void Update ( float mz, float intensity )
            {
                if ( ( mz < MzRng.Lo ) || ( MzRng.Hi < mz ) )
                {
                    return ;
                }

                Intensity += intensity ;

                if ( _maxIntensity < intensity )
                {
                    _maxIntensity    = intensity ;
                    RepresentativeMz = mz ;
                }
            }
        }

        /// <summary>
        /// Captures a scan's retention time and number together with the value for one selection;
        /// Mz is null for points from empty scans or ranges with no peak.
        /// </summary>
        private class SelectedScanPeak
        {
            public SelectedScanPeak ( IScanDataProvider scan, float intensity, float? mz )
            {
                RetentionTime = scan.RetentionTime ;
                ScanNumber    = scan.ScanNumber ;
                Intensity     = intensity ;
                Mz            = mz ;
            }

            public float  RetentionTime { get ; }
            public uint   ScanNumber    { get ; }
            public float  Intensity     { get ; }
            public float? Mz            { get ; }
        }

    #endregion
    }
}
