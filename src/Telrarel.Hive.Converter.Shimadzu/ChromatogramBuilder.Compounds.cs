/*
 * Loads PDA spectra into spectrum records and picks, for a named group of method data, the
 * compound entry that best represents it. It also defines the small value types used along the way
 * as keys and results. PeakSelector.FindBestPeak gathers the group's active compounds and prefers
 * a single case-insensitive name match. Failing that, it joins the candidates to events on
 * (StartMz, EndMz, Event), takes the first joined row that has a usable event, and stores that
 * event's CE record in its options field. The helper classes keep state between calls of their
 * instance methods, which are handed to LINQ as delegates, so their fields must be set before
 * those methods run. The record-style types compare by value over all their fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
  private sealed partial class PdaExportContext
  {
    internal void LoadSpectrum(int retentionTimeMs, int index)
    {
      // The source is addressed with index + 1, so a zero-based index of 0 reads spectrum 1.
      SpectrumRecord record = this.source.GetSpectrum((uint)(index + 1));
      // Every path below reaches EndUpdate, so a normal return always closes the update begun
      // here.
      record.BeginUpdate();
      record.SetRetentionTime(new double?(ChromatogramBuilder.GetRetentionTime(retentionTimeMs)));
      PDASpectrumObject pdaSpectrum;
      bool loaded = false;
      // Loading counts only if the PDA lookup for this retention time succeeds and the spectrum
      // holds points; any other outcome falls through to the empty-points branch.
      if (this.Owner.dataObject.LSSData.PDASpectrum.GetPDASpectrum(out pdaSpectrum, retentionTimeMs, 0) == IoModuleResult.Success)
      {
        int noPoints = 0;
        uint? totalPoints = pdaSpectrum?.TotalPoints;
        // The test needs HasValue because a null spectrum object makes TotalPoints null and
        // GetValueOrDefault returns 0; with noPoints fixed at 0 this means "at least one point".
        if ((uint)noPoints < totalPoints.GetValueOrDefault() & totalPoints.HasValue)
        {
          // Wavelengths are stored as integers and scaled by 0.01 on the way in, so a stored 25400
          // becomes 254.0; the intensity list is copied as is.
          record.SetPoints(pdaSpectrum.WavelengthDataList.Select(((Func<int, double>)((int wavelength) => (double)wavelength * 0.01))).ToArray(), pdaSpectrum.SpectrumDataList.ToArray(), false);
          loaded = true;
        }
      }
      // A record with no loaded spectrum still gets explicit empty arrays, so it never keeps
      // points from before this call.
      if (!loaded)
      {
        record.SetPoints(new double[0], new double[0], false);
      }
      record.EndUpdate();
    }
  }

  /// <summary>
  /// Holds the state for choosing one compound for a group: the group, the chosen peak, the CE
  /// record found for it, and two lazily cached filter delegates.
  /// </summary>
  private sealed class PeakSelector
  {
    public IGrouping<string, MethodData> group;

    public CeRecord options;

    public CompoundEntry peak;

    /// <summary>
    /// Built on first use from MatchesGroupName and reused afterwards; because the delegate reads
    /// this.group at call time, a later change of group is still seen.
    /// </summary>
    public Func<CompoundEntry, bool> compoundFilter;

    public Func<EventEntry, bool> eventFilter;

    internal CompoundEntry FindBestPeak()
    {
      // Distinct collapses a compound that several MethodData items in the group share, so it is
      // counted only once. With no candidates at all the method returns null at once and leaves
      // options unchanged.
      List<CompoundEntry> candidates = this.group.SelectMany(DelegateCache.Instance.ActiveCompounds).Distinct().ToList();
      if (candidates.Count == 0)
      {
        return null;
      }

      // Name matching decides three cases: exactly one match is returned at once; several matches
      // narrow the candidates; no match keeps all candidates for the event join below.
      List<CompoundEntry> nameMatches = candidates.Where(this.compoundFilter ?? (this.compoundFilter = this.MatchesGroupName)).ToList();
      if (nameMatches.Count == 1)
      {
        return nameMatches.Single();
      }

      if (1 < nameMatches.Count)
      {
        candidates = nameMatches;
      }

      (EventEntry, EventGroup2, CompoundEntry, int) bestRow = candidates.Join<CompoundEntry, (EventEntry, EventGroup2), (int, int, short), (EventEntry, EventGroup2, CompoundEntry)>(
          this.group.SelectMany(DelegateCache.Instance.PairEntriesWithLinks),
          DelegateCache.Instance.KeyOfCompound,
          ((EventEntry, EventGroup2) eventRow) => (eventRow.Item1.GetInfo().StartMz, eventRow.Item1.GetInfo().EndMz, eventRow.Item1.GetInfo().Event),
          (CompoundEntry compound, (EventEntry, EventGroup2) eventRow) => (eventRow.Item1, eventRow.Item2, compound))
        .Select(((EventEntry, EventGroup2, CompoundEntry) row) =>
        {
          EventDistanceContext distanceContext = new EventDistanceContext();
          distanceContext.row = row;
          // Each row gets its smallest candidate distance. For example, distances 30 and 5 give 5,
          // and a row with no candidate event gets int.MaxValue through DefaultIfEmpty.
          int distance = distanceContext.row.Item2.GetEvents().Where(distanceContext.IsCandidate).Select(distanceContext.GetDistance).DefaultIfEmpty(int.MaxValue).OrderBy((int rtDistance) => rtDistance).First();
          return (distanceContext.row.Item1, distanceContext.row.Item2, distanceContext.row.Item3, distance);
        })
        .DefaultIfEmpty((null, null, null, int.MaxValue)).First();
      // Item4 is int.MaxValue both when no join row matched (DefaultIfEmpty then supplies a tuple
      // with null items and int.MaxValue) and when a row had no candidate event, so this test
      // passes only for a joined row with a usable event.
      if (bestRow.Item4 != int.MaxValue)
      {
        // options is overwritten only when a usable row was found, so a failed search keeps
        // whatever CE record was there before.
        this.options = ChromatogramFactory.CreateCeRecord(bestRow.Item1.GetInfo());
      }

      if (bestRow.Item4 != int.MaxValue)
      {
        return bestRow.Item3;
      }

      return null;
    }

    /// <summary>
    /// Compares the compound table's name to the group key with invariant culture and no case, so
    /// "caffeine" matches "Caffeine".
    /// </summary>
    internal bool MatchesGroupName(CompoundEntry compound)
    {
      return string.Equals(compound.GetCompoundTable().Name, this.group.Key, 
        StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Requires peak to be set first. It returns the first event in the segment that passes the
    /// filter, or null if none does; the filter defaults to IsInEventWindow and is cached after the
    /// first call.
    /// </summary>
    internal EventEntry FindEventSlot(MethodData methodData)
    {
      return methodData.GetSegment().GetEvents().FirstOrDefault(this.eventFilter ?? (this.eventFilter = this.IsInEventWindow));
    }

    /// <summary>
    /// True when the event number equals the peak's EventNo and the peak's Rt lies within StartRt
    /// to EndRt, both ends inclusive. With a window of 100 to 200, an Rt of 200 passes and 201
    /// fails.
    /// </summary>
    internal bool IsInEventWindow(EventEntry entry)
    {
      return entry.GetInfo().Event == this.peak.GetCompoundTable().EventNo && entry.GetInfo().StartRt <= 
        this.peak.GetCompoundTable().Rt && this.peak.GetCompoundTable().Rt <= entry.GetInfo().EndRt;
    }

    internal bool IsSameEvent(EventEntry entry)
    {
      return entry.GetInfo().Event == this.peak.GetCompoundTable().EventNo;
    }

    /// <summary>
    /// Distance to the nearer window edge. With StartRt 100, EndRt 200 and Rt 250, the result is
    /// min(150, 50) = 50.
    /// </summary>
    internal int RtDistance(EventEntry entry)
    {
      return Math.Min(Math.Abs(entry.GetInfo().StartRt - this.peak.GetCompoundTable().Rt), 
        Math.Abs(entry.GetInfo().EndRt - this.peak.GetCompoundTable().Rt));
    }

    /// <summary>
    /// Uses the group key as the hit's name and passes isPrimary as false, together with whatever
    /// options FindBestPeak left behind.
    /// </summary>
    internal CompoundHit CreateEntry(MethodData methodData)
    {
      return new CompoundHit(this.group.Key, methodData.GetSegment(), this.peak, false, this.options);
    }
  }

  /// <summary>
  /// Holds a retention-time window and its peak list so that IsWithinRtWindow and CreateResult can
  /// be passed as delegates.
  /// </summary>
  private sealed class RtWindowFilter
  {
    public (short StartMz, short EndMz, bool IsNegative, int Group, int 
    Event, int StartRt, int EndRt, IEnumerable<MassEventInfo> EIList) rtWindow;

    public List<CompoundEntry> peaks;

    internal bool IsWithinRtWindow(CompoundEntry compound)
    {
      // Both bounds are inclusive, as in PeakSelector.IsInEventWindow.
      return this.rtWindow.StartRt <= compound.GetCompoundTable().Rt && compound.GetCompoundTable().Rt <= this.rtWindow.EndRt;
    }

    internal (MassEventInfo, uint?, List<CompoundEntry>, bool, bool) CreateResult(MassEventInfo info)
    {
      // The result carries 0 as the uint? count and false as the last flag; the peak list is
      // passed by reference, not copied.
      return (info, 0u, this.peaks, this.rtWindow.IsNegative, false);
    }
  }

  /// <summary>
  /// Treats two MassEventInfo objects as equal when all nine listed fields match, whatever their
  /// own Equals says.
  /// </summary>
  private sealed class MassEventInfoComparer : IEqualityComparer<MassEventInfo>
  {
    public bool Equals(MassEventInfo x, MassEventInfo y)
    {
      return x.Event == y.Event && x.Segment == y.Segment && 
        x.Channel == y.Channel && x.StartMz == y.StartMz && 
        x.EndMz == y.EndMz && x.StartRt == y.StartRt && 
        x.EndRt == y.EndRt && x.CE == y.CE && 
        x.Polarity == y.Polarity;
    }

    public int GetHashCode(MassEventInfo info)
    {
      // The hash XORs the same nine fields that Equals compares, so equal items always hash alike.
      // Because XOR is order-free, swapped values such as StartMz 5 and EndMz 9 against StartMz 9
      // and EndMz 5 give the same hash but stay unequal.
      return info.Event ^ info.Segment ^ info.Channel ^ info.StartMz ^ 
        info.EndMz ^ info.StartRt ^ info.EndRt ^ info.CE.GetHashCode() ^ 
        info.Polarity.GetHashCode();
    }
  }

  /// <summary>
  /// Key made of mass range, polarity, collision energy and segment. It has setters, so a key must
  /// not be changed while it sits in a hashed collection, because its hash would no longer match
  /// its bucket.
  /// </summary>
  public sealed class MassRangeKey : EventKey, IEquatable<ChromatogramBuilder.MassRangeKey>
  {
    private int startMz;

    private int endMz;

    private Polarities polarity;

    private double collisionEnergy;

    private short segment;

    public MassRangeKey(int startMz, int endMz, Polarities polarity, double collisionEnergy, short segment)
    {
      this.startMz = startMz;
      this.endMz = endMz;
      this.polarity = polarity;
      this.collisionEnergy = collisionEnergy;
      this.segment = segment;
    }

    /// <summary>
    /// Builds a key from event info, taking only the five fields the key holds; Event, Channel and
    /// retention times are dropped.
    /// </summary>
    internal MassRangeKey(MassEventInfo info) : this(info.StartMz, info.EndMz, info.Polarity, 
      info.CE, info.Segment)
    {
    }

    protected MassRangeKey(ChromatogramBuilder.MassRangeKey original)
    {
      this.startMz = original.startMz;
      this.endMz = original.endMz;
      this.polarity = original.polarity;
      this.collisionEnergy = original.collisionEnergy;
      this.segment = original.segment;
    }

    /// <summary>
    /// Equality and hashing both include this type, so a key only equals an object whose contract
    /// returns the same type.
    /// </summary>
    protected Type GetEqualityContract()
    {
      return typeof(ChromatogramBuilder.MassRangeKey);
    }

    public int GetStartMz()
    {
      return this.startMz;
    }

    public void SetStartMz(int value)
    {
      this.startMz = value;
    }

    public int GetEndMz()
    {
      return this.endMz;
    }

    public void SetEndMz(int value)
    {
      this.endMz = value;
    }

    public Polarities GetPolarity()
    {
      return this.polarity;
    }

    public void SetPolarity(Polarities value)
    {
      this.polarity = value;
    }

    public double GetCollisionEnergy()
    {
      return this.collisionEnergy;
    }

    public void SetCollisionEnergy(double value)
    {
      this.collisionEnergy = value;
    }

    public short GetSegment()
    {
      return this.segment;
    }

    public void SetSegment(short value)
    {
      this.segment = value;
    }

    /// <summary>
    /// Output is two resource strings, then the members, then a space and a closing brace.
    /// </summary>
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556079225));
      builder.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(builder))
      {
        builder.Append(' ');
      }

      builder.Append('}');
      return builder.ToString();
    }

    protected bool PrintMembers(StringBuilder builder)
    {
      // Throws InsufficientExecutionStackException instead of overflowing the stack if printing
      // recurses too deeply.
      RuntimeHelpers.EnsureSufficientExecutionStack();
      builder.Append(ResourceStrings.GetString(-1556079137));
      builder.Append(this.GetStartMz().ToString());
      builder.Append(ResourceStrings.GetString(-1556081712));
      builder.Append(this.GetEndMz().ToString());
      builder.Append(ResourceStrings.GetString(-1556079186));
      builder.Append(this.GetPolarity().ToString());
      builder.Append(ResourceStrings.GetString(-1556079248));
      builder.Append(this.GetCollisionEnergy().ToString());
      builder.Append(ResourceStrings.GetString(-1556079182));
      builder.Append(this.GetSegment().ToString());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.MassRangeKey left, ChromatogramBuilder.MassRangeKey right)
    {
      return !(left == right);
    }

    public static bool operator ==(ChromatogramBuilder.MassRangeKey left, ChromatogramBuilder.MassRangeKey right)
    {
      // Two null references are equal; a null left side with a non-null right side is unequal
      // without calling Equals.
      return (object)left == (object)right || (object)left != null && left.Equals(right);
    }

    public override int GetHashCode()
    {
      // Combines the hashes step by step, multiplying by -1521134295 before adding each field, in
      // the same field order that Equals uses.
      return ((((EqualityComparer<Type>.Default.GetHashCode(this.
        GetEqualityContract()) * -1521134295 + EqualityComparer<int>.
        Default.GetHashCode(this.startMz)) * -1521134295 + EqualityComparer<int>.
        Default.GetHashCode(this.endMz)) * -1521134295 + EqualityComparer<Polarities>.
        Default.GetHashCode(this.polarity)) * -1521134295 + EqualityComparer<double>.
        Default.GetHashCode(this.collisionEnergy)) * -1521134295 + EqualityComparer<short>.
        Default.GetHashCode(this.segment);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as ChromatogramBuilder.MassRangeKey);
    }

    public bool Equals(ChromatogramBuilder.MassRangeKey other)
    {
      // Collision energy is compared with EqualityComparer<double>, so two NaN values count as
      // equal here.
      return (object)this == (object)other || (object)other != null && this.GetEqualityContract() ==
        other.GetEqualityContract() && EqualityComparer<int>.Default.Equals(this.
        startMz, other.startMz) && EqualityComparer<int>.Default.Equals(this.endMz, other.endMz) &&
        EqualityComparer<Polarities>.Default.Equals(this.polarity, other.polarity) && EqualityComparer<
          double>.Default.Equals(this.collisionEnergy, other.collisionEnergy) && EqualityComparer<short>.Default.
        Equals(this.segment, other.segment);
    }

    /// <summary>
    /// The copy is shallow, but every field here is a value type, so the clone is fully independent
    /// of the original.
    /// </summary>
    public ChromatogramBuilder.MassRangeKey Clone()
    {
      return new ChromatogramBuilder.MassRangeKey(this);
    }

    public void Deconstruct(
      out int startMz, out int endMz, out Polarities polarity, out double collisionEnergy, out short segment)
    {
      startMz = this.GetStartMz();
      endMz = this.GetEndMz();
      polarity = this.GetPolarity();
      collisionEnergy = this.GetCollisionEnergy();
      segment = this.GetSegment();
    }
  }

  /// <summary>
  /// Carries numbering state across AssignOrdinal calls, so entries must be fed in order and one
  /// instance must not be shared between unrelated sequences.
  /// </summary>
  private sealed class SegmentGrouping
  {
    public int prevSegment;

    public int prevEndRt;

    public int ordinal;

    public IGrouping<GroupKey, EventEntry> group;

    public int index;

    public GroupFactory channel;

    /// <summary>
    /// An entry keeps the current ordinal only when its segment is the previous one plus 1 and its
    /// StartRt equals the previous EndRt; otherwise the ordinal is raised first. After segment 2
    /// ending at 500, segment 3 starting at 500 keeps the ordinal, and segment 3 starting at 600
    /// gets a new one.
    /// </summary>
    internal (EventEntry, int, GroupKey) AssignOrdinal(EventEntry entry)
    {
      (EventEntry, int, GroupKey) numbered = this.prevSegment != entry.GetInfo().Segment - 1 || this.prevEndRt != entry.GetInfo().StartRt ? (entry, 
        ++this.ordinal, this.group.Key) : (entry, this.ordinal, this.group.Key);
      // Recording the entry after numbering it makes the next entry compare against this one. On
      // the first call the defaults of 0 apply, so only a segment 1 entry starting at 0 keeps
      // ordinal 0.
      this.prevSegment = entry.GetInfo().Segment;
      this.prevEndRt = entry.GetInfo().EndRt;
      return numbered;
    }

    /// <summary>
    /// Takes the GroupKey from the first item, which always exists in a LINQ grouping. The label
    /// comes from channel, the position is index + 1 so it counts from one, and the grouping key is
    /// passed as the fourth argument.
    /// </summary>
    internal EventGroup2 BuildSegmentGroup(IGrouping<int, (EventEntry, int, GroupKey)> segmentGroup)
    {
      return new EventGroup2(segmentGroup.First().Item3, this.channel.Label, 
        this.index + 1, segmentGroup.Key, segmentGroup.Select(((Func<(EventEntry, int, GroupKey), EventEntry>)((
        (EventEntry, int, GroupKey) item) => item.Item1))).ToList());
    }
  }

  private sealed class CompoundGrouping
  {
    public IGrouping<uint, CompoundEntry> group;

    /// <summary>
    /// Pairs each compound's table with its group's key, so tables can be flattened without losing
    /// the key.
    /// </summary>
    internal (uint, MassCompoundTable) SelectCompoundTable(CompoundEntry compound)
    {
      return (this.group.Key, compound.GetCompoundTable());
    }
  }

  /// <summary>
  /// Value type for one identified peak. Equality and hashing cover all six fields, so two peaks
  /// equal only when every one of them matches.
  /// </summary>
  private sealed class IdentifiedPeak : ChromatogramRequest, IEquatable<ChromatogramBuilder.IdentifiedPeak>
  {
    private MassEventInfo eventInfo;

    private MassCompoundTable compoundTable;

    private MassIdentTable identTable;

    private int identIndex;

    private bool isFlagged;

    private string label;

    public IdentifiedPeak(MassEventInfo eventInfo, MassCompoundTable compoundTable, MassIdentTable identTable, 
      int identIndex, bool isFlagged, string label)
    {
      this.eventInfo = eventInfo;
      this.compoundTable = compoundTable;
      this.identTable = identTable;
      this.identIndex = identIndex;
      this.isFlagged = isFlagged;
      this.label = label;
    }

    protected IdentifiedPeak(ChromatogramBuilder.IdentifiedPeak original)
    {
      this.eventInfo = original.eventInfo;
      this.compoundTable = original.compoundTable;
      this.identTable = original.identTable;
      this.identIndex = original.identIndex;
      this.isFlagged = original.isFlagged;
      this.label = original.label;
    }

    protected Type EqualityContract
    {
      get
      {
        return typeof(ChromatogramBuilder.IdentifiedPeak);
      }
    }

    public MassEventInfo GetEventInfo()
    {
      return this.eventInfo;
    }

    public void SetEventInfo(MassEventInfo value)
    {
      this.eventInfo = value;
    }

    public MassCompoundTable GetCompoundTable()
    {
      return this.compoundTable;
    }

    public void SetCompoundTable(MassCompoundTable value)
    {
      this.compoundTable = value;
    }

    public MassIdentTable GetIdentTable()
    {
      return this.identTable;
    }

    public void SetIdentTable(MassIdentTable value)
    {
      this.identTable = value;
    }

    public int GetIdentIndex()
    {
      return this.identIndex;
    }

    public void SetIdentIndex(int value)
    {
      this.identIndex = value;
    }

    public bool GetIsFlagged()
    {
      return this.isFlagged;
    }

    public void SetIsFlagged(bool value)
    {
      this.isFlagged = value;
    }

    public string GetLabel()
    {
      return this.label;
    }

    public void SetLabel(string value)
    {
      this.label = value;
    }

    /// <summary>
    /// Returns null when either the compound table or the event info is missing. Otherwise it is
    /// true when StartMz equals StartMass and EndMz equals the negated EndMassRaw, converted to
    /// double.
    /// </summary>
    public bool? MatchesMassRange()
    {
      return this.GetCompoundTable() != null && this.GetEventInfo() != null ? new bool?(
        this.GetEventInfo().StartMz == this.GetCompoundTable().StartMass && this.GetEventInfo().
        EndMz == (double)(-this.GetCompoundTable().EndMassRaw)) : default (
        bool?);
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556078668));
      builder.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(builder))
      {
        builder.Append(' ');
      }

      builder.Append('}');
      return builder.ToString();
    }

    /// <summary>
    /// MatchesMassRange is printed last; when it is null, its ToString gives an empty string.
    /// </summary>
    protected bool PrintMembers(StringBuilder builder)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      builder.Append(ResourceStrings.GetString(-1556078691));
      builder.Append(this.GetEventInfo());
      builder.Append(ResourceStrings.GetString(-1556078738));
      builder.Append(this.GetCompoundTable());
      builder.Append(ResourceStrings.GetString(-1556078775));
      builder.Append(this.GetIdentTable());
      builder.Append(ResourceStrings.GetString(-1556078763));
      builder.Append(this.GetIdentIndex().ToString());
      builder.Append(ResourceStrings.GetString(-1556078790));
      builder.Append(this.GetIsFlagged().ToString());
      builder.Append(ResourceStrings.GetString(-1556078819));
      builder.Append(this.GetLabel());
      builder.Append(ResourceStrings.GetString(-1556079386));
      builder.Append(this.MatchesMassRange().ToString());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.IdentifiedPeak left, ChromatogramBuilder.IdentifiedPeak right)
    {
      return !(left == right);
    }

    public static bool operator ==(ChromatogramBuilder.IdentifiedPeak left, ChromatogramBuilder.IdentifiedPeak right)
    {
      return (object)left == (object)right || (object)left != null && left.Equals(right);
    }

    public override int GetHashCode()
    {
      // The event info, compound table and ident table are hashed with their default comparers,
      // not with MassEventInfoComparer.
      return (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + 
        EqualityComparer<MassEventInfo>.Default.GetHashCode(this.eventInfo)) * -1521134295 + 
        EqualityComparer<MassCompoundTable>.Default.GetHashCode(this.compoundTable)) * -1521134295 + 
        EqualityComparer<MassIdentTable>.Default.GetHashCode(this.identTable)) * -1521134295 + 
        EqualityComparer<int>.Default.GetHashCode(this.identIndex)) * -1521134295 + EqualityComparer<
        bool>.Default.GetHashCode(this.isFlagged)) * -1521134295 + EqualityComparer<string>.
        Default.GetHashCode(this.label);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as ChromatogramBuilder.IdentifiedPeak);
    }

    public bool Equals(ChromatogramBuilder.IdentifiedPeak other)
    {
      return (object)this == (object)other || (object)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<
        MassEventInfo>.Default.Equals(this.eventInfo, other.eventInfo) && EqualityComparer<
          MassCompoundTable>.Default.Equals(this.compoundTable, other.compoundTable) && EqualityComparer<
            MassIdentTable>.Default.Equals(this.identTable, other.identTable) && EqualityComparer<int>.
        Default.Equals(this.identIndex, other.identIndex) && EqualityComparer<bool>.Default.
        Equals(this.isFlagged, other.isFlagged) && EqualityComparer<string>.Default.Equals(this.
        label, other.label);
    }

    public ChromatogramBuilder.IdentifiedPeak Clone()
    {
      return new ChromatogramBuilder.IdentifiedPeak(this);
    }

    public void Deconstruct(out MassEventInfo eventInfo, out MassCompoundTable compoundTable, 
      out MassIdentTable identTable, out int identIndex, out bool isFlagged, out string label)
    {
      eventInfo = this.GetEventInfo();
      compoundTable = this.GetCompoundTable();
      identTable = this.GetIdentTable();
      identIndex = this.GetIdentIndex();
      isFlagged = this.GetIsFlagged();
      label = this.GetLabel();
    }
  }

  /// <summary>
  /// Pairs a segment with its peaks. Peaks are compared as a List, which has no value equality, so
  /// two instances with equal contents in different lists are unequal.
  /// </summary>
  private sealed class MethodData : IEquatable<ChromatogramBuilder.MethodData>
  {
    private EventGroup2 segment;

    private List<CompoundEntry> peaks;

    /// <summary>
    /// Stores the given list itself; changes the caller makes to it later show up here.
    /// </summary>
    public MethodData(EventGroup2 segment, List<CompoundEntry> peaks)
    {
      this.segment = segment;
      this.peaks = peaks;
    }

    /// <summary>
    /// The IEnumerable overload copies through ToList, but a List argument binds to the public
    /// constructor and is not copied.
    /// </summary>
    internal MethodData(EventGroup2 segment, IEnumerable<CompoundEntry> peaks) : this(segment, peaks.ToList())
    {
    }

    /// <summary>
    /// Used by Clone. The clone shares the original's peak list, so adding to one changes the
    /// other, and the two still compare equal.
    /// </summary>
    protected MethodData(ChromatogramBuilder.MethodData original)
    {
      this.segment = original.segment;
      this.peaks = original.peaks;
    }

    protected Type EqualityContract
    {
      get
      {
        return typeof(ChromatogramBuilder.MethodData);
      }
    }

    public EventGroup2 GetSegment()
    {
      return this.segment;
    }

    public void SetSegment(EventGroup2 value)
    {
      this.segment = value;
    }

    public List<CompoundEntry> GetPeaks()
    {
      return this.peaks;
    }

    public void SetPeaks(List<CompoundEntry> value)
    {
      this.peaks = value;
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556079660));
      builder.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(builder))
      {
        builder.Append(' ');
      }

      builder.Append('}');
      return builder.ToString();
    }

    protected bool PrintMembers(StringBuilder builder)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      builder.Append(ResourceStrings.GetString(-1556079739));
      builder.Append(this.GetSegment());
      builder.Append(ResourceStrings.GetString(-1556079767));
      builder.Append(this.GetPeaks());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.MethodData left, ChromatogramBuilder.MethodData right)
    {
      return !(left == right);
    }

    public static bool operator ==(ChromatogramBuilder.MethodData left, ChromatogramBuilder.MethodData right)
    {
      return (object)left == (object)right || (object)left != null && left.Equals(right);
    }

    public override int GetHashCode()
    {
      return (EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + 
        EqualityComparer<EventGroup2>.Default.GetHashCode(this.segment)) * -1521134295 + 
        EqualityComparer<List<CompoundEntry>>.Default.GetHashCode(this.peaks);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as ChromatogramBuilder.MethodData);
    }

    public bool Equals(ChromatogramBuilder.MethodData other)
    {
      return (object)this == (object)other || (object)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<
        EventGroup2>.Default.Equals(this.segment, other.segment) && EqualityComparer<
          List<CompoundEntry>>.Default.Equals(this.peaks, other.peaks);
    }

    public ChromatogramBuilder.MethodData Clone()
    {
      return new ChromatogramBuilder.MethodData(this);
    }

    public void Deconstruct(out EventGroup2 segment, out List<CompoundEntry> peaks)
    {
      segment = this.GetSegment();
      peaks = this.GetPeaks();
    }
  }

  /// <summary>
  /// Looks up a chromatogram for each event info, and remembers in eventInfo the first info that
  /// found one.
  /// </summary>
  private sealed class ChromatogramLookup
  {
    public MassEventInfo eventInfo;

    public ChromatogramBuilder owner;

    internal MassChromatogramObject TryGetChromatogram(MassEventInfo info)
    {
      MassChromatogramObject chromatogram;
      // The info is turned into a transition before lookup, and a miss returns null. eventInfo is
      // only filled while it is still null, so later hits never replace the first.
      if (this.owner.TryGetEventChromatogram(out chromatogram, ChromatogramHelper.ToTransition(info)))
      {
        if (this.eventInfo == null)
        {
          this.eventInfo = info;
        }

        return chromatogram;
      }

      return null;
    }
  }

  private sealed partial class CompoundHit : IEquatable<ChromatogramBuilder.CompoundHit>
  {
    private string name;

    /// <summary>
    /// Readonly, so it can be set only by a constructor or by the init accessor when the object is
    /// created.
    /// </summary>
    private readonly EventGroup2 segment;

    private CompoundEntry peak;

    private bool isPrimary;

    private CeRecord options;

    public CompoundHit(
      string name, EventGroup2 segment, CompoundEntry peak, bool isPrimary = false, CeRecord options = null)
    {
      this.name = name;
      this.segment = segment;
      this.peak = peak;
      this.isPrimary = isPrimary;
      this.options = options;
    }

    /// <summary>
    /// Shallow copy: the segment, peak and options references are shared with the original.
    /// </summary>
    protected CompoundHit(ChromatogramBuilder.CompoundHit original)
    {
      this.name = original.name;
      this.segment = original.segment;
      this.peak = original.peak;
      this.isPrimary = original.isPrimary;
      this.options = original.options;
    }

    protected Type EqualityContract
    {
      get
      {
        return typeof(ChromatogramBuilder.CompoundHit);
      }
    }

    public string GetName()
    {
      return this.name;
    }

    public void SetName(string value)
    {
      this.name = value;
    }

    public EventGroup2 Segment
    {
      get
      {
        return this.segment;
      }
      init
      {
        this.segment = value;
      }
    }

    public CompoundEntry GetPeak()
    {
      return this.peak;
    }

    public void SetPeak(CompoundEntry value)
    {
      this.peak = value;
    }

    public bool GetIsPrimary()
    {
      return this.isPrimary;
    }

    public void SetIsPrimary(bool value)
    {
      this.isPrimary = value;
    }

    public CeRecord GetOptions()
    {
      return this.options;
    }

    public void SetOptions(CeRecord value)
    {
      this.options = value;
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder(ResourceStrings.GetString(-1556080063));
      builder.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(builder))
      {
        builder.Append(' ');
      }

      builder.Append('}');
      return builder.ToString();
    }

    protected bool PrintMembers(StringBuilder builder)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      builder.Append(ResourceStrings.GetString(-1556080120));
      builder.Append(this.GetName());
      builder.Append(ResourceStrings.GetString(-1556080124));
      builder.Append(this.Segment);
      builder.Append(ResourceStrings.GetString(-1556079638));
      builder.Append(this.GetPeak());
      builder.Append(ResourceStrings.GetString(-1556079621));
      builder.Append(this.GetIsPrimary().ToString());
      builder.Append(ResourceStrings.GetString(-1556079665));
      builder.Append(this.GetOptions());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.CompoundHit left, ChromatogramBuilder.CompoundHit right)
    {
      return !(left == right);
    }

    public static bool operator ==(ChromatogramBuilder.CompoundHit left, ChromatogramBuilder.CompoundHit right)
    {
      // Two null references compare equal, and a null left side is unequal to any non-null right
      // side.
      return (object)left == (object)right || (object)left != null && left.Equals(right);
    }
  }
}
