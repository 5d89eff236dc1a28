/*
 * Holds filter ranges as elements with optional retention-time and m/z bounds, and a list of them
 * that tells whether a filter affects chromatograms, spectra or both. Element equality compares
 * all four bounds. The list uses that equality to compare whole lists in order, and to compare
 * only the retention-time elements or only the m/z elements of two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// A retention-time range (minutes) with an m/z range; a null bound is open.
    /// </summary>
    public class RtMzRangeElem
    {
        public RtMzRangeElem(double? rtLowerBound, double? rtUpperBound, double? mzLowerBound, double? mzUpperBound)
        {
            RtLowerBound = rtLowerBound;
            RtUpperBound = rtUpperBound;
            MzLowerBound = mzLowerBound;
            MzUpperBound = mzUpperBound;
        }

        public double? RtLowerBound { get; }
        public double? RtUpperBound { get; }
        public double? MzLowerBound { get; }
        public double? MzUpperBound { get; }

        public bool HasRtRange => RtLowerBound.HasValue || RtUpperBound.HasValue;
        public bool HasMzRange => MzLowerBound.HasValue || MzUpperBound.HasValue;

        /// <summary>True when the retention time lies in a bounded retention-time range.</summary>
        public bool IsInRange(double retentionTime)
        {
            // With no bound set, HasRtRange is false and the result is false, so an element
            // without a retention-time range never admits a time. Both bounds are inclusive; with
            // only a lower bound of 2, a time of 5 gives true.
            return HasRtRange
                && (!RtLowerBound.HasValue || RtLowerBound.Value <= retentionTime)
                && (!RtUpperBound.HasValue || retentionTime <= RtUpperBound.Value);
        }

        public override bool Equals(object obj) => obj is RtMzRangeElem that
            && RtLowerBound == that.RtLowerBound && RtUpperBound == that.RtUpperBound
            && MzLowerBound == that.MzLowerBound && MzUpperBound == that.MzUpperBound;

        public override int GetHashCode() => HashCode.Combine(RtLowerBound, RtUpperBound, MzLowerBound, MzUpperBound);

        public override string ToString() => $"RT[{RtLowerBound}-{RtUpperBound}] m/z[{MzLowerBound}-{MzUpperBound}]";
    }

    /// <summary>
    /// Retention-time/m-z ranges of a filter condition.
    /// </summary>
    public class RtMzRanges : List<RtMzRangeElem>
    {
        public RtMzRanges() { }
        public RtMzRanges(IEnumerable<RtMzRangeElem> elements) : base(elements) { }

        public bool HasEffectForChromatogram => this.Any(x => x.HasRtRange);
        public bool HasEffectForSpectrum => this.Any(x => x.HasMzRange);

        /// <summary>
        /// A null list counts as empty. An element with both kinds of bound lands in both parts, so
        /// changing its retention-time bounds also changes the m/z part and both IsDifferentOnly
        /// checks give false. Elements with neither kind are in neither part.
        /// </summary>
        private static IEnumerable<RtMzRangeElem> rtPart(RtMzRanges r) => r?.Where(x => x.HasRtRange) ?? Enumerable.Empty<RtMzRangeElem>();
        private static IEnumerable<RtMzRangeElem> mzPart(RtMzRanges r) => r?.Where(x => x.HasMzRange) ?? Enumerable.Empty<RtMzRangeElem>();

        /// <summary>True when only the retention-time ranges differ.</summary>
        public bool IsDifferentOnlyForChromatogram(RtMzRanges that)
            => !rtPart(this).SequenceEqual(rtPart(that)) && mzPart(this).SequenceEqual(mzPart(that));

        /// <summary>True when only the m/z ranges differ.</summary>
        public bool IsDifferentOnlyForSpectrum(RtMzRanges that)
            => !mzPart(this).SequenceEqual(mzPart(that)) && rtPart(this).SequenceEqual(rtPart(that));

        public override bool Equals(object obj) => obj is RtMzRanges that && this.SequenceEqual(that);

        /// <summary>
        /// Seeded with Count and XORed over the elements, the hash ignores order; it stays
        /// consistent with the order-sensitive Equals because equal lists always hash alike.
        /// </summary>
        public override int GetHashCode() => this.Aggregate(Count, (h, x) => h ^ x.GetHashCode());

        public override string ToString() => string.Join(Environment.NewLine, this);
    }
}
