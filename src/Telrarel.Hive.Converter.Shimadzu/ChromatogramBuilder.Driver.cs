/*
 * Converts an MS raw file into chromatograms and report data for the Alrolia data source.
 * ExportData opens the file as a DataObject, loads the mass events, picks an export mode from
 * their acquisition modes and writes the sample information. ExportContents then loads and groups
 * the compound tables and writes spectra and chromatograms as the conversion options ask. A single
 * integer counter is passed by ref through every chromatogram writer, and each shown writer
 * increments it before use, so chromatogram numbers run on from one section to the next. The
 * nested helper classes hold the state that LINQ lambdas need, such as joining compound tables to
 * events, filtering compounds by time window and reading concentration levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shimadzu.LabSolutions.IO.Data;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Telrarel.ALROLIA.Common;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    /// <summary>Key a group of mass events is merged by.</summary>
    internal interface EventKey
    {
        /// <summary>
        /// Start and end m/z, in the same integer units as the ident table masses that
        /// EventBucket.IsMatchingEvent compares them against.
        /// </summary>
        int GetStartMz();
        int GetEndMz();
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// A single shared instance, so its instance methods can be passed as method-group
        /// delegates without a new object for each query.
        /// </summary>
        internal static readonly DelegateCache Instance = new DelegateCache();

        internal static Func<CompoundEntry, short> IdNoSelector;

        internal static Func<CompoundEntry, bool> HasCompoundPredicate;

        /// <summary>Compounds that carry a key id (0 means unkeyed).</summary>
        internal bool KeepKeyGroup(IGrouping<uint, CompoundEntry> group) => group.Key != 0u;

        /// <summary>
        /// A CompoundGrouping instance holds the group so that its SelectCompoundTable can read the
        /// group's key for each element while the group is flattened into (KeyId, Table) pairs.
        /// </summary>
        internal IEnumerable<(uint KeyId, MassCompoundTable Table)> ToKeyedTables(IGrouping<uint, CompoundEntry> group)
        {
            var grouping = new CompoundGrouping();
            grouping.group = group;
            return group.Select(grouping.SelectCompoundTable);
        }

        /// <summary>
        /// Drops IsBpc and swaps the order into the (KeyId, Event) shape that EventJoinKey reads.
        /// </summary>
        internal (uint? KeyId, MassEventInfo Event) ToCompoundIdPair((MassEventInfo Event, uint? KeyId, bool IsBpc) x) => (x.KeyId, x.Event);

        /// <summary>
        /// Table and event keys share the type (uint?, short), so a table joins an event only when
        /// both the key id and the event number are equal. A table's uint key is never null, so an
        /// event whose KeyId is null joins no table.
        /// </summary>
        internal (uint? KeyId, short EventNo) TableJoinKey((uint KeyId, MassCompoundTable Table) x) => (x.KeyId, x.Table.EventNo);

        internal (uint? KeyId, short EventNo) EventJoinKey((uint? KeyId, MassEventInfo Event) x) => (x.KeyId, x.Event.Event);

        /// <summary>
        /// Shaped as a group-join result selector. Each table comes with the list of its matched
        /// events, which can be empty. HasEvents tests for that case.
        /// </summary>
        internal (uint KeyId, MassCompoundTable Table, List<MassEventInfo> Events) CombineTableEvents((uint KeyId, MassCompoundTable Table) table, IEnumerable<(uint? KeyId, MassEventInfo Event)> events)
            => (table.KeyId, table.Table, events.Select(e => e.Event).ToList());

        internal bool HasEvents((uint KeyId, MassCompoundTable Table, List<MassEventInfo> Events) x) => 0 < x.Events.Count;

        /// <summary>
        /// Count() enumerates the grouping. The test is true when one key id has two or more
        /// table/event combinations.
        /// </summary>
        internal bool HasMultipleEntries(IGrouping<uint, (uint KeyId, MassCompoundTable Table, List<MassEventInfo> Events)> group) => 1 < group.Count();

        internal MassEventInfo EventInfoOf((MassEventInfo Event, uint? KeyId, bool IsBpc) x) => x.Event;

        /// <summary>Each event of a segment/event group with the compounds inside the group's time window.</summary>
        internal IEnumerable<(MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc)> CombineEventCompounds(
            (short Segment, short Event, bool IsBpc, int StartMz, int EndMz, int StartRt, int EndRt, IEnumerable<MassEventInfo> Events) window, IEnumerable<CompoundEntry> compounds)
        {
            // The filter object carries the window and the compound list for the lambdas used
            // below.
            var filter = new RtWindowFilter();
            filter.rtWindow = window;
            // The compounds are filtered once and materialized with ToList before the events are
            // projected. Every result from this window then reuses one filtered list instead of
            // running the time test again for each event. The returned sequence is still lazy.
            filter.peaks = compounds.Where(filter.IsWithinRtWindow).ToList();
            return filter.rtWindow.EIList.Select(filter.CreateResult);
        }

        /// <summary>
        /// With a null ident list, Count is null and 0 &lt; null is false. Bundles without an ident
        /// list are therefore rejected along with those whose list is empty.
        /// </summary>
        internal bool HasIdentEntries(CompoundBundle<MassCompoundTable, List<IdentEntry>, IEnumerable<MassEventInfo>> x) => 0 < x.GetSecond()?.Count;

        /// <summary>
        /// Produces one CompoundEntry2 per event of the bundle. They all share the bundle's
        /// compound table and ident list.
        /// </summary>
        internal IEnumerable<CompoundEntry2> ToCompoundEntries(CompoundBundle<MassCompoundTable, List<IdentEntry>, IEnumerable<MassEventInfo>> x)
            => x.GetThird().Select(e => new CompoundEntry2(x.GetFirst(), x.GetSecond(), e));
    }

    private sealed class IdentEventMatcher
    {
        /// <summary>
        /// Set before MatchesEvent is used as a predicate. IsMatchingEvent creates a new matcher
        /// for each candidate.
        /// </summary>
        public (IdentEntry, int) candidate;

        internal bool MatchesEvent(MassEventInfo eventInfo) => eventInfo.Event == candidate.Item1.GetIdentTable().EventNo;
    }

    private sealed partial class TransitionKey
    {
        private readonly string sampleName;
        private readonly short? startMz;
        private readonly PeakTypes? peakType;
        private readonly short? endMz;
        private readonly double? collisionEnergy;
        private readonly double? retentionTime;
        private readonly AlroliaValueRange<double> intensityRange;
        private readonly double? threshold;

        public TransitionKey(string sampleName, short? startMz, PeakTypes? peakType, short? endMz, double? collisionEnergy, double? retentionTime, AlroliaValueRange<double> intensityRange, double? threshold)
        {
            this.sampleName = sampleName; this.startMz = startMz; this.peakType = peakType; this.endMz = endMz;
            this.collisionEnergy = collisionEnergy; this.retentionTime = retentionTime; this.intensityRange = intensityRange; this.threshold = threshold;
        }

        private TransitionKey(TransitionKey other)
            : this(other.sampleName, other.startMz, other.peakType, other.endMz, other.collisionEnergy, other.retentionTime, other.intensityRange, other.threshold) { }

        private Type EqualityContract => typeof(TransitionKey);
        public string GetSampleName() => sampleName;
        public short? GetStartMz() => startMz;
        public PeakTypes? GetPeakType() => peakType;
        public short? GetEndMz() => endMz;
    }

    /// <summary>Concentration levels of the compounds, written to the sample section.</summary>
    private sealed class SpectraContext
    {
        public ChromatogramBuilder owner;

        public ReportSection section;

        internal ChannelPair<short, double[]> ReadDelayTimes(CompoundEntry entry)
        {
            var reader = new ConcentrationReader();
            reader.compoundGroup = entry;
            // The number of levels is MaxLevel minus MinLevel, floored at 0 and capped at the
            // length of Conc, and a null Conc gives 0. For example, MinLevel 1, MaxLevel 5 and
            // three Conc values give min(4, 3) = 3, so indices 0 to 2 are read. ConcentrationAt
            // does no bounds check, so this cap is what keeps the indices inside Conc.
            int count = Math.Min(Math.Max(owner.MaxLevel - owner.MinLevel, 0), entry.GetCompoundTable().Conc?.Length ?? 0);
            // The levels are keyed by the compound's IdNo, which ApplyDelayTimes uses in the
            // parameter name.
            return new ChannelPair<short, double[]>(entry.GetCompoundTable().IdNo, Enumerable.Range(0, count).Select(reader.ConcentrationAt).ToArray());
        }

        internal void ApplyDelayTimes(ChannelPair<short, double[]> levels)
            => Attributes.SetUserParam(section, "CONC/" + levels.GetFirst(), string.Join(",", levels.GetSecond()));
    }

    private sealed class EventDistanceContext
    {
        /// <summary>
        /// The shown methods read only the compound, Item3, from this row.
        /// </summary>
        public (EventEntry, EventGroup2, CompoundEntry) row;

        /// <summary>
        /// An event entry is a candidate only when its event number equals the compound's EventNo.
        /// </summary>
        internal bool IsCandidate(EventEntry entry) => entry.GetInfo().Event == row.Item3.GetCompoundTable().EventNo;

        /// <summary>Distance of the compound's time to the nearer edge of the event window.</summary>
        internal int GetDistance(EventEntry entry)
            => Math.Min(Math.Abs(entry.GetInfo().StartRt - row.Item3.GetCompoundTable().Rt), Math.Abs(entry.GetInfo().EndRt - row.Item3.GetCompoundTable().Rt));
    }

    /// <summary>Attributes of a chromatogram of an event matched to one compound (and its ident ion).</summary>
    private sealed class TransitionContext
    {
        public ChromatogramBuilder Owner;
        public MassEventInfo EventInfo;
        public MassCompoundTable CompoundTable;
        public bool? IsInMassRange;
        public string Label;
        public MassIdentTable IdentTable;
        /// <summary>
        /// InitializeScan calls this first, so it must be assigned before InitializeScan is used as
        /// a scan initializer.
        /// </summary>
        public Action<ChromatogramWriter, CeRecord> BaseInitializer;

        internal void InitializeBase(ChromatogramWriter writer, CeRecord record)
        {
            // Records the record's GetMcpId value as the scan event number.
            writer.UpdateMetadata("scanEventNo", (int)record.GetMcpId());
            // Passing true makes ApplyScanInfo write an event-derived precursor name.
            // InitializeScan writes the compound name to the same tag afterwards.
            Owner.ApplyScanInfo(writer, record, true);
            writer.UpdateMetadata("acqMode", EventInfo.AnalysisMode.ToString());
        }

        internal void InitializeScan(ChromatogramWriter writer, CeRecord record)
        {
            // The base initializer runs first, so the compound id, name, RInt and mass-range flag
            // are written after the event data.
            BaseInitializer(writer, record);
            Owner.AddEventIdmProperty(writer, CompoundTable);
            writer.SetData(AlroliaDataTags.AlroliaPrecursorName, CompoundTable.Name + Label);
            if (IdentTable != null)
                writer.UpdateMetadata("RInt", IdentTable.RInt);
            // A null IsInMassRange, which MatchesEventRange returns when there is no compound
            // table, leaves the key out entirely.
            if (IsInMassRange.HasValue)
                writer.UpdateMetadata("inMassRange", IsInMassRange.Value);
        }
    }

    private EventItemEnumerator EnumerateItems()
    {
        var items = new EventItemEnumerator(-2);
        items.Owner = this;
        return items;
    }

    private bool IsSimEvent(MassEventInfo eventInfo) => ChromatogramHelper.IsSim(eventInfo.AnalysisMode);

    /// <summary>Snap (imaging) files are named like "...QgdA01x01y01".</summary>
    private bool IsSnapFile() => NamePattern.IsMatch(System.IO.Path.GetFileName(RawPath ?? string.Empty));

    /// <summary>The compound of a chromatogram: its id and name.</summary>
    private void AddEventIdmProperty(ChannelWriter writer, MassCompoundTable compoundTable)
    {
        // A null table writes nothing, so callers can pass a group's compound table without
        // checking it first.
        if (compoundTable == null)
            return;
        writer.SetData("CompoundId", compoundTable.IdNo);
        writer.SetData("CompoundName", compoundTable.Name);
    }

    /// <summary>The event of a record: its name, polarity, quan type and precursor/product m/z and collision energy.</summary>
    private void ApplyScanInfo(ChannelWriter writer, CeRecord record, bool withName)
    {
        // Looks up the first event whose CeRecord equals the given record. When EventInfos is null
        // or no event matches, nothing is written.
        var info = EventInfos?.FirstOrDefault(e => new CeRecord(e) == record);
        if (info == null)
            return;
        // Only MRM and SIM modes receive a quan type and m/z values. Every other mode gets only
        // polarity, segment and optional collision energy.
        var mode = ChromatogramHelper.NormalizeAcqMode(info.AnalysisMode, false);
        writer.SetData(AlroliaDataTags.AlroliaChromPolarityType, ChromatogramHelper.ToAlroliaPolarity(info.Polarity));
        writer.SetData(AlroliaDataTags.AlroliaSegment, info.Segment);
        if (mode == AcqModes.Mrm)
        {
            writer.SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes.SRM);
            // For MRM, AcqModeMz is written as the precursor and StartMz as the product. For SIM,
            // StartMz is the precursor.
            writer.SetData(AlroliaDataTags.AlroliaPrecursorMZ, ScaleTenThousandths(info.AcqModeMz));
            writer.SetData(AlroliaDataTags.AlroliaProductMZ, ScaleTenThousandths(info.StartMz));
        }
        else if (mode == AcqModes.Sim)
        {
            writer.SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes.SIM);
            writer.SetData(AlroliaDataTags.AlroliaPrecursorMZ, ScaleTenThousandths(info.StartMz));
        }
        // A collision energy of 0 is treated as absent and not written.
        if (info.CE != 0)
            writer.SetData(AlroliaDataTags.AlroliaCollisionEnergy, info.CE);
        // For example, an MRM event yields "MRM a>b", a SIM event "SIM a" and any other mode "TIC
        // " followed by the formatted event.
        if (withName)
            writer.SetData(AlroliaDataTags.AlroliaPrecursorName, mode == AcqModes.Mrm
                ? $"MRM {ScaleTenThousandths(info.AcqModeMz)}>{ScaleTenThousandths(info.StartMz)}"
                : mode == AcqModes.Sim ? $"SIM {ScaleTenThousandths(info.StartMz)}" : "TIC " + ChromatogramHelper.FormatEvent(info));
    }

    /// <summary>Writes one MS chromatogram: initialized from its event record, then its points (ms to minutes).</summary>
    private void GenerateScans(MassChromatogramObject chromatogram, Action<ChromatogramWriter, CeRecord> initializeScanAction, ref int scanNoOffset,
        MassEventInfo massEvent, string title, MassCompoundTable compoundTable, bool averaged)
    {
        // The counter is incremented first. If scanNoOffset is 4, this chromatogram gets number 5
        // and the caller sees 5 afterwards.
        var writer = GetDataSource().AddChromatogram(++scanNoOffset);
        writer.SetDetectorType(AlroliaDetectorTypes.MS);
        writer.InitializeHeader();
        // The initializer runs before the title is set, so a non-null title is written after any
        // precursor name the initializer set.
        initializeScanAction(writer, new CeRecord(massEvent));
        if (title != null)
            writer.SetData(AlroliaDataTags.AlroliaPrecursorName, title);
        writer.BeginDataSet();
        writer.SetChromatogram(chromatogram.RetTimeList.Select(t => ConvertTimeTo(t)).ToArray(), chromatogram.ChromIntList.Select(i => (double)i).ToArray());
        writer.EndDataSet();
    }

    /// <summary>The averaged chromatogram of the events of a group matched to one compound.</summary>
    private void WriteGroupChromatogram(EventGroup eventGroup, Polarities polarity, AcqModes analysisMode, ChromPoint[] points, ref int scanNoOffset)
    {
        var writer = GetDataSource().AddChromatogram(++scanNoOffset);
        writer.SetDetectorType(AlroliaDetectorTypes.MS);
        writer.InitializeHeader();
        // The scan info comes from the group's first event, and FirstEventInfo throws if the group
        // has no events.
        ApplyScanInfo(writer, new CeRecord(eventGroup.FirstEventInfo()), true);
        // Polarity and acquisition mode from the parameters are written after ApplyScanInfo, so
        // they follow the first event's values.
        writer.SetData(AlroliaDataTags.AlroliaChromPolarityType, ChromatogramHelper.ToAlroliaPolarity(polarity));
        writer.UpdateMetadata("acqMode", analysisMode.ToString());
        AddEventIdmProperty(writer, eventGroup.GetCompoundTable());
        if (eventGroup.GetCompoundTable() != null)
            writer.SetData(AlroliaDataTags.AlroliaPrecursorName, eventGroup.GetCompoundTable().Name);
        writer.BeginDataSet();
        // The points are written as given. Unlike GenerateScans, no time conversion happens here.
        writer.SetChromatogram(points.Select(p => p.Time).ToArray(), points.Select(p => p.Intensity).ToArray());
        writer.EndDataSet();
    }

    /// <summary>The ID chromatogram (trace 1) or a reference-ion chromatogram (traces 2 to 6) of a compound.</summary>
    private void WriteCompoundScans(MassCompoundTable compoundTable, bool isMain, MassIdentTable identTable, MassChromatogramObject chromatogram, int traceNo, ref int scanNoOffset)
    {
        var writer = GetDataSource().AddChromatogram(++scanNoOffset);
        writer.SetDetectorType(AlroliaDetectorTypes.MS);
        // A nonzero EndMass marks an SRM transition. Otherwise the trace is SIM.
        writer.SetAnalysisType(compoundTable.EndMass != 0 ? AlroliaQuanAnalysisTypes.SRM : AlroliaQuanAnalysisTypes.SIM);
        writer.InitializeHeader();
        AddEventIdmProperty(writer, compoundTable);
        // The main trace keeps the plain name. The others get the trace number appended, for
        // example "X (3)".
        writer.SetData(AlroliaDataTags.AlroliaPrecursorName, isMain ? compoundTable.Name : $"{compoundTable.Name} ({traceNo})");
        writer.SetData(AlroliaDataTags.AlroliaChromPolarityType, ChromatogramHelper.ToAlroliaPolarity(chromatogram.Polarity));
        if (identTable != null)
            writer.UpdateMetadata("RInt", identTable.RInt);
        writer.BeginDataSet();
        writer.SetChromatogram(chromatogram.RetTimeList.Select(t => ConvertTimeTo(t)).ToArray(), chromatogram.ChromIntList.Select(i => (double)i).ToArray());
        writer.EndDataSet();
    }

    /// <summary>A compound of a compound table paired with one of its events and its ident (reference) ions.</summary>
    private sealed class CompoundEntry2
    {
        private readonly MassEventInfo eventInfo;
        private readonly List<IdentEntry> ionPeaks;

        internal CompoundEntry2(MassCompoundTable compoundTable, List<IdentEntry> ionPeaks, MassEventInfo eventInfo)
        {
            CompoundTable = compoundTable;
            // A null ion list becomes an empty list, so IonPeaks never returns null.
            this.ionPeaks = ionPeaks ?? new List<IdentEntry>();
            this.eventInfo = eventInfo;
        }

        public MassCompoundTable CompoundTable { get; }
        public MassEventInfo Compound() => eventInfo;
        public List<IdentEntry> IonPeaks() => ionPeaks;
        /// <summary>
        /// Returns the same list instance as IonPeaks.
        /// </summary>
        public List<IdentEntry> VirtualIonPeaks() => ionPeaks;
    }

    private sealed partial class CompoundHit
    {
        /// <summary>
        /// Hashes the same fields that Equals compares, so equal hits get equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(EqualityContract, name, segment, peak, isPrimary, options);
        public override bool Equals(object obj) => Equals(obj as CompoundHit);
        /// <summary>
        /// The segment, peak and options fields are compared through their own Equals.
        /// CompoundEntry compares its ident list by reference.
        /// </summary>
        public bool Equals(CompoundHit other) => (object)this == other || (other is not null && EqualityContract == other.EqualityContract
            && name == other.name && EqualityComparer<EventGroup2>.Default.Equals(segment, other.segment) && EqualityComparer<CompoundEntry>.Default.Equals(peak, other.peak)
            && isPrimary == other.isPrimary && EqualityComparer<CeRecord>.Default.Equals(options, other.options));
        public CompoundHit Clone() => new CompoundHit(this);
    }

    /// <summary>
    /// The driver: opens the raw file, writes the sample information, then the rest (ExportContents).
    /// At run time WriteSampleInfo stops at a hidden string (CollectionHelper's number formats).
    /// </summary>
    protected override void ExportData()
    {
        // ResolveExportMode reads EventInfos, so it runs after LoadMassEvents and before any
        // output is written.
        dataObject = new DataObject(RawPath);
        LoadMassEvents();
        State = ResolveExportMode();
        // Report section 0 receives the sample information here and the spectra later in
        // ExportContents.
        WriteSampleInfo(GetDataSource().GetReportSection(0));
        ExportContents();
    }

    /// <summary>
    /// After the sample information: compound tables and event reports, then MS spectra, the MS
    /// chromatograms, PDA and LSS chromatograms, each as the options ask.
    /// </summary>
    internal void ExportContents()
    {
        // The compound tables are loaded and grouped before anything that writes compound-based
        // output.
        LoadCompoundTables();
        BuildCompoundGroups();
        if (ConversionOption.ConsiderCompoundTable)
        {
            SendEventReports();
        }
        WriteSpectra(GetDataSource().GetReportSection(0));

        // Every chromatogram writer below shares this counter, so chromatogram numbers continue
        // from one kind of output to the next.
        int dataId = 0;
        if (WithSpectra())
        {
            WriteMassSpectra(ref dataId);
        }
        if (WithQuan())
        {
            // The three branches exclusively choose a route. With a marker, compound chromatograms
            // are written. Without one but with the compound-table option, all chromatograms are
            // written and then the targets. Otherwise the event chromatograms are written.
            if (HasMarker())
            {
                WriteCompoundChromatograms(ref dataId);
            }
            else if (ConversionOption.ConsiderCompoundTable)
            {
                WriteAllChromatograms(ref dataId);
                EmitAllTargets(ref dataId);
            }
            else
            {
                AddEventChromatograms(ref dataId);
            }
        }
        // PdaChromatogramAvailable returns a count, and only a positive count writes PDA
        // chromatograms.
        if (PdaChromatogramAvailable() > 0)
        {
            AddPdaChromatograms(ref dataId);
        }
        if (CountChromatograms() > 0)
        {
            AddAllChromatograms(ref dataId);
        }
    }

    /// <summary>MRM events: triple quadrupole; MS/MS scan events: ion trap; otherwise TOF.</summary>
    private ExportMode ResolveExportMode()
    {
        // A null EventInfos is treated as empty, which yields TOF.
        var modes = (EventInfos ?? new List<MassEventInfo>()).Select(e => ChromatogramHelper.NormalizeAcqMode(e.AnalysisMode, false)).ToList();
        // MRM is checked first. A file with both MRM and MS/MS scan events is exported as Triple.
        if (modes.Contains(AcqModes.Mrm))
            return ExportMode.Triple;
        if (modes.Any(m => m is AcqModes.Ms2 or AcqModes.Product or AcqModes.Precursor or AcqModes.NeutralGainScan))
            return ExportMode.IT;
        return ExportMode.TOF;
    }

    public override void Dispose()
    {
        // Clears the reference to the DataObject. No other resource is released here.
        dataObject = null;
    }
}
