/*
 * Supplies the small projections, predicates and closure-like helper classes that the chromatogram
 * builder's LINQ pipelines use to turn mass-spectrometry events, compound tables and
 * identification tables into grouped chromatogram requests and report attributes. DelegateCache
 * methods hold no state of their own, but SelectIdNos and ActiveCompounds store a delegate in a
 * field on first use so later calls reuse it. GroupFilter, RangeFilter, EventKeyResolver,
 * CompoundLookup and ReportWriterContext read public fields that must be assigned before their
 * methods are handed to a query. Masses are integers scaled by 10000, and compound EndMass is
 * negated before it is compared with or printed beside event end m/z. CompoundGroup and
 * CompoundIdentity are records whose state is reached through get/set methods and deconstructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.Generic.Param.PDA;
using Telrarel.ALROLIA.Common;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Returns its argument unchanged, so a tuple sequence is typed as IEnumerable for the next
        /// query stage.
        /// </summary>
        internal IEnumerable<(MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc)> AsSequence(IEnumerable<(MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc)> x)
        {
            return x;
        }

        /// <summary>
        /// Grouping key built from KeyId plus the event's m/z bounds, so events that share a KeyId
        /// but cover different ranges stay in separate groups.
        /// </summary>
        internal (uint?, int, int) ToKeyRange((MassEventInfo Event, uint? KeyId, bool IsBpc) x)
        {
            return (x.KeyId, x.Event.StartMz, x.Event.EndMz);
        }

        /// <summary>
        /// Copies the compounds into a List so later stages can enumerate them more than once; the
        /// two flags are filled from x.IsBpc and the constant true.
        /// </summary>
        internal (MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) WithCompounds((MassEventInfo Event, uint? KeyId, bool IsBpc) x, IEnumerable<CompoundEntry> y)
        {
            return (x.Event, x.KeyId, y.ToList(), x.IsBpc, true);
        }

        internal uint? GetKeyId((MassEventInfo Event, uint? KeyId, bool IsBpc) x)
        {
            return x.KeyId;
        }

        internal uint? KeyIdOf(CompoundEntry p)
        {
            return p.GetCompoundTable().KeyId;
        }

        /// <summary>
        /// Joins one compound to the event tuple; the fourth field is filled from x.IsTic.
        /// </summary>
        internal (MassEventInfo Event, uint? KeyId, CompoundEntry Param, bool IsBpc) WithCompound((MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) x, CompoundEntry y)
        {
            return (x.Event, x.KeyId, y, x.IsTic);
        }

        /// <summary>
        /// Drops the rows whose compound is null.
        /// </summary>
        internal bool HasCompound((MassEventInfo Event, uint? KeyId, CompoundEntry Param, bool IsBpc) x)
        {
            return x.Param != null;
        }

        /// <summary>
        /// Produces the same (IdNo, KeyId) tuple type that EventKeyResolver.KnownKeys holds.
        /// </summary>
        internal (short IdNo, uint KeyId) ToIdNoKeyId(IGrouping<CompoundEntry, (MassEventInfo Event, uint? KeyId, CompoundEntry Param, bool IsBpc)> x)
        {
            return (x.Key.GetCompoundTable().IdNo, x.Key.GetCompoundTable().KeyId);
        }

        internal (EventKey Key, uint? KeyId) ToUnitKey((MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) x)
        {
            return (ChromatogramFactory.CreateMzRangeKey(x.Event), x.KeyId);
        }

        internal (IdentEntry Data, int Index) PairWithIndex(IdentEntry x, int y)
        {
            return (x, y);
        }

        /// <summary>
        /// Event m/z values are divided by 10000 for display, so StartMz 1234567 prints as
        /// 123.4567; CE, segment, event and channel follow as the later format arguments.
        /// </summary>
        internal string FormatRange((MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) x)
        {
            return string.Format(ResourceStrings.GetString(-1556081836), x.Event.StartMz / 10000d, x.Event.EndMz / 10000d, x.Event.CE, x.Event.Segment, x.Event.Event, x.Event.Channel);
        }

        internal IEnumerable<short> SelectIdNos((MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) x)
        {
            // On the first call the null field is assigned Instance.IdNoOf, and that stored
            // delegate is reused by every later call.
            return x.Params.Select(IdNoSelector ?? (IdNoSelector = Instance.IdNoOf));
        }

        internal short IdNoOf(CompoundEntry p)
        {
            return p.GetCompoundTable().IdNo;
        }

        internal short IdNoOfCompound(CompoundEntry p)
        {
            return p.GetCompoundTable().IdNo;
        }

        internal short PassThroughIdNo(short n)
        {
            return n;
        }

        /// <summary>
        /// The flag is true only when the sequence is empty; Count() enumerates the whole sequence
        /// to find this out.
        /// </summary>
        internal (CompoundEntry param, bool isComputeCe) PairWithEmptyFlag(CompoundEntry p, IEnumerable<short> x)
        {
            return (p, x.Count() == 0);
        }

        internal string FormatCompoundLine(CompoundEntry p)
        {
            // Worked values: StartMass 500000 prints 50, EndMass -505000 is negated and prints
            // 50.5, and Rt 90000 divided by 60000 prints 1.5.
            return string.Format(ResourceStrings.GetString(-1556081912), p.GetCompoundTable().IdNo, p.GetCompoundTable().Name, p.GetCompoundTable().StartMass / 10000d, -p.GetCompoundTable().EndMass / 10000d, p.GetCompoundTable().Rt / 60000.0);
        }

        internal DerivativeKey<short, int> ToDerivativeKey(PDAMultiCRTableData x)
        {
            // PDA tables with the same bandwidth and c_wave pair get equal keys and therefore fall
            // into one group.
            return new DerivativeKey<short, int>(x.Derivative.bandwidth, x.Derivative.c_wave);
        }

        internal bool IsNotNullChromatogram(LSSChromatogramObject x)
        {
            return x != null;
        }

        /// <summary>
        /// Builds the record from three values read off the ident record, whereas WrapRecord passes
        /// the whole ident record to the constructor.
        /// </summary>
        internal CeRecord CreateRecord(IdentTableRecord x)
        {
            return new CeRecord(x.GetKind(), x.GetStep(), x.GetGroup());
        }

        internal CeRecord WrapRecord(IdentTableRecord x)
        {
            return new CeRecord(x);
        }

        internal (MassEventInfo key, IEnumerable<IdentTableRecord> group) PairEventWith(MassEventInfo key, IEnumerable<IdentTableRecord> group)
        {
            return (key, group);
        }

        internal bool HasName(StringPair<string, string> x)
        {
            // Names that are null, empty or whitespace-only are all rejected.
            return !string.IsNullOrWhiteSpace(x.GetFirst());
        }

        internal string GetFirstText(StringPair<string, string> x)
        {
            return x.GetFirst();
        }

        internal string GetSecondText(StringPair<string, string> x)
        {
            return x.GetSecond();
        }

        internal short GetKey(ChannelPair<short, double[]> x)
        {
            return x.GetFirst();
        }

        internal bool IsCompoundEvent(MassEventInfo x)
        {
            return ChromatogramHelper.IsCompoundEvent(x);
        }

        internal (short PolarityFrom, short PolarityTo) FirstItem(((short, short) position, MassEventInfo eventInfo) x)
        {
            return x.position;
        }

        internal bool IsPositive(int x)
        {
            return x > 0;
        }

        /// <summary>
        /// The integer mass is scaled by 0.0001, so 1234567 becomes 123.4567; MassValue performs
        /// the same conversion.
        /// </summary>
        internal double MassAsDouble(MassSpecMzObject x)
        {
            return x.Mass * 0.0001;
        }

        internal double IntensityOf(MassSpecMzObject x)
        {
            return x.Intensity;
        }

        internal double MassValue(MassSpecMzObject x)
        {
            return x.Mass * 0.0001;
        }

        internal double IntensityValue(MassSpecMzObject x)
        {
            return x.Intensity;
        }

        /// <summary>
        /// Matches the signature of the indexed Select overload, which passes each element together
        /// with its position.
        /// </summary>
        internal IndexedValue<int, ChromatogramRequest> IndexedEntry(ChromatogramRequest p, int i)
        {
            return new IndexedValue<int, ChromatogramRequest>(i, p);
        }

        internal int GetEntryIndex(IndexedValue<int, ChromatogramRequest> x)
        {
            return x.GetIndex();
        }

        internal short ChannelOf(MassEventInfo m)
        {
            return m.Channel;
        }

        internal string AnalysisModeName(MassEventInfo m)
        {
            return m.AnalysisMode.ToString();
        }

        internal string ToText(short c)
        {
            return c.ToString();
        }

        /// <summary>
        /// The key goes through ConvertTimeTo and the value is Numerator divided by Denominator in
        /// double arithmetic, so 3 and 4 give 0.75, a zero denominator gives an infinity, and 0
        /// over 0 gives NaN.
        /// </summary>
        internal ChromPoint ToUnitRatio(KeyValuePair<int, (int Numerator, int Denominator)> g)
        {
            return new ChromPoint(ConvertTimeTo(g.Key), (double)g.Value.Numerator / (double)g.Value.Denominator);
        }

        internal IEnumerable<EventEntry> EnumerateEntries(ChromGroup group)
        {
            return EventEntry.ParseEntries(group);
        }

        internal string GetLabel(EventEntry entry)
        {
            return entry.Label;
        }

        internal GroupKey WrapKey(EventEntry entry)
        {
            return new GroupKey(entry.GetInfo());
        }

        internal int BegOfKey(IGrouping<GroupKey, EventEntry> q)
        {
            return q.Key.GetStartMz();
        }

        internal double ValueOfKey(IGrouping<GroupKey, EventEntry> q)
        {
            return q.Key.GetCollisionEnergy();
        }

        internal IEnumerable<EventGroup2> AsEnumerable(List<EventGroup2> x)
        {
            return x;
        }

        internal (int StartMz, int EndMz) RangeOf(EventGroup2 x)
        {
            return (x.GetSource().GetStartMz(), x.GetSource().GetEndMz());
        }

        internal string GetTitle(MethodData data)
        {
            return data.GetSegment().Name;
        }

        internal IEnumerable<CompoundEntry> ActiveCompounds(MethodData data)
        {
            // Because HasCompoundTable uses ?., null peaks and peaks without a compound table are
            // both filtered out, and neither one throws.
            return data.GetPeaks().Where(HasCompoundPredicate ?? (HasCompoundPredicate = Instance.HasCompoundTable));
        }

        internal bool HasCompoundTable(CompoundEntry p)
        {
            return p?.GetCompoundTable() != null;
        }

        /// <summary>
        /// A new selector is created on each call and carries data as its matcher; SelectPair
        /// projects every event of the data's segment.
        /// </summary>
        internal IEnumerable<(EventEntry, EventGroup2)> PairEntriesWithLinks(MethodData data)
        {
            EventPairSelector selector = new EventPairSelector();
            selector.matcher = data;
            return selector.matcher.GetSegment().GetEvents().Select(selector.SelectPair);
        }

        /// <summary>
        /// EndMass is negated so this key lines up with event EndMz, the same way GroupFilter
        /// compares them.
        /// </summary>
        internal (int StartMass, int EndMass, short EventNo) KeyOfCompound(CompoundEntry p)
        {
            return (p.GetCompoundTable().StartMass, -p.GetCompoundTable().EndMass, p.GetCompoundTable().EventNo);
        }

        internal bool IsNotNullEntry(EventEntry entry)
        {
            return entry != null;
        }

        internal IEnumerable<EventEntry> GetEntries(MethodData data)
        {
            return data.GetSegment().GetEvents();
        }

        internal EventEntry CreateEntry(ChromGroup group, int index)
        {
            // Index 0 gets one fixed label, and every other index is formatted as index + 1, so
            // index 1 produces 2.
            return new EventEntry(group.GetEventInfo(), group.GetContext(), index == 0 ? ResourceStrings.GetString(-1556082441) : string.Format(ResourceStrings.GetString(-1556082457), index + 1));
        }

        internal short GetEventOfGroup(EventGroup2 group)
        {
            // First() throws InvalidOperationException when a group has no events.
            return group.GetEvents().First().GetInfo().Event;
        }

        internal (EventGroup2 Group, CompoundEntry Compound) PairWithCompound(EventGroup2 group, CompoundEntry compound)
        {
            return (group, compound);
        }

        /// <summary>
        /// Both ranges are inclusive: with event m/z 1000000–2000000, a compound StartMass of
        /// 2000000 still matches. Only StartMass is checked against the m/z range, and Rt against
        /// StartRt–EndRt. The non-short-circuit &amp; evaluates both comparisons every time.
        /// </summary>
        internal bool IsWithinRange((EventGroup2 Group, CompoundEntry Compound) x)
        {
            MassEventInfo eventInfo = x.Group.GetEvents().First().GetInfo();
            MassCompoundTable compoundTable = x.Compound.GetCompoundTable();
            return (eventInfo.StartMz <= compoundTable.StartMass && !(compoundTable.StartMass > eventInfo.EndMz)) & (eventInfo.StartRt <= compoundTable.Rt && !(compoundTable.Rt > eventInfo.EndRt));
        }

        internal CompoundHit CreateHit((EventGroup2 Group, CompoundEntry Compound) x)
        {
            return new CompoundHit(x.Compound.GetCompoundTable().Name, x.Group, x.Compound, true, null);
        }

        internal short SegmentOf(EventEntry entry)
        {
            return entry.GetInfo().Segment;
        }

        internal int SecondItem((EventEntry Entry, int Index, GroupKey Key) x)
        {
            return x.Index;
        }

        internal double MzOfIndex(int i)
        {
            // Uses the same ConvertTimeTo conversion as ToUnitRatio.
            return ConvertTimeTo(i);
        }

        internal double ToDouble(int i)
        {
            return i;
        }

        internal bool IsNotNullEvent(MassEventInfo eventInfo)
        {
            return eventInfo != null;
        }

        internal double? CeOf(MassEventInfo eventInfo)
        {
            return eventInfo?.CE;
        }

        /// <summary>
        /// A null CE counts the same as zero and gives false.
        /// </summary>
        internal bool HasNonZeroCe(double? ce)
        {
            if (ce.HasValue)
            {
                return ce.Value != 0d;
            }
            return false;
        }

        internal bool HasItems(CompoundGroup group)
        {
            return 0 < group.GetEntries().Count;
        }
    }

    /// <summary>
    /// Holds the state for writing one compound's report attributes; Owner must be set before
    /// WriteRecord is called, because WriteRecord calls its methods.
    /// </summary>
    private sealed class ReportWriterContext
    {
        public MassCompoundTable Compound;

        public int FallbackId;

        public ChromatogramBuilder Owner;

        public bool UseLibrary;

        public MassIdentTable IdentTable;

        public MassEventInfo EventInfo;

        internal bool MatchesCompound(CompoundHit hit)
        {
            // A hit with no peak or no compound table produces null, which matches only when
            // Compound is also null.
            return hit.GetPeak()?.GetCompoundTable() == Compound;
        }

        internal void WriteRecord(ChromatogramWriter writer, CeRecord record)
        {
            // A record MCP id of 0 is replaced by FallbackId.
            Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556082652), (record.GetMcpId() == 0) ? FallbackId : record.GetMcpId());
            Owner.ApplyScanInfo(writer, record, false);
            // The prefix is chosen by UseLibrary and the same suffix string is appended after it.
            Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556082661), (UseLibrary ? ResourceStrings.GetString(-1556082340) : ResourceStrings.GetString(-1556082359)) + ResourceStrings.GetString(-1556082385));
            Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556086368), UseLibrary);
            Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556086458), UseLibrary ? AlroliaCompoundIdentificationTypes.Target : AlroliaCompoundIdentificationTypes.Reference);
            // Optional attributes are left out completely when their source is null, instead of
            // being written empty.
            if (IdentTable != null)
            {
                Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556082328), IdentTable.RInt);
            }
            if (EventInfo?.AnalysisMode != null)
            {
                Attributes.SetUserParam(writer, ResourceStrings.GetString(-1556082636), EventInfo.AnalysisMode.ToString());
            }
            Owner.AddEventIdmProperty(writer, Compound);
        }
    }

    /// <summary>
    /// Group must be assigned before MatchesKey is used as a predicate.
    /// </summary>
    private sealed class GroupFilter
    {
        public IGrouping<CompoundEntry, (MassEventInfo Event, uint? KeyId, CompoundEntry Param, bool IsBpc)> Group;

        internal bool MatchesKey((MassEventInfo Event, uint? KeyId, CompoundEntry Param, bool IsBpc) x)
        {
            // If either side has KeyId 0, the row always passes. A null row KeyId is not equal to
            // 0u, so it enters the branch and then fails the keyId comparison. Otherwise KeyId,
            // StartMass and the negated EndMass must all match the row's event.
            if (x.KeyId != 0u && Group.Key.GetCompoundTable().KeyId != 0u)
            {
                uint keyId = Group.Key.GetCompoundTable().KeyId;
                return keyId == x.KeyId && Group.Key.GetCompoundTable().StartMass == x.Event.StartMz && -Group.Key.GetCompoundTable().EndMass == x.Event.EndMz;
            }
            return true;
        }
    }

    /// <summary>
    /// Record equality and hashing use all six fields, so changing a group through a setter after
    /// it has been used as a dictionary or set key leaves it misplaced.
    /// </summary>
    private sealed record CompoundGroup
    {
        private EventKey kind;

        private IList<MassEventInfo> eventInfos;

        private IList<CompoundIdentity> entries;

        private uint groupKey;

        private bool flagOne;

        private bool flagTwo;

        public CompoundGroup(EventKey kind, IList<MassEventInfo> eventInfos, IList<CompoundIdentity> entries, uint groupKey, bool flagOne, bool flagTwo)
        {
            this.kind = kind;
            this.eventInfos = eventInfos;
            this.entries = entries;
            this.groupKey = groupKey;
            this.flagOne = flagOne;
            this.flagTwo = flagTwo;
        }

        public EventKey GetKind()
        {
            return kind;
        }

        public void SetKind(EventKey value)
        {
            kind = value;
        }

        public IList<MassEventInfo> GetEventInfos()
        {
            return eventInfos;
        }

        public void SetEventInfos(IList<MassEventInfo> value)
        {
            eventInfos = value;
        }

        public IList<CompoundIdentity> GetEntries()
        {
            return entries;
        }

        public void SetEntries(IList<CompoundIdentity> value)
        {
            entries = value;
        }

        public uint GetGroupKey()
        {
            return groupKey;
        }

        public void SetGroupKey(uint value)
        {
            groupKey = value;
        }

        public bool GetFlagOne()
        {
            return flagOne;
        }

        public void SetFlagOne(bool value)
        {
            flagOne = value;
        }

        public bool GetFlagTwo()
        {
            return flagTwo;
        }

        public void SetFlagTwo(bool value)
        {
            flagTwo = value;
        }

        public void Deconstruct(out EventKey kind, out IList<MassEventInfo> eventInfos, out IList<CompoundIdentity> entries, out uint groupKey, out bool flagOne, out bool flagTwo)
        {
            kind = GetKind();
            eventInfos = GetEventInfos();
            entries = GetEntries();
            groupKey = GetGroupKey();
            flagOne = GetFlagOne();
            flagTwo = GetFlagTwo();
        }
    }

    private sealed class RangeFilter
    {
        public ChromatogramTarget Source;

        /// <summary>
        /// Only ion and mass-range targets can exclude an entry; any other target type returns
        /// false.
        /// </summary>
        internal bool IsExcluded(IdentEntry entry)
        {
            IonChromatogramTarget ionTarget = Source as IonChromatogramTarget;
            if (ionTarget != null)
            {
                // An entry is excluded only when StartMass, Ppm and PpmType all differ from the
                // target's values; a match on any one of them keeps it.
                return entry.GetIdentTable().StartMass != ionTarget.MidMass && entry.GetIdentTable().Ppm != ionTarget.Ppm && entry.GetIdentTable().PpmType != ionTarget.PpmType;
            }
            MassRangeFilter rangeFilter = Source as MassRangeFilter;
            // ProductIon is scaled by 10000 and truncated by the int cast, so 123.4567 becomes
            // 1234567; the entry is excluded only when neither StartMass nor EndMass equals that
            // value.
            return rangeFilter != null && (entry.GetIdentTable().StartMass != (int)(rangeFilter.ProductIon * 10000d) && entry.GetIdentTable().EndMass != (int)(rangeFilter.ProductIon * 10000d));
        }
    }

    /// <summary>
    /// Owner and KnownKeys must be set before use. HasUnresolvedKey only ever accumulates to true
    /// across calls and is never reset here.
    /// </summary>
    private sealed class EventKeyResolver
    {
        public ChromatogramBuilder Owner;

        public bool HasUnresolvedKey;

        public HashSet<(short IdNo, uint KeyId)> KnownKeys;

        public Func<CompoundEntry, bool> KnownKeyFilter;

        internal (MassEventInfo Event, uint? KeyId, bool IsBpc) ResolveEvent(MassEventInfo eventInfo)
        {
            uint keyId;
            // Resolution counts as found only when the call returns the default IoModuleResult.
            bool found = Owner.dataObject.MS.Parameters.GetCompoundKeyIdFromEventNo(out keyId, eventInfo.Event) == default(IoModuleResult);
            // keyId is read even when the lookup fails, so any zero key sets the flag, including a
            // zero key returned by a successful call.
            HasUnresolvedKey |= keyId == 0u;
            // The IsBpc slot is set to true for events whose normalized acquisition mode is Scan.
            bool isScan = ChromatogramHelper.NormalizeAcqMode(eventInfo.AnalysisMode, false) == AcqModes.Scan;
            return (eventInfo, found ? keyId : default(uint?), isScan);
        }

        internal (MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) FilterKnown((MassEventInfo Event, uint? KeyId, List<CompoundEntry> Params, bool IsTic, bool IsBpc) x)
        {
            // Keeps only the compounds whose (IdNo, KeyId) is in KnownKeys; the predicate delegate
            // is created once and cached in KnownKeyFilter.
            return (x.Event, x.KeyId, x.Params.Where(KnownKeyFilter ?? (KnownKeyFilter = IsKnownKey)).ToList(), x.IsTic, x.IsBpc);
        }

        internal bool IsKnownKey(CompoundEntry p)
        {
            return KnownKeys.Contains((p.GetCompoundTable().IdNo, p.GetCompoundTable().KeyId));
        }
    }

    /// <summary>
    /// identTable is readonly and can be replaced only through the init accessor; the compound
    /// table and index stay mutable through their setters.
    /// </summary>
    private sealed record CompoundIdentity
    {
        private MassCompoundTable compoundTable;

        private readonly MassIdentTable identTable;

        private int index;

        public CompoundIdentity(MassCompoundTable compoundTable, MassIdentTable identTable, int index)
        {
            this.compoundTable = compoundTable;
            this.identTable = identTable;
            this.index = index;
        }

        public MassCompoundTable GetCompoundTable()
        {
            return compoundTable;
        }

        public void SetCompoundTable(MassCompoundTable value)
        {
            compoundTable = value;
        }

        public MassIdentTable IdentTable
        {
            get
            {
                return identTable;
            }
            init
            {
                identTable = value;
            }
        }

        public int GetIndex()
        {
            return index;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public void Deconstruct(out MassCompoundTable compoundTable, out MassIdentTable identTable, out int index)
        {
            compoundTable = GetCompoundTable();
            identTable = IdentTable;
            index = GetIndex();
        }
    }

    private sealed class CompoundLookup
    {
        /// <summary>
        /// Must be assigned before either method runs.
        /// </summary>
        public ILookup<short, MassEventInfo> EventsByNo;

        internal bool HasEvent(CompoundEntry p)
        {
            // A compound is accepted only when events exist for its EventNo and its EndMass is not
            // negative.
            return EventsByNo.Contains(p.GetCompoundTable().EventNo) && p.GetCompoundTable().EndMass >= 0;
        }

        internal CompoundBundle<MassCompoundTable, List<IdentEntry>, IEnumerable<MassEventInfo>> LookupEntries(CompoundEntry p)
        {
            // Bundles the compound table, its ident entries and every event under its EventNo; the
            // lookup indexer returns an empty sequence for a missing number.
            return new CompoundBundle<MassCompoundTable, List<IdentEntry>, IEnumerable<MassEventInfo>>(p.GetCompoundTable(), p.GetIdentEntries(), EventsByNo[p.GetCompoundTable().EventNo]);
        }
    }

    private sealed partial class GroupFactory
    {
        public string Label;
    }
}
