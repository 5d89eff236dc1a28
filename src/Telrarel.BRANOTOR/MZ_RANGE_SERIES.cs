using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Selection over the m/z axis, held as ascending, disjoint, included windows between
    /// MZ_RANGE.MinValue and MZ_RANGE.MaxValue. The whole axis is one window; nothing is none.
    /// </summary>
    [DataContract]
    public class MZ_RANGE_SERIES
    {
        [DataMember]
        List<double[]> ranges = new List<double[]>();

        /// <summary>The whole axis.</summary>
        public MZ_RANGE_SERIES() : this(false) { }

        /// <summary>true gives an empty selection, false the whole axis.</summary>
        public MZ_RANGE_SERIES(bool isClear)
        {
            if (!isClear) ranges.Add(new[] { MZ_RANGE.MinValue, MZ_RANGE.MaxValue });
        }

        /// <summary>Everything on one side of boundary.</summary>
        public MZ_RANGE_SERIES(double boundary, BRANOTOR_RangeOpt_Direction direction)
        {
            ranges.Add(direction == BRANOTOR_RangeOpt_Direction.LowerSide
                ? new[] { MZ_RANGE.MinValue, boundary } : new[] { boundary, MZ_RANGE.MaxValue });
        }

        public MZ_RANGE_SERIES(MZ_RANGE range) : this(range, BRANOTOR_RangeOpt_InEx.Include) { }

        /// <summary>The range, or all but the range; a null range is the whole axis.</summary>
        public MZ_RANGE_SERIES(MZ_RANGE range, BRANOTOR_RangeOpt_InEx inEx) : this(false)
        {
            if (range == null || !range.HasValue) return;
            var one = new MZ_RANGE_SERIES(true);
            one.ranges.Add(new[] { range.Min, range.Max });
            ranges = inEx == BRANOTOR_RangeOpt_InEx.Include ? one.ranges : Subtract(ranges, one.ranges);
        }

        MZ_RANGE_SERIES(List<double[]> r) { ranges = r; }

        public bool IsSelectedWhole => ranges.Count == 1 && ranges[0][0] <= MZ_RANGE.MinValue && MZ_RANGE.MaxValue <= ranges[0][1];
        public bool IsSelectedNone => ranges.Count == 0;
        public int Count => ranges.Count;
        public MZ_RANGE this[int n] => new MZ_RANGE(ranges[n][0], ranges[n][1]);

        internal bool IsSelected(double mz) => ranges.Any(r => r[0] <= mz && mz <= r[1]);

        /// <summary>
        /// Include gives the union with other, Exclude this less other; null when nothing is left.
        /// </summary>
        public MZ_RANGE_SERIES MergeRanges(MZ_RANGE_SERIES other, BRANOTOR_RangeOpt_InEx inEx)
        {
            List<double[]> r = inEx == BRANOTOR_RangeOpt_InEx.Include ? Union(ranges, other.ranges) : Subtract(ranges, other.ranges);
            return r.Count == 0 ? null : new MZ_RANGE_SERIES(r);
        }

        /// <summary>The windows are always explicit, so a whole selection already holds its window.</summary>
        internal void AddDummyIfWhole() { }

        static List<double[]> Union(List<double[]> a, List<double[]> b)
        {
            var ret = new List<double[]>();
            foreach (var r in a.Concat(b).OrderBy(r => r[0]))
            {
                if (ret.Count > 0 && r[0] <= ret[ret.Count - 1][1])
                    ret[ret.Count - 1][1] = Math.Max(ret[ret.Count - 1][1], r[1]);
                else
                    ret.Add(new[] { r[0], r[1] });
            }
            return ret;
        }

        static List<double[]> Subtract(List<double[]> a, List<double[]> b)
        {
            var ret = new List<double[]>();
            foreach (var r in a)
            {
                var rest = new List<double[]> { new[] { r[0], r[1] } };
                foreach (var c in b)
                {
                    var next = new List<double[]>();
                    foreach (var p in rest)
                    {
                        if (c[1] <= p[0] || p[1] <= c[0]) { next.Add(p); continue; }
                        if (p[0] < c[0]) next.Add(new[] { p[0], c[0] });
                        if (c[1] < p[1]) next.Add(new[] { c[1], p[1] });
                    }
                    rest = next;
                }
                ret.AddRange(rest);
            }
            return ret;
        }

        public override bool Equals(object obj)
        {
            var o = obj as MZ_RANGE_SERIES;
            return o != null && o.ranges.Count == ranges.Count && ranges.Zip(o.ranges, (x, y) => x[0] == y[0] && x[1] == y[1]).All(e => e);
        }

        public override int GetHashCode() => ranges.Count;

        public void DUMP()
        {
            Console.WriteLine(string.Join(", ", ranges.Select(r => r[0] + "-" + r[1])));
        }
    }
}
