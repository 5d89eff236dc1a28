/*
 * Turns instrument method tables (mass event info, compound tables, ident tables) and XML peak
 * elements into small value-equal records and matching helpers for the chromatogram builder. The
 * record types compare and hash by type plus every stored field, copy themselves through a
 * protected copy constructor in Clone, and build ToString text from resource-string labels. Holder
 * classes carry public fields that callers must set before the method is handed to LINQ as a
 * delegate. Ident entries are matched to transitions or events by event number, where 0 accepts
 * any event, then by start and end mass. A successful event match marks the ident entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using Shimadzu.LabSolutions.IO.Generic;
using Telrarel.ALROLIA.Common;
using System.Runtime.CompilerServices;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    private sealed partial class TransitionKey : IEquatable<ChromatogramBuilder.TransitionKey>
    {
        /// <summary>
        /// Writes only four values: sample name, start m/z, peak type and end m/z. Collision
        /// energy, retention time, intensity range and threshold take part in equality but are not
        /// printed. Returning true tells the caller that members were written.
        /// </summary>
        protected bool PrintMembers(StringBuilder builder) { RuntimeHelpers.EnsureSufficientExecutionStack(); builder.Append(ResourceStrings.GetString(-1556079006)); builder.Append((object)GetSampleName()); builder.Append(ResourceStrings.GetString(-1556078987)); builder.Append(GetStartMz().ToString()); builder.Append(ResourceStrings.GetString(-1556079035)); builder.Append(GetPeakType().ToString()); builder.Append(ResourceStrings.GetString(-1556079018)); builder.Append(GetEndMz().ToString()); return true; }
        public static bool operator !=(ChromatogramBuilder.TransitionKey left, ChromatogramBuilder.TransitionKey right) { return !(left == right); }
        /// <summary>
        /// Equal references give true, which covers both sides being null. A null left side with a
        /// non-null right side gives false. Otherwise the comparison goes to the typed Equals,
        /// which returns false for a null right side.
        /// </summary>
        public static bool operator ==(ChromatogramBuilder.TransitionKey left, ChromatogramBuilder.TransitionKey right) { return (object)left == (object)right || ((object)left != null && left.Equals(right)); }
        /// <summary>
        /// Folds the type contract and then eight fields into one hash by repeated
        /// multiply-and-add, so the field order matters. It uses the same fields as Equals, which
        /// keeps equal keys hashing alike. A null nullable field hashes through EqualityComparer to
        /// 0, so unset values do not throw.
        /// </summary>
        public override int GetHashCode() { return (((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(sampleName)) * -1521134295 + EqualityComparer<short?>.Default.GetHashCode(startMz)) * -1521134295 + EqualityComparer<PeakTypes?>.Default.GetHashCode(peakType)) * -1521134295 + EqualityComparer<short?>.Default.GetHashCode(endMz)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(collisionEnergy)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(retentionTime)) * -1521134295 + EqualityComparer<AlroliaValueRange<double>>.Default.GetHashCode(intensityRange)) * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(threshold); }
        public override bool Equals(object obj) { return Equals(obj as ChromatogramBuilder.TransitionKey); }
        /// <summary>
        /// Both keys must have the same EqualityContract, and each field must match. Nullable
        /// fields count as equal when both are null. An intensityRange is compared with its own
        /// Equals.
        /// </summary>
        public bool Equals(ChromatogramBuilder.TransitionKey other) { return (object)this == (object)other || ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(sampleName, other.sampleName) && EqualityComparer<short?>.Default.Equals(startMz, other.startMz) && EqualityComparer<PeakTypes?>.Default.Equals(peakType, other.peakType) && EqualityComparer<short?>.Default.Equals(endMz, other.endMz) && EqualityComparer<double?>.Default.Equals(collisionEnergy, other.collisionEnergy) && EqualityComparer<double?>.Default.Equals(retentionTime, other.retentionTime) && EqualityComparer<AlroliaValueRange<double>>.Default.Equals(intensityRange, other.intensityRange) && EqualityComparer<double?>.Default.Equals(threshold, other.threshold)); }
        public ChromatogramBuilder.TransitionKey Clone() { return new ChromatogramBuilder.TransitionKey(this); }
        /// <summary>
        /// Yields only the four printed values, so two keys that deconstruct to the same tuple can
        /// still differ in energy, retention time, range or threshold.
        /// </summary>
        public void Deconstruct(out string name, out short? start, out PeakTypes? type, out short? end) { name = GetSampleName(); start = GetStartMz(); type = GetPeakType(); end = GetEndMz(); }
    }
    /// <summary>
    /// Holds the peak-parser context. ReadRecords hands this instance to each parser it creates.
    /// </summary>
    private sealed class EventXmlContext
    {
        public XElement element;

        public EventXmlContext() { }
        /// <summary>
        /// The Select is deferred, so no peak is parsed until the caller enumerates the result.
        /// Each further enumeration parses every matching descendant again. Descendants searches
        /// all depths under source, not only its direct children.
        /// </summary>
        internal IEnumerable<IdentTableRecord> ReadRecords(XElement source) { ChromatogramBuilder.XmlPeakParser parser = new ChromatogramBuilder.XmlPeakParser(); parser.context = this; parser.element = source; return ((IEnumerable<XElement>)parser.element.Descendants(ResourceStrings.GetString(-1556082494))).Select(parser.ParsePeak); }
    }
    /// <summary>
    /// Bundles the event infos of one event with the compound table, the ident table, a position
    /// and an enabled flag, and gives the bundle value equality over those five fields.
    /// </summary>
    private sealed class EventGroup : ChromatogramRequest, IEquatable<ChromatogramBuilder.EventGroup>
    {
        /// <summary>
        /// Compared with the list's own Equals, which for List&lt;T&gt; or an array is reference
        /// identity. Two groups holding separate lists with the same items are therefore not equal.
        /// </summary>
        private IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> eventInfos;

        private Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compoundTable;

        private Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable identTable;

        private int index;

        private bool isEnabled;

        public EventGroup(IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> eventInfos, Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compoundTable, Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable identTable, int index, bool isEnabled) { this.eventInfos = eventInfos; this.compoundTable = compoundTable; this.identTable = identTable; this.index = index; this.isEnabled = isEnabled; }
        /// <summary>
        /// Copies references only, so a clone shares the event-info list and both tables with the
        /// original.
        /// </summary>
        protected EventGroup(ChromatogramBuilder.EventGroup original) { eventInfos = original.eventInfos; compoundTable = original.compoundTable; identTable = original.identTable; index = original.index; isEnabled = original.isEnabled; }
        protected System.Type EqualityContract => typeof(ChromatogramBuilder.EventGroup);
        public IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> GetEventInfos() { return eventInfos; }
        public void SetEventInfos(IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> value) { eventInfos = value; }
        [SpecialName]
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable CompoundTable() { return compoundTable; }
        public void SetCompoundTable(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable value) { compoundTable = value; }
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable GetCompoundTable() { return CompoundTable(); }
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable GetIdentTable() { return identTable; }
        public void SetIdentTable(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable value) { identTable = value; }
        public int GetIndex() { return index; }
        public void SetIndex(int value) { index = value; }
        public bool IsEnabled() { return isEnabled; }
        public void SetEnabled(bool value) { isEnabled = value; }
        /// <summary>
        /// LINQ First throws on an empty list. MatchesEventRange, PrintMembers and ToString all
        /// reach this call, so they need at least one event info.
        /// </summary>
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo FirstEventInfo() { return GetEventInfos().First(); }
        /// <summary>
        /// Returns null when there is no compound table. Otherwise the start must equal StartMass
        /// and the end must equal the negated EndMassRaw. For example, StartMz 1500 with StartMass
        /// 1500, and EndMz 800 with EndMassRaw -800, gives true. The null check itself calls
        /// FirstEventInfo, so an empty list throws before null can be returned.
        /// </summary>
        public bool? MatchesEventRange() { if ((object)CompoundTable() != null && (object)FirstEventInfo() != null) { return FirstEventInfo().StartMz == CompoundTable().StartMass && FirstEventInfo().EndMz == -CompoundTable().EndMassRaw; } return default(bool?); }
        /// <summary>
        /// Builds "&lt;label&gt;&lt;separator&gt;&lt;members&gt; }". The space is written only when
        /// PrintMembers returns true.
        /// </summary>
        public override string ToString() { StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556079300)); builder.Append(ResourceStrings.GetString(-1556081576)); if (PrintMembers(builder)) { builder.Append(' '); } builder.Append('}'); return ((object)builder).ToString(); }
        /// <summary>
        /// Also prints the derived FirstEventInfo and MatchesEventRange, so building the text runs
        /// both of them and inherits their throw on an empty list.
        /// </summary>
        protected bool PrintMembers(StringBuilder builder) { RuntimeHelpers.EnsureSufficientExecutionStack(); builder.Append(ResourceStrings.GetString(-1556079333)); builder.Append((object)GetEventInfos()); builder.Append(ResourceStrings.GetString(-1556078738)); builder.Append((object)CompoundTable()); builder.Append(ResourceStrings.GetString(-1556078775)); builder.Append((object)GetIdentTable()); builder.Append(ResourceStrings.GetString(-1556078763)); builder.Append(GetIndex().ToString()); builder.Append(ResourceStrings.GetString(-1556078790)); builder.Append(IsEnabled().ToString()); builder.Append(ResourceStrings.GetString(-1556079889)); builder.Append((object)FirstEventInfo()); builder.Append(ResourceStrings.GetString(-1556079386)); builder.Append(MatchesEventRange().ToString()); return true; }
        public static bool operator !=(ChromatogramBuilder.EventGroup left, ChromatogramBuilder.EventGroup right) { return !(left == right); }
        public static bool operator ==(ChromatogramBuilder.EventGroup left, ChromatogramBuilder.EventGroup right) { return (object)left == (object)right || ((object)left != null && left.Equals(right)); }
        /// <summary>
        /// Hashes only the five stored fields. The derived values shown by PrintMembers do not take
        /// part.
        /// </summary>
        public override int GetHashCode() { return ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo>>.Default.GetHashCode(eventInfos)) * -1521134295 + EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable>.Default.GetHashCode(compoundTable)) * -1521134295 + EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable>.Default.GetHashCode(identTable)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(index)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(isEnabled); }
        public override bool Equals(object obj) { return Equals(obj as ChromatogramBuilder.EventGroup); }
        public bool Equals(ChromatogramBuilder.EventGroup other) { return (object)this == (object)other || ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo>>.Default.Equals(eventInfos, other.eventInfos) && EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable>.Default.Equals(compoundTable, other.compoundTable) && EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable>.Default.Equals(identTable, other.identTable) && EqualityComparer<int>.Default.Equals(index, other.index) && EqualityComparer<bool>.Default.Equals(isEnabled, other.isEnabled)); }
        public ChromatogramBuilder.EventGroup Clone() { return new ChromatogramBuilder.EventGroup(this); }
        public void Deconstruct(out IList<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> infos, out Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compounds, out Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable idents, out int position, out bool enabled) { infos = GetEventInfos(); compounds = CompoundTable(); idents = GetIdentTable(); position = GetIndex(); enabled = IsEnabled(); }
    }
    /// <summary>
    /// Equality over seven compound-table fields, for use with hash-based collections or Distinct.
    /// It dereferences both tables and the name, so none of them may be null.
    /// </summary>
    private sealed class CompoundTableComparer : IEqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable>
    {
        public CompoundTableComparer() { }
        /// <summary>
        /// Name is compared with string ==, which is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable left, Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable right) { return left.EventNo == right.EventNo && left.IdNo == right.IdNo && left.StartMass == right.StartMass && left.EndMass == right.EndMass && left.StartPTime == right.StartPTime && left.EndPTime == right.EndPTime && left.Name == right.Name; }
        /// <summary>
        /// XORs the numeric fields with the name's hash. Swapped values give the same hash; for
        /// example, StartMass 100 with EndMass 200 and StartMass 200 with EndMass 100 collide. This
        /// is still consistent with Equals, only with more collisions.
        /// </summary>
        public int GetHashCode(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable table) { return table.EventNo ^ table.IdNo ^ table.StartMass ^ table.EndMass ^ table.StartPTime ^ table.EndPTime ^ table.Name.GetHashCode(); }
    }
    /// <summary>
    /// The matcher field must be set before SelectPair is used as a Select delegate.
    /// </summary>
    private sealed class EventPairSelector
    {
        public ChromatogramBuilder.MethodData matcher;

        public EventPairSelector() { }
        /// <summary>
        /// Calls matcher.GetSegment() once per entry, so each pair gets whatever segment the
        /// matcher returns at that moment.
        /// </summary>
        internal ValueTuple<ChromatogramBuilder.EventEntry, ChromatogramBuilder.EventGroup2> SelectPair(ChromatogramBuilder.EventEntry entry) { return new ValueTuple<ChromatogramBuilder.EventEntry, ChromatogramBuilder.EventGroup2>(entry, matcher.GetSegment()); }
    }
    /// <summary>
    /// A compound table together with the ident entries that belong to it.
    /// </summary>
    private sealed class CompoundEntry : IEquatable<ChromatogramBuilder.CompoundEntry>
    {
        private Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compoundTable;

        private List<ChromatogramBuilder.IdentEntry> identEntries;

        public CompoundEntry(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compoundTable, List<ChromatogramBuilder.IdentEntry> identEntries) { this.compoundTable = compoundTable; this.identEntries = identEntries; }
        /// <summary>
        /// A null identTables gives an empty list. Otherwise each table is wrapped in a new
        /// IdentEntry through a delegate that is created on first use and kept in the static
        /// Selector. ToList materialises the entries at once, so marks set later stay on these
        /// objects.
        /// </summary>
        public CompoundEntry(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compoundTable, IEnumerable<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable> identTables) : this(compoundTable, identTables?.Select(IdentEntryFactory.Selector ?? (IdentEntryFactory.Selector = IdentEntryFactory.Instance.CreateIdentEntry)).ToList() ?? new List<ChromatogramBuilder.IdentEntry>()) { }
        /// <summary>
        /// Shares the ident-entry list, so a clone and its original see each other's additions,
        /// removals and marks.
        /// </summary>
        protected CompoundEntry(ChromatogramBuilder.CompoundEntry original) { compoundTable = original.compoundTable; identEntries = original.identEntries; }
        protected System.Type EqualityContract => typeof(ChromatogramBuilder.CompoundEntry);
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable GetCompoundTable() { return compoundTable; }
        public void SetCompoundTable(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable value) { compoundTable = value; }
        public List<ChromatogramBuilder.IdentEntry> GetIdentEntries() { return identEntries; }
        public void SetIdentEntries(List<ChromatogramBuilder.IdentEntry> value) { identEntries = value; }
        public override string ToString() { StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556079462)); builder.Append(ResourceStrings.GetString(-1556081576)); if (PrintMembers(builder)) { builder.Append(' '); } builder.Append('}'); return ((object)builder).ToString(); }
        protected bool PrintMembers(StringBuilder builder) { RuntimeHelpers.EnsureSufficientExecutionStack(); builder.Append(ResourceStrings.GetString(-1556079490)); builder.Append((object)GetCompoundTable()); builder.Append(ResourceStrings.GetString(-1556079538)); builder.Append((object)GetIdentEntries()); return true; }
        public static bool operator !=(ChromatogramBuilder.CompoundEntry left, ChromatogramBuilder.CompoundEntry right) { return !(left == right); }
        public static bool operator ==(ChromatogramBuilder.CompoundEntry left, ChromatogramBuilder.CompoundEntry right) { return (object)left == (object)right || ((object)left != null && left.Equals(right)); }
        public override int GetHashCode() { return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable>.Default.GetHashCode(compoundTable)) * -1521134295 + EqualityComparer<List<ChromatogramBuilder.IdentEntry>>.Default.GetHashCode(identEntries); }
        public override bool Equals(object obj) { return Equals(obj as ChromatogramBuilder.CompoundEntry); }
        /// <summary>
        /// The list is compared by reference, since List&lt;T&gt; does not override Equals. Entries
        /// with equal contents in separate lists do not make two compounds equal.
        /// </summary>
        public bool Equals(ChromatogramBuilder.CompoundEntry other) { return (object)this == (object)other || ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable>.Default.Equals(compoundTable, other.compoundTable) && EqualityComparer<List<ChromatogramBuilder.IdentEntry>>.Default.Equals(identEntries, other.identEntries)); }
        public ChromatogramBuilder.CompoundEntry Clone() { return new ChromatogramBuilder.CompoundEntry(this); }
        public void Deconstruct(out Shimadzu.LabSolutions.IO.Generic.Param.MS.MassCompoundTable compounds, out List<ChromatogramBuilder.IdentEntry> entries) { compounds = GetCompoundTable(); entries = GetIdentEntries(); }

        /// <summary>
        /// Supplies the cached delegate that CompoundEntry uses to wrap ident tables.
        /// </summary>
        [Serializable]
        internal sealed class IdentEntryFactory
        {
            public static readonly ChromatogramBuilder.CompoundEntry.IdentEntryFactory Instance = new ChromatogramBuilder.CompoundEntry.IdentEntryFactory();

            /// <summary>
            /// Null until the first CompoundEntry is built from ident tables. That constructor then
            /// fills it with Instance.CreateIdentEntry.
            /// </summary>
            public static Func<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable, ChromatogramBuilder.IdentEntry> Selector;

            public IdentEntryFactory() { }
            internal ChromatogramBuilder.IdentEntry CreateIdentEntry(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable table) { return new ChromatogramBuilder.IdentEntry(table); }
        }
    }
    /// <summary>
    /// The compoundGroup field must be set before ConcentrationAt is called.
    /// </summary>
    private sealed class ConcentrationReader
    {
        public ChromatogramBuilder.CompoundEntry compoundGroup;

        public ConcentrationReader() { }
        internal double ConcentrationAt(int index) { return CollectionHelper.ToDoubleCountingDecimals(compoundGroup.GetCompoundTable().Conc[index]); }
    }
    /// <summary>
    /// Wraps one ident table and adds a mutable flag. EventBucket.FindMatch sets that flag when the
    /// entry matches.
    /// </summary>
    private sealed class IdentEntry : IEquatable<ChromatogramBuilder.IdentEntry>
    {
        private Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable identTable;

        /// <summary>
        /// Part of Equals and GetHashCode, so marking an entry changes its hash. An entry used as a
        /// key in a hash-based collection must not be marked while it is there.
        /// </summary>
        private bool isMarked;

        public IdentEntry(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable identTable) { this.identTable = identTable; }
        /// <summary>
        /// Copies the mark as well as the table reference, so a clone of a marked entry is also
        /// marked.
        /// </summary>
        protected IdentEntry(ChromatogramBuilder.IdentEntry original) { identTable = original.identTable; isMarked = original.isMarked; }
        protected System.Type EqualityContract => typeof(ChromatogramBuilder.IdentEntry);
        public Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable GetIdentTable() { return identTable; }
        public void SetIdentTable(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable value) { identTable = value; }
        internal bool IsMarked() { return isMarked; }
        internal void SetMarked(bool value) { isMarked = value; }
        public override string ToString() { StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556079282)); builder.Append(ResourceStrings.GetString(-1556081576)); if (PrintMembers(builder)) { builder.Append(' '); } builder.Append('}'); return ((object)builder).ToString(); }
        /// <summary>
        /// Prints only the ident table. The mark is left out even though it affects equality.
        /// </summary>
        protected bool PrintMembers(StringBuilder builder) { RuntimeHelpers.EnsureSufficientExecutionStack(); builder.Append(ResourceStrings.GetString(-1556079318)); builder.Append((object)GetIdentTable()); return true; }
        public static bool operator !=(ChromatogramBuilder.IdentEntry left, ChromatogramBuilder.IdentEntry right) { return !(left == right); }
        public static bool operator ==(ChromatogramBuilder.IdentEntry left, ChromatogramBuilder.IdentEntry right) { return (object)left == (object)right || ((object)left != null && left.Equals(right)); }
        public override int GetHashCode() { return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable>.Default.GetHashCode(identTable)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(isMarked); }
        public override bool Equals(object obj) { return Equals(obj as ChromatogramBuilder.IdentEntry); }
        public bool Equals(ChromatogramBuilder.IdentEntry other) { return (object)this == (object)other || ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable>.Default.Equals(identTable, other.identTable) && EqualityComparer<bool>.Default.Equals(isMarked, other.isMarked)); }
        public ChromatogramBuilder.IdentEntry Clone() { return new ChromatogramBuilder.IdentEntry(this); }
        public void Deconstruct(out Shimadzu.LabSolutions.IO.Generic.Param.MS.MassIdentTable table) { table = GetIdentTable(); }
    }
    /// <summary>
    /// The chromatogramObject field must be set before either match method is used as a predicate.
    /// </summary>
    private sealed class CompoundState
    {
        public Shimadzu.LabSolutions.IO.Generic.MassChromatogramObject chromatogramObject;

        public Func<ChromatogramBuilder.IdentEntry, bool> predicate;

        public CompoundState() { }
        /// <summary>
        /// EventNo 0 matches any transition event; any other value must equal Transition.Event
        /// exactly. StartMass and EndMass must then match exactly. For example, an ident (event 0,
        /// 3000, 1500) matches a transition (event 4, 3000, 1500), while event 2 does not.
        /// </summary>
        internal bool MatchesTransition(ChromatogramBuilder.IdentEntry entry) { if (entry.GetIdentTable().EventNo == 0 || entry.GetIdentTable().EventNo == chromatogramObject.Transition.Event) { if (entry.GetIdentTable().StartMass == chromatogramObject.Transition.StartMass) { return entry.GetIdentTable().EndMass == chromatogramObject.Transition.EndMass; } } return false; }
        /// <summary>
        /// Applies the same test as MatchesTransition.
        /// </summary>
        internal bool IsTransitionMatch(ChromatogramBuilder.IdentEntry entry) { if (entry.GetIdentTable().EventNo == 0 || entry.GetIdentTable().EventNo == chromatogramObject.Transition.Event) { if (entry.GetIdentTable().StartMass == chromatogramObject.Transition.StartMass) { return entry.GetIdentTable().EndMass == chromatogramObject.Transition.EndMass; } } return false; }
    }
    /// <summary>
    /// Both fields must be set before Accumulate is used, typically once per point index.
    /// </summary>
    private sealed class RetentionAccumulator
    {
        public Shimadzu.LabSolutions.IO.Generic.MassChromatogramObject chromatogramObject;

        public ChromatogramBuilder.AveragingState accumulator;

        public RetentionAccumulator() { }
        /// <summary>
        /// Reads the time and intensity at the same index, so both lists must have at least index+1
        /// items. The first time a retention time is seen it stores (intensity, 1), and later hits
        /// add to the sum and count. For example, times [10,10,20] with intensities [5,7,3] give
        /// 10:(12,2) and 20:(3,1).
        /// </summary>
        internal void Accumulate(int index) { int time = chromatogramObject.RetTimeList[index]; int intensity = chromatogramObject.ChromIntList[index]; if (!accumulator.TimeIndex.ContainsKey(time)) { accumulator.TimeIndex.Add(time, new ValueTuple<int, int>(intensity, 1)); return; } ValueTuple<int, int> entry = accumulator.TimeIndex[time]; int sum = entry.Item1; int count = entry.Item2; sum += intensity; count++; accumulator.TimeIndex[time] = new ValueTuple<int, int>(sum, count); }
    }
    /// <summary>
    /// eventList and massInfo must be set before FindMatch. The predicate field caches
    /// IsMatchingEvent the first time it is needed.
    /// </summary>
    private sealed class EventBucket
    {
        public List<Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo> eventList;

        public ChromatogramBuilder.EventKey massInfo;

        public Func<ValueTuple<ChromatogramBuilder.IdentEntry, int>, bool> predicate;

        public EventBucket() { }
        /// <summary>
        /// Pairs each ident entry with an int and takes the first pair that satisfies
        /// IsMatchingEvent. Because FirstOrDefault stops there, at most one entry is marked per
        /// call. With no match the default tuple (null, 0) is used, so CompoundIdentity receives a
        /// null ident table and 0.
        /// </summary>
        internal ChromatogramBuilder.CompoundIdentity FindMatch(ChromatogramBuilder.CompoundEntry entry) { ValueTuple<ChromatogramBuilder.IdentEntry, int> match = entry.GetIdentEntries().Select(ChromatogramBuilder.DelegateCache.Instance.PairWithIndex).FirstOrDefault(predicate ?? (predicate = IsMatchingEvent)); if (match.Item1 != (ChromatogramBuilder.IdentEntry)null) { match.Item1.SetMarked(true); } return new ChromatogramBuilder.CompoundIdentity(entry.GetCompoundTable(), match.Item1?.GetIdentTable(), match.Item2); }
        /// <summary>
        /// EventNo 0 passes the event test at once; otherwise some event in eventList must satisfy
        /// MatchesEvent. Start mass must equal massInfo's start, and end mass may equal either
        /// massInfo's end or its negation. For example, with an end of 1500, an ident EndMass of
        /// -1500 also matches. A new matcher is allocated for each candidate.
        /// </summary>
        internal bool IsMatchingEvent(ValueTuple<ChromatogramBuilder.IdentEntry, int> candidate) { ChromatogramBuilder.IdentEventMatcher matcher = new ChromatogramBuilder.IdentEventMatcher(); matcher.candidate = candidate; if (matcher.candidate.Item1.GetIdentTable().EventNo == 0 || eventList.Any(matcher.MatchesEvent)) { if (matcher.candidate.Item1.GetIdentTable().StartMass == massInfo.GetStartMz()) { return matcher.candidate.Item1.GetIdentTable().EndMass == massInfo.GetEndMz() || matcher.candidate.Item1.GetIdentTable().EndMass == -massInfo.GetEndMz(); } } return false; }
    }
    /// <summary>
    /// A value-equal key made of integer start and end m/z and a collision energy.
    /// </summary>
    private sealed class GroupKey : IEquatable<ChromatogramBuilder.GroupKey>
    {
        private int startMz;

        private int endMz;

        private double collisionEnergy;

        public GroupKey(int startMz, int endMz, double collisionEnergy) { this.startMz = startMz; this.endMz = endMz; this.collisionEnergy = collisionEnergy; }
        /// <summary>
        /// Takes the three values from an event's StartMz, EndMz and CE.
        /// </summary>
        internal GroupKey(Shimadzu.LabSolutions.IO.Generic.Param.MS.MassEventInfo eventInfo) : this(eventInfo.StartMz, eventInfo.EndMz, eventInfo.CE) { }
        protected GroupKey(ChromatogramBuilder.GroupKey original) { startMz = original.startMz; endMz = original.endMz; collisionEnergy = original.collisionEnergy; }
        protected System.Type EqualityContract => typeof(ChromatogramBuilder.GroupKey);
        public int GetStartMz() { return startMz; }
        public void SetStartMz(int value) { startMz = value; }
        public int GetEndMz() { return endMz; }
        public void SetEndMz(int value) { endMz = value; }
        public double GetCollisionEnergy() { return collisionEnergy; }
        public void SetCollisionEnergy(double value) { collisionEnergy = value; }
        /// <summary>
        /// The cast to double comes before the division, so the fraction is kept: 5002500 gives
        /// 500.25. Integer division would truncate this to 500.
        /// </summary>
        internal double StartMassDa() { return (double)GetStartMz() / 10000; }
        internal double EndMassDa() { return (double)GetEndMz() / 10000; }
        /// <summary>
        /// Uses the three-value format when the end or the energy is non-zero; otherwise it uses
        /// the start-only format. For example, (5002500, 0, 0) gives the single-value form with
        /// 500.25.
        /// </summary>
        public override string ToString() { if (GetEndMz() != 0 || GetCollisionEnergy() != 0) { return string.Format(ResourceStrings.GetString(-1556080517), StartMassDa(), EndMassDa(), GetCollisionEnergy()); } return string.Format(ResourceStrings.GetString(-1556086614), StartMassDa()); }
        /// <summary>
        /// Prints the raw integers, not the divided values that ToString shows.
        /// </summary>
        protected bool PrintMembers(StringBuilder builder) { RuntimeHelpers.EnsureSufficientExecutionStack(); builder.Append(ResourceStrings.GetString(-1556080403)); builder.Append(GetStartMz().ToString()); builder.Append(ResourceStrings.GetString(-1556081153)); builder.Append(GetEndMz().ToString()); builder.Append(ResourceStrings.GetString(-1556079248)); builder.Append(GetCollisionEnergy().ToString()); return true; }
        public static bool operator !=(ChromatogramBuilder.GroupKey left, ChromatogramBuilder.GroupKey right) { return !(left == right); }
        public static bool operator ==(ChromatogramBuilder.GroupKey left, ChromatogramBuilder.GroupKey right) { return (object)left == (object)right || ((object)left != null && left.Equals(right)); }
        public override int GetHashCode() { return ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(startMz)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(endMz)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(collisionEnergy); }
        public override bool Equals(object obj) { return Equals(obj as ChromatogramBuilder.GroupKey); }
        /// <summary>
        /// Collision energy is compared exactly with double equality, so 0.1+0.2 and 0.3 give
        /// different keys. NaN equals NaN here because EqualityComparer&lt;double&gt; uses
        /// double.Equals.
        /// </summary>
        public bool Equals(ChromatogramBuilder.GroupKey other) { return (object)this == (object)other || ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<int>.Default.Equals(startMz, other.startMz) && EqualityComparer<int>.Default.Equals(endMz, other.endMz) && EqualityComparer<double>.Default.Equals(collisionEnergy, other.collisionEnergy)); }
        public ChromatogramBuilder.GroupKey Clone() { return new ChromatogramBuilder.GroupKey(this); }
        public void Deconstruct(out int start, out int end, out double energy) { start = GetStartMz(); end = GetEndMz(); energy = GetCollisionEnergy(); }
    }
}
