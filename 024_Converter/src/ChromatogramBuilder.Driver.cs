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
        int GetStartMz();
        int GetEndMz();
    }

    private sealed partial class DelegateCache
    {
        internal static readonly DelegateCache Instance = new DelegateCache();
    }

    /// <summary>A compound of a compound table paired with one of its events and its ident (reference) ions.</summary>
    private sealed class CompoundEntry2
    {
        private readonly MassEventInfo eventInfo;
        private readonly List<IdentEntry> ionPeaks;

        internal CompoundEntry2(MassCompoundTable compoundTable, List<IdentEntry> ionPeaks, MassEventInfo eventInfo)
        {
            CompoundTable = compoundTable;
            this.ionPeaks = ionPeaks ?? new List<IdentEntry>();
            this.eventInfo = eventInfo;
        }

        public MassCompoundTable CompoundTable { get; }
        public MassEventInfo Compound() => eventInfo;
        public List<IdentEntry> IonPeaks() => ionPeaks;
        public List<IdentEntry> VirtualIonPeaks() => ionPeaks;
    }

    private sealed partial class CompoundHit
    {
        public override int GetHashCode() => HashCode.Combine(EqualityContract, name, segment, peak, isPrimary, options);
        public override bool Equals(object obj) => Equals(obj as CompoundHit);
        public bool Equals(CompoundHit other) => (object)this == other || (other is not null && EqualityContract == other.EqualityContract
            && name == other.name && EqualityComparer<EventGroup2>.Default.Equals(segment, other.segment) && EqualityComparer<CompoundEntry>.Default.Equals(peak, other.peak)
            && isPrimary == other.isPrimary && EqualityComparer<CeRecord>.Default.Equals(options, other.options));
        public CompoundHit Clone() => new CompoundHit(this);
    }

    protected override void ExportData()
    {
    }
}
