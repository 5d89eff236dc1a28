/*
 * Turns LabSolutions mass spectra and mass chromatograms into scans written through the ALROLIA
 * chart objects. WriteSpectrumRecord maps one spectrum onto one scan. The other methods collect
 * chromatograms for SIM/MRM events, event groups, identified peaks and compound table entries, and
 * hand them to GenerateScans or WriteCompoundScans. A scan-number offset passed by reference is
 * shared by all of these calls, so scan numbers keep counting up across every chromatogram
 * written. The list of chromatogram requests is built once and cached in ChromRequests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;

#pragma warning disable 1591
internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    #region DataSet

    /// <summary>
    /// Writes one spectrum as a new scan and returns false only when it is skipped as an MS2 scan
    /// under the omit option. The chart is created through getChromatogramFunc on the first written
    /// record and handed back through the ref parameter, so later calls reuse it.
    /// </summary>
    private bool WriteSpectrumRecord(
        MassSpectrumObject data,
        ref ChartSource chromatogram,
        ref uint scanNoOffset,
        Func<ChartSource> getChromatogramFunc,
        MassEventInfo massEvent,
        int delayTime)
    {
        // Acquisition modes not listed below leave msLevel null, so no MS level is written and the
        // MS2 skip test below cannot match them.
        ushort? msLevel = null;
        switch (data.AnalysisMode)
        {
            case AcqModes.Scan:
            case AcqModes.Q1Scan:
            case AcqModes.Q3Scan:
            case AcqModes.Q1Sim:
            case AcqModes.Q3Sim:
            case AcqModes.MsScan:
            case AcqModes.Ms1:
                msLevel = 1;
                break;
            case AcqModes.Product:
            case AcqModes.Precursor:
            case AcqModes.NeutralGainScan:
            case AcqModes.Ms2:
                msLevel = 2;
                break;
            case AcqModes.Mrm:
            case AcqModes.MrmScan:
                msLevel = 2;
                break;
        }

        // Skip MS2 scans when they are to be omitted
        if (IsOmitMs2Scans() && msLevel == 2)
            return false;

        // If every record so far was skipped, chromatogram is still null at this point, and it is
        // created only now.
        if (chromatogram == null)
            chromatogram = getChromatogramFunc();

        // Pre-increment: with scanNoOffset 0 the scan gets number 1 and the offset is left at 1,
        // the last number used.
        var scan = chromatogram.AppendBlankScan(++scanNoOffset);

        scan.SetScanNoPointer();
        scan.SetIonPolarPointer(ChromatogramHelper.ToAlroliaPolarity(data.Polarity));
        if (msLevel != null)
            scan.SetMsLevelPointer(new ushort?(msLevel.Value));
        scan.SetRawScanNo(data.ScanNo);
        // The MS1 delay time (0 unless the compound table is considered) is added to the raw
        // retention time before conversion.
        scan.SetTimeMinPointer(new double?(ConvertTimeTo(data.RetentionTime + delayTime)));
        var analysisMode = data.AnalysisMode;
        // The level is read back from the scan rather than from msLevel, so the test below uses
        // what was actually stored.
        var storedMsLevel = scan.GetMsLevel();
        // Precursor and collision details are written only when the stored MS level is above 1.
        if (storedMsLevel > 1)
        {
            scan.SetCollisionEnergyPointer(new double?(data.CollisionEnergy));
            var source = data.PrecursorMzList.Where(a => a > 0).ToList();
            // SIM modes get no precursor m/z. A positive AcqModeMz takes priority over the
            // precursor list, and non-positive entries in the list are ignored.
            if (!ChromatogramHelper.IsSim(analysisMode))
                if (data.AcqModeMz > 0)
                    scan.SetPrecursorMzPointer(new double?(ScaleTenThousandths(data.AcqModeMz)));
                else if (source.Count > 0)
                    if (source.Count == 1)
                    {
                        scan.SetPrecursorMzPointer(new double?(ScaleTenThousandths(source[0])));
                    }
                    else
                    {
                        // Example: filtered list [5000, 6000] gives precursor
                        // ScaleTenThousandths(5000) and a range from the scaled minimum 5000 to
                        // the scaled maximum 6000.
                        var alroliaValueRange = new AlroliaValueRange<int>(source);
                        scan.SetPrecursorMzPointer(new double?(ScaleTenThousandths(source[0])));
                        scan.SetPrecursorMzRangePointer(new AlroliaValueRange<double>
                            (ScaleTenThousandths(alroliaValueRange.Min), ScaleTenThousandths(alroliaValueRange.Max)));
                    }
        }

        // Extra metadata comes from the mass event's mode, not the spectrum's. Modes other than
        // the three below add nothing here.
        if (massEvent != null)
        {
            switch (massEvent.AnalysisMode)
            {
                case AcqModes.Product:
                    scan.UpdateMetadata("acqMode", "ProductIonScan");
                    scan.UpdateMetadata("increment",
                        (double)ScaleTenThousandths(massEvent.AcqModeMz));
                    scan.UpdateMetadata("retentionTimePeriod",
                        (ScaleTenThousandths(massEvent.AcqModeMz),
                            ScaleTenThousandths(massEvent.AcqModeMz)));
                    scan.UpdateMetadata("loss",
                        (ScaleTenThousandths(massEvent.StartMz),
                            ScaleTenThousandths(massEvent.EndMz)));
                    break;
                case AcqModes.Precursor:
                    scan.UpdateMetadata("acqMode", "Sim");
                    scan.UpdateMetadata("increment",
                        (double)ScaleTenThousandths(massEvent.AcqModeMz));
                    scan.UpdateMetadata("retentionTimePeriod",
                        (ScaleTenThousandths(massEvent.StartMz),
                            ScaleTenThousandths(massEvent.EndMz)));
                    scan.UpdateMetadata("loss",
                        (ScaleTenThousandths(massEvent.AcqModeMz),
                            ScaleTenThousandths(massEvent.AcqModeMz)));
                    break;
                // The sign of AcqModeMz picks the scan type. A negative value is negated, so the
                // increment is always written as a positive number.
                case AcqModes.NeutralGainScan:
                    if (massEvent.AcqModeMz < 0)
                    {
                        scan.UpdateMetadata("acqMode", "NeutralLossScan");
                        scan.UpdateMetadata("increment",
                            (double)-ScaleTenThousandths(massEvent.AcqModeMz));
                    }
                    else
                    {
                        scan.UpdateMetadata("acqMode", "PrecursorIonScan");
                        scan.UpdateMetadata("increment",
                            (double)ScaleTenThousandths(massEvent.AcqModeMz));
                    }

                    scan.UpdateMetadata("retentionTimePeriod",
                        (ScaleTenThousandths(massEvent.StartMz),
                            ScaleTenThousandths(massEvent.EndMz)));
                    // Each bound is shifted by the scaled AcqModeMz. Example: scaled start 100,
                    // end 500 and AcqModeMz -18 give increment 18 and loss (118, 518).
                    scan.UpdateMetadata("loss",
                        (ScaleTenThousandths(massEvent.StartMz) -
                         ScaleTenThousandths(massEvent.AcqModeMz),
                            ScaleTenThousandths(massEvent.EndMz) -
                            ScaleTenThousandths(massEvent.AcqModeMz)));
                    break;
            }
        }

        // Profile presence is recorded from the data even when IsKeepProfile is off and the
        // profile points are not written.
        scan.SetHasProfile(new bool?(data.ProfileList != null && data.ProfileList.Count > 0));

        scan.UpdateMetadata("scanEventNo", (int)data.EventNo);
        // Peaks are declared, then added, then fixed. When there are no centroids, empty arrays
        // are added, so the scan still gets a peak list.
        scan.DeclarePeaks();

        if (data.CentroidList != null && data.CentroidList.Count > 0)
        {
            var array1 = data.CentroidList.Select(a => a.mx).ToArray();
            var array2 = data.CentroidList.Select(a => a.my).ToArray();
            scan.AddPeaks(array1, array2, false);
        }
        else
            scan.AddPeaks(new double[0], new double[0], false);

        if (IsKeepProfile() && data.ProfileList != null && data.ProfileList.Count > 0)
        {
            var array3 = data.ProfileList.Select(a => a.mx).ToArray();
            var array4 = data.ProfileList.Select(a => a.my).ToArray();
            scan.SetProfilePeaks(array3, array4);
        }

        scan.FixPeaks();

        return true;
    }

    /// <summary>
    /// Returns 0 when EventInfos is null, otherwise the number of events that pass IsSimEvent.
    /// </summary>
    private int CountEvents()
    {
        var eventInfos = EventInfos;
        if (eventInfos == null)
            return 0;
        return eventInfos.Count(IsSimEvent);
    }

    private void AddEventChromatograms(ref int scanNoOffset)
    {
        if (EventInfos == null || EventInfos.Count < 1)
            return;
        foreach (var simmassEvent in EventInfos)
        {
            // With a SIM target only events that normalise to Sim pass, and with an SRM target
            // only those that normalise to Mrm. Any other target lets every event through.
            if ((GetConvertTarget() != AlroliaQuanAnalysisTypes.SIM ||
                 ChromatogramHelper.NormalizeAcqMode(simmassEvent.AnalysisMode, false) == AcqModes.Sim) &&
                (GetConvertTarget() != AlroliaQuanAnalysisTypes.SRM ||
                 ChromatogramHelper.NormalizeAcqMode(simmassEvent.AnalysisMode, false) == AcqModes.Mrm))
            {
                // The transition built from the event is the key used to look up its stored
                // chromatogram. Events with no stored chromatogram are skipped.
                var massEvent = new MzTransition
                {
                    Segment = simmassEvent.Segment,
                    Event = simmassEvent.Event,
                    Channel = simmassEvent.Channel,
                    StartMass = simmassEvent.StartMz,
                    EndMass = -simmassEvent.EndMz
                };
                MassChromatogramObject chromatogram;
                if (TryGetEventChromatogram(out chromatogram, massEvent))
                    WriteEventChromatogram(chromatogram, simmassEvent, ref scanNoOffset);
            }
        }
    }

    private void WriteAllChromatograms(ref int scanNoOffset)
    {
        // Requests are ordered by compound table IdNo. Requests without a compound table go last
        // through int.MaxValue. Ties keep the cached list order through the entry index.
        var requests = GetCachedItems()
            .Select(DelegateCache.Instance.IndexedEntry)
            .OrderBy(a => a.GetValue().GetCompoundTable()?.IdNo ?? int.MaxValue)
            .ThenBy(DelegateCache.Instance.GetEntryIndex)
            .Select(a => a.GetValue());
        foreach (var request in requests)
        {
            // Three request kinds are handled: an event group is averaged into one chromatogram,
            // and identified peaks and plain items are written from their own event chromatogram.
            if (request is EventGroup eventGroup)
            {
                var lookup = new ChromatogramLookup();
                lookup.owner = this;
                lookup.eventInfo = null;
                var chromatograms = eventGroup.GetEventInfos()
                    .Select(lookup.TryGetChromatogram)
                    .Where(a => a != null);
                // Polarity and acquisition mode of the whole group are taken from the first event
                // whose chromatogram was found.
                var results = chromatograms.First();
                var polarity = results.Polarity;
                var analysisMode = results.AnalysisMode;
                var points = BuildAveragedChromatogram(chromatograms);
                WriteGroupChromatogram(eventGroup, polarity, analysisMode, points, ref scanNoOffset);
            }
            else if (request is IdentifiedPeak identifiedPeak)
            {
                var transition = ChromatogramHelper.ToTransition(identifiedPeak.GetEventInfo());
                MassChromatogramObject results = null;
                if (TryGetEventChromatogram(out results, transition))
                    WriteTransitionChromatogram(identifiedPeak, results, ref scanNoOffset);
            }
            else if (request is ChromatogramItem chromatogramItem)
            {
                var transition = ChromatogramHelper.ToTransition(chromatogramItem.GetEventInfo());
                MassChromatogramObject results;
                if (TryGetEventChromatogram(out results, transition))
                    WriteEventChromatogram(results, chromatogramItem.GetEventInfo(), ref scanNoOffset);
            }
        }
    }

    private void WriteEventChromatogram(
        MassChromatogramObject chromatogram,
        MassEventInfo massEvent,
        ref int scanNoOffset)
    {
        var massEvent1 = massEvent;
        // The lambda runs once per generated scan. It captures the local copy of the event to
        // label each scan with the event's acquisition mode.
        Action<ChromatogramWriter, CeRecord> initializeScanAction = (scan, spectrum) =>
        {
            scan.UpdateMetadata("scanEventNo", (int)spectrum.GetMcpId());
            ApplyScanInfo(scan, spectrum, true);
            scan.UpdateMetadata("acqMode", massEvent1.AnalysisMode.ToString());
            scan.UpdateMetadata("isolationWidth", string.Empty + (GetOptions().ConsiderCompoundTable ? "1" : "0") + "30");
        };
        GenerateScans(chromatogram, initializeScanAction, ref scanNoOffset, massEvent1, null, null, false);
    }

    private List<ChromatogramRequest> GetCachedItems()
    {
        // Built on the first call and reused afterwards, so later changes to the source items are
        // not seen once ChromRequests is set.
        return ChromRequests ?? (ChromRequests = EnumerateItems().ToList());
    }

    private void WriteTransitionChromatogram(
        IdentifiedPeak identifiedPeak,
        MassChromatogramObject chromatogram,
        ref int scanNoOffset)
    {
        // The context carries the peak's event, compound table, mass-range match, label and ident
        // table into the per-scan initializer passed to GenerateScans.
        var context = new TransitionContext();
        context.Owner = this;
        context.EventInfo = identifiedPeak.GetEventInfo();
        context.CompoundTable = identifiedPeak.GetCompoundTable();
        context.IsInMassRange = identifiedPeak.MatchesMassRange();
        context.Label = identifiedPeak.GetLabel();
        context.IdentTable = identifiedPeak.GetIdentTable();
        context.BaseInitializer = context.InitializeBase;
        Action<ChromatogramWriter, CeRecord> initializeScanAction = context.InitializeScan;
        GenerateScans(chromatogram, initializeScanAction, ref scanNoOffset, context.EventInfo, null, context.CompoundTable, false);
    }

    /// <summary>
    /// Uses the direct point-by-point average when all chromatograms share one time axis. Otherwise
    /// it falls back to an index keyed by integer time in a SortedDictionary, so output points come
    /// out in ascending time order.
    /// </summary>
    private ChromPoint[] BuildAveragedChromatogram(IEnumerable<MassChromatogramObject> chromatograms)
    {
        var state = new AveragingState();
        var chromatogramList = chromatograms as IList<MassChromatogramObject> ?? chromatograms.ToList();
        ChromPoint[] points;
        if (TryAverageChromatograms(chromatogramList, out points))
            return points;
        state.TimeIndex = new SortedDictionary<int, (int, int)>();
        CollectionHelper.ForEachItem(chromatogramList, state.BuildIndex);
        return state.TimeIndex.Select(DelegateCache.Instance.ToUnitRatio).ToArray();
    }

    /// <summary>
    /// Returns false, with points left null, for an empty list, for lists of unequal length, or
    /// when any time differs at the same index. Partial sums are then dropped.
    /// </summary>
    private static bool TryAverageChromatograms(IList<MassChromatogramObject> chromatograms, out ChromPoint[] points)
    {
        points = null;
        if (chromatograms.Count == 0)
            return false;
        var retTimeList = chromatograms[0].RetTimeList;
        var length = retTimeList.Length;
        foreach (var chromatogram in chromatograms)
        {
            if (chromatogram.RetTimeList.Length != length)
                return false;
        }

        var sums = new int[length];
        foreach (var chromatogram in chromatograms)
        {
            var times = chromatogram.RetTimeList;
            var intensities = chromatogram.ChromIntList;
            for (var index = 0; index < length; index++)
            {
                if (times[index] != retTimeList[index])
                    return false;
                // Intensities are summed as int before dividing, so the mean is taken over all
                // inputs at each index.
                sums[index] += intensities[index];
            }
        }

        var count = chromatograms.Count;
        points = new ChromPoint[length];
        for (var index = 0; index < length; index++)
            points[index] = new ChromPoint(ConvertTimeTo(retTimeList[index]), (double)sums[index] / (double)count);
        return true;
    }

    /// <summary>
    /// For each compound entry, writes its ID chromatogram and then its reference-ion
    /// chromatograms, and marks the identification entry matched to each one.
    /// </summary>
    private void WriteCompoundChromatograms(ref int scanNoOffset)
    {
        if (CompoundEntries2 == null)
            return;
        foreach (var compoundEntry in CompoundEntries2)
        {
            var state = new CompoundState();
            var compoundTableInfo = compoundEntry.GetCompoundTable();
            var peakInfoList = compoundEntry.GetIdentEntries();
            // All marks are cleared first, so after this loop only entries matched to a written
            // chromatogram remain marked.
            CollectionHelper.ForEachItem(peakInfoList, a => a.SetMarked(false));
            // With an SRM target only compounds with a non-zero EndMass pass, and with a SIM
            // target only those with EndMass 0. Other targets take every compound.
            if ((GetConvertTarget() != AlroliaQuanAnalysisTypes.SRM || compoundTableInfo.EndMass != 0) &&
                (GetConvertTarget() != AlroliaQuanAnalysisTypes.SIM ||
                 compoundTableInfo.EndMass == 0))
            {
                // The shared state holds the current chromatogram, which the matching callbacks
                // below read.
                state.chromatogramObject = null;
                if (dataObject.MS.Chromatogram.GetIDChromatogram
                        (out state.chromatogramObject, compoundTableInfo.IdNo, false) == IoModuleResult.Success)
                {
                    var peakInfo = peakInfoList?.FirstOrDefault(state.MatchesTransition);
                    if (peakInfo != null)
                        peakInfo.SetMarked(true);
                    // The ID chromatogram is written with index 1.
                    WriteCompoundScans(compoundTableInfo, true, peakInfo?.GetIdentTable(), state.chromatogramObject, 1, ref scanNoOffset);
                }
                // Up to five reference-ion chromatograms are read, written with indices 2 to 6.
                // Example: srmIndex 3 is written as 4. The loop stops at the first one that cannot
                // be read, even if the ID chromatogram also failed.
                for (short srmIndex = 1; srmIndex <= 5; ++srmIndex)
                {
                    if (dataObject.MS.Chromatogram.GetRefIonChromatogram
                            (out state.chromatogramObject, compoundTableInfo.IdNo, srmIndex, false, true) !=
                        IoModuleResult.Success)
                        break;
                    var peakInfo = peakInfoList?.FirstOrDefault(state.IsTransitionMatch);
                    if (peakInfo != null)
                        peakInfo.SetMarked(true);
                    WriteCompoundScans(compoundTableInfo, false, peakInfo?.GetIdentTable(), state.chromatogramObject, srmIndex + 1, ref scanNoOffset);
                }
            }
        }
    }

    #endregion
}
#pragma warning restore 1591
