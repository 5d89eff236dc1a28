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
    internal void LoadSpectrum(int @as, int by)
    {
      // Spectrum records are numbered from 1, so the zero-based index is shifted by one.
      SpectrumRecord @do = this.source.GetSpectrum((uint)(by + 1));
      // Retention time and points are set between BeginUpdate and EndUpdate so the record is
      // updated as one change.
      @do.BeginUpdate();
      @do.SetRetentionTime(new double?(ChromatogramBuilder.GetRetentionTime(@as)));
      PDASpectrumObject @if;
      bool loaded = false;
      // A failed read or a spectrum with zero total points leaves loaded false, and the record is
      // still given empty arrays below so every record ends up with a point set.
      if (this.Owner.dataObject.LSSData.PDASpectrum.GetPDASpectrum(out @if, @as, 0) == IoModuleResult.Success)
      {
        int on = 0;
        uint? @in = @if?.TotalPoints;
        // The test needs HasValue because a null spectrum object makes TotalPoints null and
        // GetValueOrDefault returns 0; with on fixed at 0 this means "at least one point".
        if ((uint)on < @in.GetValueOrDefault() & @in.HasValue)
        {
          // Wavelengths are stored as integers in hundredths, so a stored 25400 becomes 254.0.
          @do.SetPoints(@if.WavelengthDataList.Select(((Func<int, double>)((int @is) => (double)@is * 0.01))).ToArray(), @if.SpectrumDataList.ToArray(), false);
          loaded = true;
        }
      }
      if (!loaded)
      {
        @do.SetPoints(new double[0], new double[0], false);
      }
      @do.EndUpdate();
    }
  }

  private sealed class PeakSelector
  {
    public IGrouping<string, MethodData> group;

    public CeRecord options;

    public CompoundEntry peak;

    public Func<CompoundEntry, bool> compoundFilter;

    public Func<EventEntry, bool> eventFilter;

    /// <summary>
    /// Picks the compound for this group: a unique name match first, otherwise the first join row
    /// of compound to event by (start m/z, end m/z, event number). Also sets options from that
    /// event when a usable event was found.
    /// </summary>
    internal CompoundEntry FindBestPeak()
    {
      // Gathers every active compound across all methods in the group; Distinct drops a compound
      // listed by more than one method. With none at all there is nothing to match, so the result
      // is null.
      List<CompoundEntry> @do = this.group.SelectMany(DelegateCache.Instance.ActiveCompounds).Distinct().ToList();
      if (@do.Count == 0)
      {
        return null;
      }

      // The filter is created once and cached in the field, so later calls reuse the same
      // delegate. A compound whose table name equals the group key, ignoring case, wins outright
      // when it is the only one.
      List<CompoundEntry> @in = @do.Where(this.compoundFilter ?? (this.compoundFilter = this.MatchesGroupName)).ToList();
      if (@in.Count == 1)
      {
        return @in.Single();
      }

      // With several name matches, only those go on to the event join; with no name match, all
      // active compounds stay as candidates.
      if (1 < @in.Count)
      {
        @do = @in;
      }

      (EventEntry, EventGroup2, CompoundEntry, int) @is = @do.Join<CompoundEntry, (EventEntry, EventGroup2), (int, int, short), (EventEntry, EventGroup2, CompoundEntry)>(
          this.group.SelectMany(DelegateCache.Instance.PairEntriesWithLinks),
          DelegateCache.Instance.KeyOfCompound,
          ((EventEntry, EventGroup2) @as) => (@as.Item1.GetInfo().StartMz, @as.Item1.GetInfo().EndMz, @as.Item1.GetInfo().Event),
          (CompoundEntry @as, (EventEntry, EventGroup2) by) => (by.Item1, by.Item2, @as))
        .Select(((EventEntry, EventGroup2, CompoundEntry) @as) =>
        {
          EventDistanceContext by = new EventDistanceContext();
          by.row = @as;
          // Events that fail IsCandidate leave the sequence empty, and DefaultIfEmpty turns that
          // into int.MaxValue, which FindBestPeak treats as "no usable event". Only the smallest
          // distance is kept.
          int @or = by.row.Item2.GetEvents().Where(by.IsCandidate).Select(by.GetDistance).DefaultIfEmpty(int.MaxValue).OrderBy((int @if) => @if).First();
          return (by.row.Item1, by.row.Item2, by.row.Item3, @or);
        })
        .DefaultIfEmpty((null, null, null, int.MaxValue)).First();
      // Item4 is int.MaxValue both when no join row matched (DefaultIfEmpty then supplies a tuple
      // with null items and int.MaxValue) and when a row had no candidate event, so this test
      // passes only for a joined row with a usable event.
      if (@is.Item4 != int.MaxValue)
      {
        this.options = ChromatogramFactory.CreateCeRecord(@is.Item1.GetInfo());
      }

      // Options are set before returning, so a caller reading options after a null result sees the
      // value from any earlier call.
      if (@is.Item4 != int.MaxValue)
      {
        return @is.Item3;
      }

      return null;
    }

    internal bool MatchesGroupName(CompoundEntry @as)
    {
      return string.Equals(@as.GetCompoundTable().Name, this.group.Key, 
        StringComparison.InvariantCultureIgnoreCase);
    }

    internal EventEntry FindEventSlot(MethodData @as)
    {
      return @as.GetSegment().GetEvents().FirstOrDefault(this.eventFilter ?? (this.eventFilter = this.IsInEventWindow));
    }

    internal bool IsInEventWindow(EventEntry @as)
    {
      // Both retention time bounds are inclusive: with StartRt 100, EndRt 200, a compound at Rt
      // 200 is in the window and one at 201 is not.
      return @as.GetInfo().Event == this.peak.GetCompoundTable().EventNo && @as.GetInfo().StartRt <= 
        this.peak.GetCompoundTable().Rt && this.peak.GetCompoundTable().Rt <= @as.GetInfo().EndRt;
    }

    internal bool IsSameEvent(EventEntry @as)
    {
      return @as.GetInfo().Event == this.peak.GetCompoundTable().EventNo;
    }

    /// <summary>
    /// Distance to the nearer edge of the event window. With StartRt 100, EndRt 200 and Rt 90 the
    /// result is 10; with Rt 150 it is 50, so a point inside the window is not scored as zero.
    /// </summary>
    internal int RtDistance(EventEntry @as)
    {
      return Math.Min(Math.Abs(@as.GetInfo().StartRt - this.peak.GetCompoundTable().Rt), 
        Math.Abs(@as.GetInfo().EndRt - this.peak.GetCompoundTable().Rt));
    }

    internal CompoundHit CreateEntry(MethodData @as)
    {
      return new CompoundHit(this.group.Key, @as.GetSegment(), this.peak, false, this.options);
    }
  }

  private sealed class RtWindowFilter
  {
    public (short StartMz, short EndMz, bool IsNegative, int Group, int 
    Event, int StartRt, int EndRt, IEnumerable<MassEventInfo> EIList) rtWindow;

    public List<CompoundEntry> peaks;

    /// <summary>
    /// Inclusive on both ends, as in the event window test.
    /// </summary>
    internal bool IsWithinRtWindow(CompoundEntry @as)
    {
      return this.rtWindow.StartRt <= @as.GetCompoundTable().Rt && @as.GetCompoundTable().Rt <= this.rtWindow.EndRt;
    }

    internal (MassEventInfo, uint?, List<CompoundEntry>, bool, bool) CreateResult(MassEventInfo @as)
    {
      // Every result shares the same peaks list instance and carries polarity from the window, not
      // from the event info.
      return (@as, 0u, this.peaks, this.rtWindow.IsNegative, false);
    }
  }

  /// <summary>
  /// Two event infos are equal only when every listed field, including segment, channel, collision
  /// energy and polarity, matches.
  /// </summary>
  private sealed class MassEventInfoComparer : IEqualityComparer<MassEventInfo>
  {
    public bool Equals(MassEventInfo @as, MassEventInfo by)
    {
      return @as.Event == by.Event && @as.Segment == by.Segment && 
        @as.Channel == by.Channel && @as.StartMz == by.StartMz && 
        @as.EndMz == by.EndMz && @as.StartRt == by.StartRt && 
        @as.EndRt == by.EndRt && @as.CE == by.CE && 
        @as.Polarity == by.Polarity;
    }

    public int GetHashCode(MassEventInfo @as)
    {
      // Fields are combined with XOR, so equal values in two fields cancel; equal objects still
      // hash alike, which is all the comparer needs.
      return @as.Event ^ @as.Segment ^ @as.Channel ^ @as.StartMz ^ 
        @as.EndMz ^ @as.StartRt ^ @as.EndRt ^ @as.CE.GetHashCode() ^ 
        @as.Polarity.GetHashCode();
    }
  }

  public sealed class MassRangeKey : EventKey, IEquatable<ChromatogramBuilder.MassRangeKey>
  {
    private int startMz;

    private int endMz;

    private Polarities polarity;

    private double collisionEnergy;

    private short segment;

    public MassRangeKey(int @as, int by, Polarities @do, double @if, short @in)
    {
      this.startMz = @as;
      this.endMz = by;
      this.polarity = @do;
      this.collisionEnergy = @if;
      this.segment = @in;
    }

    internal MassRangeKey(MassEventInfo @as) : this(@as.StartMz, @as.EndMz, @as.Polarity, 
      @as.CE, @as.Segment)
    {
    }

    protected MassRangeKey(ChromatogramBuilder.MassRangeKey @as)
    {
      this.startMz = @as.startMz;
      this.endMz = @as.endMz;
      this.polarity = @as.polarity;
      this.collisionEnergy = @as.collisionEnergy;
      this.segment = @as.segment;
    }

    protected Type GetEqualityContract()
    {
      return typeof(ChromatogramBuilder.MassRangeKey);
    }

    public int GetStartMz()
    {
      return this.startMz;
    }

    public void SetStartMz(int @as)
    {
      this.startMz = @as;
    }

    public int GetEndMz()
    {
      return this.endMz;
    }

    public void SetEndMz(int @as)
    {
      this.endMz = @as;
    }

    public Polarities GetPolarity()
    {
      return this.polarity;
    }

    public void SetPolarity(Polarities @as)
    {
      this.polarity = @as;
    }

    public double GetCollisionEnergy()
    {
      return this.collisionEnergy;
    }

    public void SetCollisionEnergy(double @as)
    {
      this.collisionEnergy = @as;
    }

    public short GetSegment()
    {
      return this.segment;
    }

    public void SetSegment(short @as)
    {
      this.segment = @as;
    }

    public override string ToString()
    {
      StringBuilder @as = new StringBuilder(ResourceStrings.GetString(-1556079225));
      @as.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(@as))
      {
        @as.Append(' ');
      }

      @as.Append('}');
      return @as.ToString();
    }

    protected bool PrintMembers(StringBuilder @as)
    {
      // Guards the recursive formatting of nested members against stack overflow.
      RuntimeHelpers.EnsureSufficientExecutionStack();
      @as.Append(ResourceStrings.GetString(-1556079137));
      @as.Append(this.GetStartMz().ToString());
      @as.Append(ResourceStrings.GetString(-1556081712));
      @as.Append(this.GetEndMz().ToString());
      @as.Append(ResourceStrings.GetString(-1556079186));
      @as.Append(this.GetPolarity().ToString());
      @as.Append(ResourceStrings.GetString(-1556079248));
      @as.Append(this.GetCollisionEnergy().ToString());
      @as.Append(ResourceStrings.GetString(-1556079182));
      @as.Append(this.GetSegment().ToString());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.MassRangeKey @as, ChromatogramBuilder.MassRangeKey by)
    {
      return !(@as == by);
    }

    public static bool operator ==(ChromatogramBuilder.MassRangeKey @as, ChromatogramBuilder.MassRangeKey by)
    {
      // Reference check first so two nulls compare equal without calling Equals on null.
      return (object)@as == (object)by || (object)@as != null && @as.Equals(by);
    }

    public override int GetHashCode()
    {
      // Hash mixes the type with each field in the same order Equals compares them; changing a
      // field set requires changing both.
      return ((((EqualityComparer<Type>.Default.GetHashCode(this.
        GetEqualityContract()) * -1521134295 + EqualityComparer<int>.
        Default.GetHashCode(this.startMz)) * -1521134295 + EqualityComparer<int>.
        Default.GetHashCode(this.endMz)) * -1521134295 + EqualityComparer<Polarities>.
        Default.GetHashCode(this.polarity)) * -1521134295 + EqualityComparer<double>.
        Default.GetHashCode(this.collisionEnergy)) * -1521134295 + EqualityComparer<short>.
        Default.GetHashCode(this.segment);
    }

    public override bool Equals(object @as)
    {
      return this.Equals(@as as ChromatogramBuilder.MassRangeKey);
    }

    public bool Equals(ChromatogramBuilder.MassRangeKey @as)
    {
      // Collision energy is compared exactly as a double, so values differing only by rounding
      // make distinct keys.
      return (object)this == (object)@as || (object)@as != null && this.GetEqualityContract() ==
        @as.GetEqualityContract() && EqualityComparer<int>.Default.Equals(this.
        startMz, @as.startMz) && EqualityComparer<int>.Default.Equals(this.endMz, @as.endMz) &&
        EqualityComparer<Polarities>.Default.Equals(this.polarity, @as.polarity) && EqualityComparer<
          double>.Default.Equals(this.collisionEnergy, @as.collisionEnergy) && EqualityComparer<short>.Default.
        Equals(this.segment, @as.segment);
    }

    public ChromatogramBuilder.MassRangeKey Clone()
    {
      return new ChromatogramBuilder.MassRangeKey(this);
    }

    public void Deconstruct(
      out int @as, out int by, out Polarities @do, out double @if, out short @in)
    {
      @as = this.GetStartMz();
      by = this.GetEndMz();
      @do = this.GetPolarity();
      @if = this.GetCollisionEnergy();
      @in = this.GetSegment();
    }
  }

  private sealed class SegmentGrouping
  {
    public int prevSegment;

    public int prevEndRt;

    public int ordinal;

    public IGrouping<GroupKey, EventEntry> group;

    public int index;

    public GroupFactory channel;

    internal (EventEntry, int, GroupKey) AssignOrdinal(EventEntry @as)
    {
      (EventEntry, int, GroupKey) @if = this.prevSegment != @as.GetInfo().Segment - 1 || this.prevEndRt != @as.GetInfo().StartRt ? (@as, 
        ++this.ordinal, this.group.Key) : (@as, this.ordinal, this.group.Key);
      // The previous segment and end time must be updated after the comparison, so each event is
      // compared with the one before it in enumeration order.
      this.prevSegment = @as.GetInfo().Segment;
      this.prevEndRt = @as.GetInfo().EndRt;
      return @if;
    }

    internal EventGroup2 BuildSegmentGroup(IGrouping<int, (EventEntry, int, GroupKey)> @as)
    {
      // The group's channel index is stored one-based. The first item's key is used for the whole
      // group, so all items are expected to share it.
      return new EventGroup2(@as.First().Item3, this.channel.Label, 
        this.index + 1, @as.Key, @as.Select(((Func<(EventEntry, int, GroupKey), EventEntry>)((
        (EventEntry, int, GroupKey) @by) => @by.Item1))).ToList());
    }
  }

  private sealed class CompoundGrouping
  {
    public IGrouping<uint, CompoundEntry> group;

    internal (uint, MassCompoundTable) SelectCompoundTable(CompoundEntry @as)
    {
      return (this.group.Key, @as.GetCompoundTable());
    }
  }

  private sealed class IdentifiedPeak : ChromatogramRequest, IEquatable<ChromatogramBuilder.IdentifiedPeak>
  {
    private MassEventInfo eventInfo;

    private MassCompoundTable compoundTable;

    private MassIdentTable identTable;

    private int identIndex;

    private bool isFlagged;

    private string label;

    public IdentifiedPeak(MassEventInfo @as, MassCompoundTable by, MassIdentTable @do, 
      int @if, bool @in, string @is)
    {
      this.eventInfo = @as;
      this.compoundTable = by;
      this.identTable = @do;
      this.identIndex = @if;
      this.isFlagged = @in;
      this.label = @is;
    }

    protected IdentifiedPeak(ChromatogramBuilder.IdentifiedPeak @as)
    {
      this.eventInfo = @as.eventInfo;
      this.compoundTable = @as.compoundTable;
      this.identTable = @as.identTable;
      this.identIndex = @as.identIndex;
      this.isFlagged = @as.isFlagged;
      this.label = @as.label;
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

    public void SetEventInfo(MassEventInfo @as)
    {
      this.eventInfo = @as;
    }

    public MassCompoundTable GetCompoundTable()
    {
      return this.compoundTable;
    }

    public void SetCompoundTable(MassCompoundTable @as)
    {
      this.compoundTable = @as;
    }

    public MassIdentTable GetIdentTable()
    {
      return this.identTable;
    }

    public void SetIdentTable(MassIdentTable @as)
    {
      this.identTable = @as;
    }

    public int GetIdentIndex()
    {
      return this.identIndex;
    }

    public void SetIdentIndex(int @as)
    {
      this.identIndex = @as;
    }

    public bool GetIsFlagged()
    {
      return this.isFlagged;
    }

    public void SetIsFlagged(bool @as)
    {
      this.isFlagged = @as;
    }

    public string GetLabel()
    {
      return this.label;
    }

    public void SetLabel(string @as)
    {
      this.label = @as;
    }

    public bool? MatchesMassRange()
    {
      return this.GetCompoundTable() != null && this.GetEventInfo() != null ? new bool?(
        this.GetEventInfo().StartMz == this.GetCompoundTable().StartMass && this.GetEventInfo().
        EndMz == (double)(-this.GetCompoundTable().EndMassRaw)) : default (
        bool?);
    }

    public override string ToString()
    {
      StringBuilder @as = new StringBuilder(ResourceStrings.GetString(-1556078668));
      @as.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(@as))
      {
        @as.Append(' ');
      }

      @as.Append('}');
      return @as.ToString();
    }

    protected bool PrintMembers(StringBuilder @as)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      @as.Append(ResourceStrings.GetString(-1556078691));
      @as.Append(this.GetEventInfo());
      @as.Append(ResourceStrings.GetString(-1556078738));
      @as.Append(this.GetCompoundTable());
      @as.Append(ResourceStrings.GetString(-1556078775));
      @as.Append(this.GetIdentTable());
      @as.Append(ResourceStrings.GetString(-1556078763));
      @as.Append(this.GetIdentIndex().ToString());
      @as.Append(ResourceStrings.GetString(-1556078790));
      @as.Append(this.GetIsFlagged().ToString());
      @as.Append(ResourceStrings.GetString(-1556078819));
      @as.Append(this.GetLabel());
      @as.Append(ResourceStrings.GetString(-1556079386));
      @as.Append(this.MatchesMassRange().ToString());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.IdentifiedPeak @as, ChromatogramBuilder.IdentifiedPeak by)
    {
      return !(@as == by);
    }

    public static bool operator ==(ChromatogramBuilder.IdentifiedPeak @as, ChromatogramBuilder.IdentifiedPeak by)
    {
      return (object)@as == (object)by || (object)@as != null && @as.Equals(by);
    }

    public override int GetHashCode()
    {
      return (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + 
        EqualityComparer<MassEventInfo>.Default.GetHashCode(this.eventInfo)) * -1521134295 + 
        EqualityComparer<MassCompoundTable>.Default.GetHashCode(this.compoundTable)) * -1521134295 + 
        EqualityComparer<MassIdentTable>.Default.GetHashCode(this.identTable)) * -1521134295 + 
        EqualityComparer<int>.Default.GetHashCode(this.identIndex)) * -1521134295 + EqualityComparer<
        bool>.Default.GetHashCode(this.isFlagged)) * -1521134295 + EqualityComparer<string>.
        Default.GetHashCode(this.label);
    }

    public override bool Equals(object @as)
    {
      return this.Equals(@as as ChromatogramBuilder.IdentifiedPeak);
    }

    public bool Equals(ChromatogramBuilder.IdentifiedPeak @as)
    {
      return (object)this == (object)@as || (object)@as != null && this.EqualityContract == @as.EqualityContract && EqualityComparer<
        MassEventInfo>.Default.Equals(this.eventInfo, @as.eventInfo) && EqualityComparer<
          MassCompoundTable>.Default.Equals(this.compoundTable, @as.compoundTable) && EqualityComparer<
            MassIdentTable>.Default.Equals(this.identTable, @as.identTable) && EqualityComparer<int>.
        Default.Equals(this.identIndex, @as.identIndex) && EqualityComparer<bool>.Default.
        Equals(this.isFlagged, @as.isFlagged) && EqualityComparer<string>.Default.Equals(this.
        label, @as.label);
    }

    public ChromatogramBuilder.IdentifiedPeak Clone()
    {
      return new ChromatogramBuilder.IdentifiedPeak(this);
    }

    public void Deconstruct(out MassEventInfo @as, out MassCompoundTable by, 
      out MassIdentTable @do, out int @if, out bool @in, out string @is)
    {
      @as = this.GetEventInfo();
      by = this.GetCompoundTable();
      @do = this.GetIdentTable();
      @if = this.GetIdentIndex();
      @in = this.GetIsFlagged();
      @is = this.GetLabel();
    }
  }

  private sealed class MethodData : IEquatable<ChromatogramBuilder.MethodData>
  {
    private EventGroup2 segment;

    private List<CompoundEntry> peaks;

    public MethodData(EventGroup2 @as, List<CompoundEntry> by)
    {
      this.segment = @as;
      this.peaks = by;
    }

    internal MethodData(EventGroup2 @as, IEnumerable<CompoundEntry> by) : this(@as, by.ToList())
    {
    }

    protected MethodData(ChromatogramBuilder.MethodData @as)
    {
      this.segment = @as.segment;
      // The copy shares the peaks list with the source; changes through either are seen by both.
      this.peaks = @as.peaks;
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

    public void SetSegment(EventGroup2 @as)
    {
      this.segment = @as;
    }

    public List<CompoundEntry> GetPeaks()
    {
      return this.peaks;
    }

    public void SetPeaks(List<CompoundEntry> @as)
    {
      this.peaks = @as;
    }

    public override string ToString()
    {
      StringBuilder @as = new StringBuilder(ResourceStrings.GetString(-1556079660));
      @as.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(@as))
      {
        @as.Append(' ');
      }

      @as.Append('}');
      return @as.ToString();
    }

    protected bool PrintMembers(StringBuilder @as)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      @as.Append(ResourceStrings.GetString(-1556079739));
      @as.Append(this.GetSegment());
      @as.Append(ResourceStrings.GetString(-1556079767));
      @as.Append(this.GetPeaks());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.MethodData @as, ChromatogramBuilder.MethodData by)
    {
      return !(@as == by);
    }

    public static bool operator ==(ChromatogramBuilder.MethodData @as, ChromatogramBuilder.MethodData by)
    {
      return (object)@as == (object)by || (object)@as != null && @as.Equals(by);
    }

    public override int GetHashCode()
    {
      // Peaks are compared and hashed by list reference, not contents, so two instances built from
      // equal lists are not equal.
      return (EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + 
        EqualityComparer<EventGroup2>.Default.GetHashCode(this.segment)) * -1521134295 + 
        EqualityComparer<List<CompoundEntry>>.Default.GetHashCode(this.peaks);
    }

    public override bool Equals(object @as)
    {
      return this.Equals(@as as ChromatogramBuilder.MethodData);
    }

    public bool Equals(ChromatogramBuilder.MethodData @as)
    {
      return (object)this == (object)@as || (object)@as != null && this.EqualityContract == @as.EqualityContract && EqualityComparer<
        EventGroup2>.Default.Equals(this.segment, @as.segment) && EqualityComparer<
          List<CompoundEntry>>.Default.Equals(this.peaks, @as.peaks);
    }

    public ChromatogramBuilder.MethodData Clone()
    {
      return new ChromatogramBuilder.MethodData(this);
    }

    public void Deconstruct(out EventGroup2 @as, out List<CompoundEntry> by)
    {
      @as = this.GetSegment();
      by = this.GetPeaks();
    }
  }

  private sealed class ChromatogramLookup
  {
    public MassEventInfo eventInfo;

    public ChromatogramBuilder owner;

    /// <summary>
    /// Remembers only the first event info that produced a chromatogram; later hits return their
    /// chromatogram without replacing it.
    /// </summary>
    internal MassChromatogramObject TryGetChromatogram(MassEventInfo @as)
    {
      MassChromatogramObject by;
      if (this.owner.TryGetEventChromatogram(out by, ChromatogramHelper.ToTransition(@as)))
      {
        if (this.eventInfo == null)
        {
          this.eventInfo = @as;
        }

        return by;
      }

      return null;
    }
  }

  private sealed partial class CompoundHit : IEquatable<ChromatogramBuilder.CompoundHit>
  {
    private string name;

    private readonly EventGroup2 segment;

    private CompoundEntry peak;

    private bool isPrimary;

    private CeRecord options;

    /// <summary>
    /// Defaults: a new hit is not primary and has no options unless given.
    /// </summary>
    public CompoundHit(
      string @as, EventGroup2 by, CompoundEntry @do, bool @if = false, CeRecord @in = null)
    {
      this.name = @as;
      this.segment = by;
      this.peak = @do;
      this.isPrimary = @if;
      this.options = @in;
    }

    protected CompoundHit(ChromatogramBuilder.CompoundHit @as)
    {
      this.name = @as.name;
      this.segment = @as.segment;
      this.peak = @as.peak;
      this.isPrimary = @as.isPrimary;
      this.options = @as.options;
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

    public void SetName(string @as)
    {
      this.name = @as;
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

    public void SetPeak(CompoundEntry @as)
    {
      this.peak = @as;
    }

    public bool GetIsPrimary()
    {
      return this.isPrimary;
    }

    public void SetIsPrimary(bool @as)
    {
      this.isPrimary = @as;
    }

    public CeRecord GetOptions()
    {
      return this.options;
    }

    public void SetOptions(CeRecord @as)
    {
      this.options = @as;
    }

    public override string ToString()
    {
      StringBuilder @as = new StringBuilder(ResourceStrings.GetString(-1556080063));
      @as.Append(ResourceStrings.GetString(-1556081576));
      if (this.PrintMembers(@as))
      {
        @as.Append(' ');
      }

      @as.Append('}');
      return @as.ToString();
    }

    protected bool PrintMembers(StringBuilder @as)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      @as.Append(ResourceStrings.GetString(-1556080120));
      @as.Append(this.GetName());
      @as.Append(ResourceStrings.GetString(-1556080124));
      @as.Append(this.Segment);
      @as.Append(ResourceStrings.GetString(-1556079638));
      @as.Append(this.GetPeak());
      @as.Append(ResourceStrings.GetString(-1556079621));
      @as.Append(this.GetIsPrimary().ToString());
      @as.Append(ResourceStrings.GetString(-1556079665));
      @as.Append(this.GetOptions());
      return true;
    }

    public static bool operator !=(ChromatogramBuilder.CompoundHit @as, ChromatogramBuilder.CompoundHit by)
    {
      return !(@as == by);
    }

    public static bool operator ==(ChromatogramBuilder.CompoundHit @as, ChromatogramBuilder.CompoundHit by)
    {
      return (object)@as == (object)by || (object)@as != null && @as.Equals(by);
    }
  }
}
