/*
 * Builds chromatogram requests and their supporting records from mass-spectrometry event
 * information, as nested helpers of ChromatogramBuilder. The enumerator walks the builder's time
 * segments, drops groups that the quantitation analysis type excludes, and yields one request per
 * compound entry, or a bare item for an event with no entries. MzRange, EventEntry and EventGroup2
 * are value-like records with memberwise equality, hashing, cloning and deconstruction. The other
 * small classes carry state for lambdas: they parse peak XML, index retention times, track the
 * earliest and latest events, convert indexes to times and intensities, read sample-info pairs,
 * load PDA chromatograms and group entries by segment. They share state only through their
 * references to the owning builder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Telrarel.Hive.Converter.Core;
using Telrarel.ALROLIA.Common;
using System.Xml.Linq;
using Shimadzu.LabSolutions.IO;
using Shimadzu.LabSolutions.IO.FileProperty;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param;
using Shimadzu.LabSolutions.IO.Generic.Param.Condition;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.Generic.Param.Processing;
using Shimadzu.LabSolutions.IO.Generic.Param.Processing.PeakDetection;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    /// <summary>
    /// Lazy sequence over the owner's time segments. Owner must be assigned before enumerating,
    /// because GetEnumerator dereferences it on its first step and the constructor sets nothing.
    /// </summary>
    private sealed class EventItemEnumerator : IEnumerable<ChromatogramRequest>
    {
        public ChromatogramBuilder Owner;

        public EventItemEnumerator(int state)
        {
        }

        public IEnumerator<ChromatogramRequest> GetEnumerator()
        {
            // A null EventInfos ends the sequence empty, even though the loop below reads
            // TimeSegments rather than EventInfos.
            if (Owner.EventInfos == null)
            {
                yield break;
            }

            foreach (CompoundGroup group in Owner.TimeSegments)
            {
                // Under NA, only groups whose first flag is set are kept; under SIM, only groups
                // whose first flag is clear are kept; any other analysis type keeps every group.
                // For example, a flagged group is dropped under SIM but yielded under NA.
                if ((Owner.GetQuanAnalysisType() == AlroliaQuanAnalysisTypes.NA && !group.GetFlagOne()) || (Owner.GetQuanAnalysisType() == AlroliaQuanAnalysisTypes.SIM && group.GetFlagOne()))
                {
                    continue;
                }

                // A group with two or more events yields one EventGroup per compound entry, each
                // carrying the whole event list. A group with no entries yields nothing on this
                // path.
                if (1 < group.GetEventInfos().Count)
                {
                    foreach (CompoundIdentity current in group.GetEntries())
                    {
                        yield return new EventGroup(group.GetEventInfos(), current.GetCompoundTable(), current.IdentTable, current.GetIndex(), group.GetFlagTwo());
                    }

                    continue;
                }

                // From here the group must hold exactly one event; Single throws
                // InvalidOperationException for a group with zero events.
                MassEventInfo singleEvent = group.GetEventInfos().Single();
                // With no entries, the event alone becomes a plain chromatogram item; the loop
                // below then runs zero times.
                if (group.GetEntries().Count == 0)
                {
                    yield return new ChromatogramItem(singleEvent);
                }

                // When several compounds share the single event, every peak gets the "(*)" marker,
                // so three entries yield three peaks each marked "(*)". A lone entry gets an empty
                // string.
                bool isSingle = (group.GetEntries().Count == 1);
                foreach (CompoundIdentity current2 in group.GetEntries())
                {
                    string arg4;
                    if (!isSingle)
                    {
                        arg4 = "(*)";
                    }
                    else
                    {
                        arg4 = string.Empty;
                    }

                    yield return new IdentifiedPeak(singleEvent, current2.GetCompoundTable(), current2.IdentTable, current2.GetIndex(), group.GetFlagTwo(), arg4);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Key formed from start m/z, polarity and segment. Through EventKey it reports an end m/z of
    /// 0, and EventIndex always returns 0. The setters change fields used by GetHashCode, so an
    /// instance must not be mutated while it sits in a hash-based collection.
    /// </summary>
    public sealed class MzRange : EventKey, System.IEquatable<MzRange>
    {
        private int startMz;

        private Polarities polarity;

        private short segment;

        internal MzRange(MassEventInfo eventInfo)
            : this(eventInfo.StartMz, eventInfo.Polarity, eventInfo.Segment)
        {
        }

        public MzRange(int startMz, Polarities polarity, short segment)
        {
            this.startMz = startMz;
            this.polarity = polarity;
            this.segment = segment;
        }

        protected MzRange(MzRange other)
        {
            startMz = other.startMz;
            polarity = other.polarity;
            segment = other.segment;
        }

        protected System.Type RuntimeType()
        {
            return typeof(MzRange);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int StartMz()
        {
            return startMz;
        }

        public void SetStartMz(int startMz)
        {
            this.startMz = startMz;
        }

        int EventKey.GetStartMz() => startMz;

        int EventKey.GetEndMz() => 0;

        public Polarities GetPolarity()
        {
            return polarity;
        }

        public void SetPolarity(Polarities polarity)
        {
            this.polarity = polarity;
        }

        public short GetSegment()
        {
            return segment;
        }

        public void SetSegment(short segment)
        {
            this.segment = segment;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int EventIndex()
        {
            return 0;
        }

        /// <summary>
        /// Produces text such as "Event { Mz = 150, Polarity = &lt;enum name&gt;, Segment = 2,
        /// Event = 0 }". PrintMembers always returns true, so the trailing space is always written.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("Event");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Mz = ");
            builder.Append(StartMz().ToString());
            builder.Append(", Polarity = ");
            builder.Append(GetPolarity().ToString());
            builder.Append(", Segment = ");
            builder.Append(GetSegment().ToString());
            builder.Append(", Event = ");
            builder.Append(EventIndex().ToString());
            return true;
        }

        public static bool operator !=(MzRange first, MzRange second)
        {
            return !(first == second);
        }

        public static bool operator ==(MzRange first, MzRange second)
        {
            // True when both sides are the same reference, both null included. Otherwise the left
            // side must be non-null and Equals must accept the right side, so null == instance is
            // false.
            return object.ReferenceEquals(first, second) || ((object)first != null && first.Equals(second));
        }

        public override int GetHashCode()
        {
            // Mixes the type hash with each field through the multiplier -1521134295, wrapping on
            // overflow in the default unchecked context. Instances with equal fields hash equally,
            // which keeps this consistent with Equals.
            return ((EqualityComparer<System.Type>.Default.GetHashCode(RuntimeType()) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(startMz)) * -1521134295 + EqualityComparer<Polarities>.Default.GetHashCode(polarity)) * -1521134295 + EqualityComparer<short>.Default.GetHashCode(segment);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MzRange);
        }

        public bool Equals(MzRange other)
        {
            // RuntimeType always returns typeof(MzRange), so between two MzRange objects only the
            // three fields decide equality.
            return object.ReferenceEquals(this, other) || ((object)other != null && RuntimeType() == other.RuntimeType() && EqualityComparer<int>.Default.Equals(startMz, other.startMz) && EqualityComparer<Polarities>.Default.Equals(polarity, other.polarity) && EqualityComparer<short>.Default.Equals(segment, other.segment));
        }

        /// <summary>
        /// The copy constructor copies three value-type fields, so the clone changes independently
        /// of the original.
        /// </summary>
        public MzRange Clone()
        {
            return new MzRange(this);
        }

        public void Deconstruct(out int startMz, out Polarities polarity, out short segment)
        {
            startMz = StartMz();
            polarity = GetPolarity();
            segment = GetSegment();
        }
    }

    /// <summary>
    /// Pairs one mass event with an identification record and a display label. Equality and hashing
    /// cover all three fields, using whatever equality MassEventInfo and IdentTableRecord define.
    /// </summary>
    private sealed class EventEntry : System.IEquatable<EventEntry>
    {
        private MassEventInfo info;

        private IdentTableRecord table;

        private string label;

        private static readonly char[] Separators = new char[] { '/' };

        /// <summary>
        /// A non-blank title is split on '/', zero-length pieces are dropped, and each piece is
        /// trimmed, giving one entry per piece: "A / B//C" gives labels "A", "B" and "C". A
        /// whitespace-only piece survives the split and trims to an empty label. Select is lazy, so
        /// every enumeration builds new entries.
        /// </summary>
        internal static IEnumerable<EventEntry> ParseEntries(ChromGroup group)
        {
            if (!string.IsNullOrWhiteSpace(group.GetContext().GetTitle()))
            {
                return group.GetContext().GetTitle().Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(text => new EventEntry(group.GetEventInfo(), group.GetContext(), text.Trim()));
            }

            // Without a title there is exactly one entry, labelled "{kind}/{start}". A start of
            // null or 0.0 both become "{kind}/null", because GetValueOrDefault maps null to 0.
            // string.Format here uses the current culture, so the decimal separator of a value
            // such as 2.5 follows the locale.
            IEnumerable<EventEntry> enumerable = new EventEntry[1]
            {
                new EventEntry(group.GetEventInfo(), group.GetContext(), (group.GetContext().GetStart().GetValueOrDefault() == 0.0) ? string.Format("{0}/null", group.GetContext().GetKind()) : string.Format("{0}/{1}", group.GetContext().GetKind(), group.GetContext().GetStart()))
            };
            return enumerable;
        }

        public EventEntry(MassEventInfo info, IdentTableRecord table, string label)
        {
            this.info = info;
            this.table = table;
            this.label = label;
        }

        protected EventEntry(EventEntry other)
        {
            info = other.info;
            table = other.table;
            label = other.label;
        }

        protected System.Type ConcreteType
        {
            get
            {
                return typeof(EventEntry);
            }
        }

        public MassEventInfo GetInfo()
        {
            return info;
        }

        public void SetInfo(MassEventInfo info)
        {
            this.info = info;
        }

        public IdentTableRecord GetTable()
        {
            return table;
        }

        public void SetTable(IdentTableRecord table)
        {
            this.table = table;
        }

        public string Label
        {
            get
            {
                return label;
            }
            init
            {
                label = value;
            }
        }

        public void Deconstruct(out MassEventInfo info, out IdentTableRecord table, out string label)
        {
            info = GetInfo();
            table = GetTable();
            label = Label;
        }

        /// <summary>
        /// Label joined by "_" to the event text from ChromatogramHelper.FormatEvent, e.g. "A_"
        /// followed by that text.
        /// </summary>
        public override string ToString()
        {
            return Label + "_" + ChromatogramHelper.FormatEvent(GetInfo());
        }

        private bool AppendFields(StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("EINFO = ");
            builder.Append(GetInfo());
            builder.Append(", CINFO = ");
            builder.Append(GetTable());
            builder.Append(", ExposeName = ");
            builder.Append(Label);
            return true;
        }

        public static bool operator !=(EventEntry left, EventEntry right)
        {
            return !(left == right);
        }

        public static bool operator ==(EventEntry left, EventEntry right)
        {
            return object.ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            return ((EqualityComparer<System.Type>.Default.GetHashCode(ConcreteType) * -1521134295 + EqualityComparer<MassEventInfo>.Default.GetHashCode(info)) * -1521134295 + EqualityComparer<IdentTableRecord>.Default.GetHashCode(table)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(label);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EventEntry);
        }

        public bool Equals(EventEntry other)
        {
            return object.ReferenceEquals(this, other) || ((object)other != null && ConcreteType == other.ConcreteType && EqualityComparer<MassEventInfo>.Default.Equals(info, other.info) && EqualityComparer<IdentTableRecord>.Default.Equals(table, other.table) && EqualityComparer<string>.Default.Equals(label, other.label));
        }

        public EventEntry Clone()
        {
            return new EventEntry(this);
        }
    }

    /// <summary>
    /// Both element and context must be assigned before ParsePeak is called, since every record
    /// reads IDs through them.
    /// </summary>
    private sealed class XmlPeakParser
    {
        public System.Xml.Linq.XElement element;

        public EventXmlContext context;

        /// <summary>
        /// Combines IDs from three XML levels: the context's element, this element and the peak.
        /// MasterIndex is passed through as raw text and is null when that child element is absent.
        /// </summary>
        internal IdentTableRecord ParsePeak(System.Xml.Linq.XElement peak)
        {
            double threshold;
            double width;
            double tail;
            double drift;
            // A missing ID attribute throws here, and so does one that is not a short. The
            // optional numeric elements become null when absent or unparsable. TryParse reads them
            // with the invariant culture, whatever the machine's locale.
            return new IdentTableRecord(short.Parse(context.element.Attribute("ID").Value), short.Parse(element.Attribute("ID").Value), short.Parse(peak.Attribute("ID").Value), element.Element("MasterIndex")?.Value, double.TryParse(peak.Element("Threshold")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out threshold) ? threshold : (double?)null, double.TryParse(peak.Element("Width")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width) ? width : (double?)null, double.TryParse(peak.Element("Tail........")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tail) ? tail : (double?)null, double.TryParse(peak.Element("Drift...MSConverter.2.5.exe")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out drift) ? drift : (double?)null);
        }
    }

    /// <summary>
    /// TimeIndex must be created before BuildIndex runs. For each peak width point it maps to the
    /// latest retention time seen and that time's position in the lists.
    /// </summary>
    private sealed class AveragingState
    {
        public System.Collections.Generic.SortedDictionary<int, System.ValueTuple<int, int>> TimeIndex;

        internal void BuildIndex(MassChromatogramObject chromatogramObject)
        {
            CollectionHelper.ForEachItem<int>(Enumerable.Range(0, chromatogramObject.RetTimeList.Length), delegate (int index)
            {
                // Points whose ratio is not above zero are skipped. When AbsBgndRatioList is null,
                // the lifted comparison gives false and nothing is indexed. PeakWidthPointList and
                // AbsBgndRatioList need at least RetTimeList.Length items.
                if (chromatogramObject.AbsBgndRatioList?[index] > 0f)
                {
                    int peakWidthPoint = chromatogramObject.PeakWidthPointList[index];
                    int key = chromatogramObject.RetTimeList[index];
                    // Keeps the larger time; because the comparison is strict, an equal time
                    // leaves the earlier index in place. With width points [5,5,7], times
                    // [10,30,20] and all ratios positive, TimeIndex becomes {5:(30,1), 7:(20,2)}.
                    if (!TimeIndex.ContainsKey(peakWidthPoint) || TimeIndex[peakWidthPoint].Item1 < key)
                    {
                        TimeIndex[peakWidthPoint] = new System.ValueTuple<int, int>(key, index);
                    }
                }
            });
        }
    }

    private sealed class MsExportContext
    {
        public ChromatogramBuilder owner;

        public MassEventInfo firstEvent;

        public MassEventInfo lastEvent;

        public int channelIndex;

        public uint ordinal;

        /// <summary>
        /// The owner's UseOptimizedPeak setting chooses which validity test applies, the
        /// optimized-peak check or the base-peak check.
        /// </summary>
        internal bool IsInRange(MassEventInfo eventInfo)
        {
            if (!owner.UseOptimizedPeak())
            {
                return ChromatogramHelper.IsBasePeakValid(eventInfo);
            }

            return ChromatogramHelper.IsOptimizedPeakValid(eventInfo);
        }

        /// <summary>
        /// Keeps the event with the smallest EndRt as firstEvent and the one with the largest
        /// StartRt as lastEvent. Strict comparisons mean ties keep the event seen earlier: EndRt
        /// values 5, 3, 3 leave the second event as firstEvent. Returns the event keyed by its
        /// (segment, event) pair.
        /// </summary>
        internal System.ValueTuple<System.ValueTuple<short, short>, MassEventInfo> TrackEvent(MassEventInfo eventInfo)
        {
            if (firstEvent == null || eventInfo.EndRt < firstEvent.EndRt)
            {
                firstEvent = eventInfo;
            }

            if (lastEvent == null || lastEvent.StartRt < eventInfo.StartRt)
            {
                lastEvent = eventInfo;
            }

            return new System.ValueTuple<System.ValueTuple<short, short>, MassEventInfo>(new System.ValueTuple<short, short>(eventInfo.Segment, eventInfo.Event), eventInfo);
        }

        /// <summary>
        /// Each call asks the owner's factory for a new source for channelIndex. The detector type
        /// and ordinal are set between Initialize and Complete.
        /// </summary>
        internal ChartSource CreateChromatogram()
        {
            ChartSource chartSource = owner.GetChartSourceFactory().Create(channelIndex);
            chartSource.Initialize();
            chartSource.SetDetectorType(AlroliaDetectorTypes.MS);
            chartSource.SetOrdinal(ordinal);
            chartSource.Complete();
            return chartSource;
        }
    }

    private sealed class ChromatogramHolder
    {
        public LSSChromatogramObject Source;

        /// <summary>
        /// Index times Interval, added to StartRT, then passed through ConvertTime. With StartRT
        /// 1000, Interval 500 and index 3, the value before conversion is 2500. Source must be
        /// assigned first.
        /// </summary>
        internal double ToRetentionTime(int index)
        {
            return ConvertTime((double)Source.StartRT + (double)index * Source.Interval);
        }

        internal double ToIntensity(double value)
        {
            return value * (double)Source.IntensityMultiplier;
        }
    }

    private sealed class SampleInfoContext
    {
        public SampleInfoOptionObject sampleInfo;

        /// <summary>
        /// Uses reflection to read the properties named "SP{index}" and "SN{index}", so index 3
        /// reads SP3 and SN3. A missing property, or one whose value is not a string, gives null;
        /// other values pass through DecodeUtf8.
        /// </summary>
        internal StringPair<string, string> ReadPair(int index)
        {
            string text = $"SP{index}";
            string text2 = $"SN{index}";
            string text3 = sampleInfo.GetType().GetProperty(text)?.GetValue(sampleInfo) as string;
            string item = (text3 == null) ? null : ChromatogramHelper.DecodeUtf8(text3);
            string text4 = sampleInfo.GetType().GetProperty(text2)?.GetValue(sampleInfo) as string;
            string item2 = (text4 == null) ? null : ChromatogramHelper.DecodeUtf8(text4);
            return new StringPair<string, string>(item, item2);
        }
    }

    private sealed partial class PdaExportContext
    {
        public ChromatogramBuilder Owner;

        public LSSChromatogramObject result;

        public bool advanced;

        public LSSChromatogramObject reference;

        public double interval;

        public ChartSource source;

        /// <summary>
        /// Passes the key's second part, then its first part, together with the advanced flag. The
        /// result is returned only when the call succeeds and ChromList holds more than one
        /// chromatogram. A count of 1, a null list or a failed call returns null, yet the result
        /// field still holds whatever the call wrote.
        /// </summary>
        internal LSSChromatogramObject LoadChromatogram(DerivativeKey<short, int> key)
        {
            if (Owner.dataObject.LSSData.PDAChromatogram.GetPDAChromatogramAdvanced(out result, key.GetSecond(), key.GetFirst(), advanced) == IoModuleResult.Success)
            {
                int num = 1;
                int? num2 = result?.ChromList?.Count;
                if (num < (num2).GetValueOrDefault() & num2.HasValue)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// The cast truncates toward zero: StartRT 100, interval 0.5 and index 3 give 101.5, which
        /// becomes 101. Reference must be assigned first.
        /// </summary>
        internal int ToTime(int index)
        {
            return (int)((double)reference.StartRT + interval * (double)index);
        }
    }

    /// <summary>
    /// Named group of event entries with start and end indexes. Equality compares the events list
    /// by reference, because List&lt;T&gt; keeps object equality, so two groups with equal contents
    /// in separate lists are unequal.
    /// </summary>
    private sealed class EventGroup2 : System.IEquatable<EventGroup2>
    {
        private GroupKey source;

        private string name;

        private int startIndex;

        private int endIndex;

        private List<EventEntry> events;

        /// <summary>
        /// Takes the first entry's StartRt and the last entry's EndRt, which assumes the list is in
        /// time order. Returns null for a null or empty list.
        /// </summary>
        internal RetentionWindow TimeRange
        {
            get
            {
                if ((GetEvents()?.Count ?? 0) != 0)
                {
                    return new RetentionWindow(GetEvents().First().GetInfo()
                        .StartRt, GetEvents().Last()
                        .GetInfo()
                        .EndRt);
                }

                return null;
            }
        }

        public EventGroup2(GroupKey source, string name, int startIndex, int endIndex, List<EventEntry> events)
        {
            this.source = source;
            this.name = name;
            this.startIndex = startIndex;
            this.endIndex = endIndex;
            this.events = events;
        }

        internal List<CeRecord> ToRecords()
        {
            return GetEvents().Select((EventEntry cbo) => new CeRecord(cbo.GetInfo())).ToList();
        }

        /// <summary>
        /// Writes the six fields joined by "_" and then one "scan_{scan}_mz_{mz}_int_{intensity}"
        /// item per entry, separated by ", ". The events list must not be null, because Count and
        /// ToRecords both read it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", GetSource(), Name, TimeRange, GetStartIndex(), GetEndIndex(), GetEvents().Count) + string.Join(", ", from CeRecord y in ToRecords()
                                                                                                                                                  select (string.Format("scan_{0}_mz_{1}_int_{2}", y.GetScan(), y.GetMz(), y.GetIntensity())));
        }

        protected System.Type ConcreteType
        {
            get
            {
                return typeof(EventGroup2);
            }
        }

        public GroupKey GetSource()
        {
            return source;
        }

        public void SetSource(GroupKey source)
        {
            this.source = source;
        }

        public string Name
        {
            get
            {
                return name;
            }
            init
            {
                name = value;
            }
        }

        public int GetStartIndex()
        {
            return startIndex;
        }

        public void SetStartIndex(int startIndex)
        {
            this.startIndex = startIndex;
        }

        public int GetEndIndex()
        {
            return endIndex;
        }

        public void SetEndIndex(int endIndex)
        {
            this.endIndex = endIndex;
        }

        public List<EventEntry> GetEvents()
        {
            return events;
        }

        public void SetEvents(List<EventEntry> events)
        {
            this.events = events;
        }

        private bool AppendFields(StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("PeakId = ");
            builder.Append(GetSource());
            builder.Append(", PeakName = ");
            builder.Append(Name);
            builder.Append(", Index = ");
            builder.Append(GetStartIndex().ToString());
            builder.Append(", PeakWidthPoint = ");
            builder.Append(GetEndIndex().ToString());
            builder.Append(", DERTINFOs = ");
            builder.Append(GetEvents());
            return true;
        }

        public static bool operator !=(EventGroup2 left, EventGroup2 right)
        {
            return !(left == right);
        }

        public static bool operator ==(EventGroup2 left, EventGroup2 right)
        {
            return object.ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            return ((((EqualityComparer<System.Type>.Default.GetHashCode(ConcreteType) * -1521134295 + EqualityComparer<GroupKey>.Default.GetHashCode(source)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(startIndex)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(endIndex)) * -1521134295 + EqualityComparer<List<EventEntry>>.Default.GetHashCode(events);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EventGroup2);
        }

        public bool Equals(EventGroup2 other)
        {
            return object.ReferenceEquals(this, other) || ((object)other != null && ConcreteType == other.ConcreteType && EqualityComparer<GroupKey>.Default.Equals(source, other.source) && EqualityComparer<string>.Default.Equals(name, other.name) && EqualityComparer<int>.Default.Equals(startIndex, other.startIndex) && EqualityComparer<int>.Default.Equals(endIndex, other.endIndex) && EqualityComparer<List<EventEntry>>.Default.Equals(events, other.events));
        }

        /// <summary>
        /// The clone shares the same events list, so it compares equal to the original, and changes
        /// to the list show through both.
        /// </summary>
        public EventGroup2 Clone()
        {
            return new EventGroup2(this);
        }

        public void Deconstruct(out GroupKey source, out string name, out int startIndex, out int endIndex, out List<EventEntry> events)
        {
            source = GetSource();
            name = Name;
            startIndex = GetStartIndex();
            endIndex = GetEndIndex();
            events = GetEvents();
        }

        protected EventGroup2(EventGroup2 other)
        {
            source = other.source;
            name = other.name;
            startIndex = other.startIndex;
            endIndex = other.endIndex;
            events = other.events;
        }
    }

    private sealed partial class GroupFactory
    {
        /// <summary>
        /// Returns a lazy pipeline. Entries are stably ordered by segment, each one is tagged by
        /// AssignOrdinal, tags are grouped by the ordinal, and each group goes to
        /// BuildSegmentGroup. The SegmentGrouping fields start at -1, -1 and 0 once per call, and
        /// every enumeration of the result uses that same object. GroupBy reads the whole ordered
        /// input before it yields the first group.
        /// </summary>
        internal IEnumerable<EventGroup2> CreateGroups(IGrouping<GroupKey, EventEntry> grouping, int index)
        {
            SegmentGrouping segmentGrouping = new SegmentGrouping();
            segmentGrouping.channel = this;
            segmentGrouping.group = grouping;
            segmentGrouping.index = index;
            segmentGrouping.prevSegment = -1;
            segmentGrouping.prevEndRt = -1;
            segmentGrouping.ordinal = 0;
            return segmentGrouping.group.OrderBy((EventEntry cbo) => cbo.GetInfo().Segment)
                .Select((EventEntry entry) => segmentGrouping.AssignOrdinal(entry))
                .GroupBy((ValueTuple<EventEntry, int, GroupKey> cor) => cor.Item2)
                .Select((IGrouping<int, ValueTuple<EventEntry, int, GroupKey>> cbk) => segmentGrouping.BuildSegmentGroup(cbk));
        }
    }
}
