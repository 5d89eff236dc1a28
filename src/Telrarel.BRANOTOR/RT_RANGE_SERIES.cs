/*
 * Holds a selection over a minutes axis as two boundary flags plus a list of boxes, each pairing a
 * minute span with an MZ_RANGE_SERIES. No flags and no boxes means IsSelectedWhole; both flags and
 * no boxes means IsSelectedNone, the state the constructors with bounds start from. Every AddRange
 * overload ends in one of two workers, one for a one-sided boundary and one for a closed span.
 * Both rebuild the list from the previous one by cutting boxes at the new bounds and combining
 * overlapped parts through MergeRanges, and both finish with ClearDuplication. The workers read
 * and trim the last appended box, so they rely on the boxes being in ascending, non-overlapping
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR
{
    [DataContract]
    public class RT_RANGE_SERIES
    {
        /// <summary>
        /// With an empty list, the two flags separate the whole selection (both false) from none
        /// (both true); the AddRange workers set them from the direction and mode of each added
        /// bound.
        /// </summary>
        [DataMember]
        protected bool hasMinBoundary;
        [DataMember]
        protected bool hasMaxBoundary;
        /// <summary>
        /// Every AddRange and ClearDuplication builds a new list and swaps it in, instead of
        /// editing this one.
        /// </summary>
        [DataMember]
        protected List<RT_RANGE_BOX> ranges = new List<RT_RANGE_BOX>();

        /// <summary>
        /// Both flags stay false and the list is empty, so a series made this way is
        /// IsSelectedWhole.
        /// </summary>
        public RT_RANGE_SERIES() { }

        /// <summary>
        /// true gives IsSelectedNone; false gives the same state as the parameterless constructor.
        /// </summary>
        public RT_RANGE_SERIES(bool isClear)
            : this()
        {
            if (isClear)
            {
                this.hasMinBoundary = this.hasMaxBoundary = true;
                return;
            }
            this.hasMinBoundary = this.hasMaxBoundary = false;
        }

        /// <summary>
        /// Starts from none and includes one side of rtBoundary minutes with an empty MZ series.
        /// For example, 5 with LowerSide yields one box [0, 5] with the max flag true and the min
        /// flag false; with UpperSide it yields [5, MaxMinValue] with the flags reversed.
        /// </summary>
        public RT_RANGE_SERIES(double rtBoundary, BRANOTOR_RangeOpt_Direction direction)
            : this(true)
        {
            this.AddRange(rtBoundary, direction, BRANOTOR_RangeOpt_InEx.Include);
        }
        public RT_RANGE_SERIES(double rtBoundary, BRANOTOR_RangeOpt_Direction rtDirection, double mzBoundary, BRANOTOR_RangeOpt_Direction mzDirection)
            : this(true)
        {
            this.AddRange(rtBoundary, new MZ_RANGE_SERIES(mzBoundary, mzDirection), rtDirection, BRANOTOR_RangeOpt_InEx.Include);
        }
        public RT_RANGE_SERIES(double rtBoundary, BRANOTOR_RangeOpt_Direction rtDirection, MZ_RANGE mzRange)
            : this(true)
        {
            this.AddRange(rtBoundary, new MZ_RANGE_SERIES(mzRange), rtDirection, BRANOTOR_RangeOpt_InEx.Include);
        }
        /// <summary>
        /// With Exclude the series stays none, because excluding from none returns before changing
        /// anything.
        /// </summary>
        public RT_RANGE_SERIES(RT_RANGE rtRange, BRANOTOR_RangeOpt_InEx inEx)
            : this(true)
        {
            this.AddRange(rtRange, inEx);
        }
        public RT_RANGE_SERIES(RT_RANGE rtRange)
            : this(rtRange, BRANOTOR_RangeOpt_InEx.Include) { }

        public RT_RANGE_SERIES(RT_RANGE rtRange, MZ_RANGE mzRange, BRANOTOR_RangeOpt_InEx inEx)
            : this(true)
        {
            this.AddRange(rtRange, mzRange, inEx);
        }

        public RT_RANGE_SERIES(RT_RANGE rtRange, MZ_RANGE mzRange)
            : this(rtRange, mzRange, BRANOTOR_RangeOpt_InEx.Include)
        { }

        public RT_RANGE_SERIES(RT_RANGE rtRange, double mzBoundary, BRANOTOR_RangeOpt_Direction mzDirection)
            : this(true)
        {
            this.AddRange(rtRange, new MZ_RANGE_SERIES(mzBoundary, mzDirection), BRANOTOR_RangeOpt_InEx.Include);
        }

        public bool HasMinBoundary => this.hasMinBoundary;
        public bool HasMaxBoundary => this.hasMaxBoundary;
        /// <summary>
        /// Counts boxes only; the boundary flags are not included.
        /// </summary>
        public int Count => this.ranges.Count;

        /// <summary>
        /// Assigning false is ignored; true clears both flags and the list.
        /// </summary>
        public bool IsSelectedWhole {
            get
            {
                return !this.hasMinBoundary && !this.hasMaxBoundary && this.ranges.Count == 0;
            }
            set
            {
                if (value)
                {
                    this.hasMinBoundary = this.hasMaxBoundary = false;
                    this.ranges = new List<RT_RANGE_BOX>();
                }
            }
        }

        /// <summary>
        /// Assigning false is ignored; true sets both flags and empties the list.
        /// </summary>
        public bool IsSelectedNone {
            get
            {
                return this.hasMinBoundary && this.hasMaxBoundary && this.ranges.Count == 0;
            }
            set
            {
                if (value)
                {
                    this.hasMinBoundary = this.hasMaxBoundary = true;
                    this.ranges = new List<RT_RANGE_BOX>();
                }
            }
        }

        /// <summary>
        /// An index outside 0..Count-1 throws from the underlying List.
        /// </summary>
        public RT_RANGE_BOX this[int n] { get { return ranges[n]; } }
        /// <summary>
        /// The public GetEnumerator lets foreach walk the boxes in order, even though the class
        /// implements no collection interface.
        /// </summary>
        public IEnumerator<RT_RANGE_BOX> GetEnumerator()
        {
            foreach (var rangeBox in this.ranges)
            {
                yield return rangeBox;
            }
        }

        /// <summary>
        /// Only a whole selection is changed: it becomes one full-span box with an empty MZ series,
        /// so the series is no longer IsSelectedWhole. When isAllowed is true, that box's series is
        /// also given AddDummyIfWhole.
        /// </summary>
        internal void Select_SplitRanges_AddDummyInEachRange_IfOneRangeWhole(bool isAllowed)
        {
            if (this.IsSelectedWhole)
            {
                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue), new MZ_RANGE_SERIES()));
                if(isAllowed)
                {
                    this.ranges[0].MzSeries.AddDummyIfWhole();
                }
            }
        }

        /// <summary>
        /// Same as passing false, so no dummy is added to the MZ series.
        /// </summary>
        internal void Select_SplitRanges_AddDummyInEachRange_IfOneRangeWhole()
        {
            this.Select_SplitRanges_AddDummyInEachRange_IfOneRangeWhole(false);
        }

        /// <summary>
        /// Adds a one-sided bound with an empty MZ series.
        /// </summary>
        public void AddRange(double boundary, BRANOTOR_RangeOpt_Direction direction, BRANOTOR_RangeOpt_InEx inEx)
        {
            this.AddRange(boundary, new MZ_RANGE_SERIES(), direction, inEx);
        }

        /// <summary>
        /// Applies a one-sided bound at boundary minutes: LowerSide covers from MinMinValue up to
        /// it, UpperSide from it up to MaxMinValue. Include adds that side with mzSeries, and
        /// Exclude combines it into the existing boxes there.
        /// </summary>
        public void AddRange(double boundary, MZ_RANGE_SERIES mzSeries, BRANOTOR_RangeOpt_Direction direction, BRANOTOR_RangeOpt_InEx inEx)
        {
            // Including into whole, or excluding from none, changes nothing, so both return before
            // any flag is touched.
            if (this.IsSelectedWhole && inEx == BRANOTOR_RangeOpt_InEx.Include)
                return;
            if (this.IsSelectedNone && inEx == BRANOTOR_RangeOpt_InEx.Exclude)
                return;

            // Excluding from whole first turns the whole into one full-span box carrying
            // MZ_RANGE_SERIES(false), so the loop below has a box to cut.
            if (this.IsSelectedWhole && inEx == BRANOTOR_RangeOpt_InEx.Exclude)
            {
                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue), new MZ_RANGE_SERIES(false)));
            }

            // The old list is read while a new one is filled, so boxes can be split and reordered
            // without index shifts.
            List<RT_RANGE_BOX> previous = this.ranges;
            this.ranges = new List<RT_RANGE_BOX>();
            // LowerSide Include seeds the output with [MinMinValue, boundary] carrying mzSeries;
            // the loop then carves each earlier box out of whichever box is last.
            if(direction == BRANOTOR_RangeOpt_Direction.LowerSide)
            {
                if(inEx == BRANOTOR_RangeOpt_InEx.Include)
                {
                    this.hasMinBoundary = false;
                    this.hasMaxBoundary = true;
                    this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, boundary), mzSeries));
                }
                else
                {
                    // Exclude sets only the flag on its own side and leaves the other flag as it
                    // was.
                    this.hasMinBoundary = true;
                }
            }
            else
            {
                if(inEx == BRANOTOR_RangeOpt_InEx.Include)
                {
                    this.hasMinBoundary = true;
                    this.hasMaxBoundary = false;
                }
                else
                {
                    this.hasMaxBoundary = true;
                }
            }

            // For UpperSide Include, lastMax marks where the next gap filled with mzSeries starts.
            // It begins at the boundary, moves to the end of each box whose merged part is kept,
            // and after the loop closes the list with [lastMax, MaxMinValue].
            double? lastMax = null;

            if(inEx == BRANOTOR_RangeOpt_InEx.Include && direction == BRANOTOR_RangeOpt_Direction.UpperSide)
            {
                lastMax = boundary;
            }

            foreach (RT_RANGE_BOX rng in previous)
            {
                // merged is this box's MZ series combined with the new one according to inEx; null
                // means the overlapped part is dropped, which is why every branch adds a merged
                // piece only when it is non-null.
                MZ_RANGE_SERIES merged = rng.MzSeries.MergeRanges(mzSeries, inEx);
                if(direction == BRANOTOR_RangeOpt_Direction.LowerSide)
                {
                    if(inEx == BRANOTOR_RangeOpt_InEx.Include)
                    {
                        if (rng.RtRange.MaxMin <= boundary)
                        {
                            // Cutting the last box at this box's start keeps the mzSeries fill
                            // from overlapping it. E.g. boundary 10 with boxes [2,4],[6,12]: the
                            // seed [0,10] becomes [0,2], then [2,4] merged and [4,10]; the second
                            // box cuts [4,10] to [4,6] and adds [6,10] merged and [10,12]
                            // unchanged.
                            var rtPre = this.ranges[this.ranges.Count -1].RtRange.MinMin;
                            this.ranges[this.ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(rtPre, rng.RtRange.MinMin),mzSeries);
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                            }
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MaxMin, boundary), mzSeries));
                        }
                        else if (rng.RtRange.MinMin <= boundary && boundary < rng.RtRange.MaxMin)
                        {
                            var rtPre = this.ranges[this.ranges.Count - 1].RtRange.MinMin;
                            this.ranges[this.ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(rtPre, rng.RtRange.MinMin), mzSeries);
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, boundary), merged));
                            }
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, rng.RtRange.MaxMin), rng.MzSeries));
                        }
                        else if (boundary < rng.RtRange.MinMin)
                        {
                            // A box wholly past the boundary lies outside the included side and
                            // keeps its series; the last seed piece stays before it.
                            this.ranges.Add(rng);
                        }
                    }
                    else
                    {
                        // Below the boundary only the merged series survives, and with merged null
                        // the whole box is dropped.
                        if (rng.RtRange.MaxMin < boundary)
                        {//new boundaryより以前のtimespanだったら飛ばす
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                            }
                        }
                        else if (rng.RtRange.MinMin <= boundary && boundary < rng.RtRange.MaxMin)
                        {//new boundaryを挟んでいるTimespanだったら分ける
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, boundary), merged));
                            }
                            // The part above the boundary is outside the excluded side, so it
                            // keeps the box's original series.
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, rng.RtRange.MaxMin), rng.MzSeries));
                        }
                        else if (boundary < rng.RtRange.MinMin)
                        {//new boundaryより以降のtimespanだったらそのまま
                            this.ranges.Add(rng);
                        }
                    }
                }
                else
                {
                    if(inEx == BRANOTOR_RangeOpt_InEx.Include)
                    {
                        if (rng.RtRange.MaxMin < boundary)
                        {//new boundaryより以前のtimespanだったらそのまま
                            this.ranges.Add(rng);
                        }
                        else if (rng.RtRange.MinMin < boundary && boundary <= rng.RtRange.MaxMin)
                        {//new boundaryを挟んでいるTimespanだったら分ける
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, boundary), rng.MzSeries));
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, rng.RtRange.MaxMin), merged));
                                // lastMax moves only when the merged part is kept, so the next gap
                                // box starts at this box's end.
                                lastMax = rng.RtRange.MaxMin;
                            }
                        }
                        else if (boundary <= rng.RtRange.MinMin)
                        {//new boundaryより以降のtimespanだったら分けて結果
                            // lastMax always has a value here, because UpperSide Include sets it
                            // to the boundary before the loop and only assigns non-null values
                            // afterwards. E.g. boundary 5 with box [7,9] gives [5,7] with
                            // mzSeries, [7,9] merged, and finally [9, MaxMinValue].
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(lastMax.Value, rng.RtRange.MinMin), mzSeries));
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                                lastMax = rng.RtRange.MaxMin;
                            }
                        }
                    }
                    else
                    {
                        if (rng.RtRange.MaxMin < boundary)
                        {//new boundaryより以前のtimespanだったらそのまま
                            this.ranges.Add(rng);
                        }
                        else if (rng.RtRange.MinMin < boundary && boundary <= rng.RtRange.MaxMin)
                        {//new boundaryを挟んでいるTimespanだったら分ける
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, boundary), rng.MzSeries));
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, rng.RtRange.MaxMin), merged));
                            }
                        }
                        else if (boundary < rng.RtRange.MinMin && merged != null)
                        {//new boundaryより以降のtimespanだったら分けて結果
                            // Above the boundary a box survives only through its merged series;
                            // with merged null it is dropped.
                            this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                        }
                    }
                }
            }
            if(lastMax.HasValue)
            {
                // Closes the included upper side after the last kept box, or from the boundary
                // itself when no box reached it.
                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(lastMax.Value, RT_RANGE.MaxMinValue), mzSeries));
            }
            // Pieces such as [rng.MaxMin, boundary] are empty when the bounds coincide; this
            // removes them and joins neighbours.
            this.ClearDuplication();
        }

        /// <summary>
        /// Rebuilds the list in order, dropping boxes whose start equals their end and joining a
        /// box onto the previous output box when the two touch and their MZ series are Equal.
        /// </summary>
        void ClearDuplication()
        {
            List<RT_RANGE_BOX> previous = this.ranges;
            this.ranges = new List<RT_RANGE_BOX>();
            for (int i = 0; i < previous.Count; i++)
            {
                if (previous[i].RtRange.MinMin != previous[i].RtRange.MaxMin)
                {
                    // Only entries from index 2 onward are tested, against the input entry just
                    // before them rather than the output. A join extends the last output box to
                    // this entry's end and takes this entry's series, so [0,2],[2,4],[4,6] with
                    // equal series at indexes 1 and 2 becomes [0,2],[2,6].
                    if (1 < i && previous[i].RtRange.MinMin == previous[i - 1].RtRange.MaxMin && previous[i].MzSeries.Equals(previous[i - 1].MzSeries))
                    {
                        this.ranges[this.ranges.Count - 1] = 
                            new RT_RANGE_BOX(new RT_RANGE(this.ranges[this.ranges.Count - 1].RtRange.MinMin, previous[i].RtRange.MaxMin), previous[i].MzSeries);
                        continue;
                    }
                    this.ranges.Add(previous[i]);
                }
            }
        }

        /// <summary>
        /// Adds a closed span with an empty MZ series.
        /// </summary>
        public void AddRange(RT_RANGE rngAdd, BRANOTOR_RangeOpt_InEx inEx)
        {
            this.AddRange(rngAdd, new MZ_RANGE_SERIES(), inEx);
        }

        /// <summary>
        /// Wraps the single MZ_RANGE in a series, then defers to the span worker.
        /// </summary>
        public void AddRange(RT_RANGE rtRange, MZ_RANGE mzRange, BRANOTOR_RangeOpt_InEx inEx)
        {
            MZ_RANGE_SERIES mzSeries = new MZ_RANGE_SERIES(mzRange);
            this.AddRange(rtRange, mzSeries, inEx);
        }

        /// <summary>
        /// Applies the closed span rngAdd. Include inserts it with mzSeries wherever no box covers
        /// it and merges the covered parts. Exclude only combines the covered parts of existing
        /// boxes through MergeRanges and leaves both flags unchanged.
        /// </summary>
        public void AddRange(RT_RANGE rngAdd, MZ_RANGE_SERIES mzSeries, BRANOTOR_RangeOpt_InEx inEx)
        {
            if (this.IsSelectedWhole && inEx == BRANOTOR_RangeOpt_InEx.Include)
                return;
            if (this.IsSelectedNone && inEx == BRANOTOR_RangeOpt_InEx.Exclude)
                return;

            // With neither a span nor an MZ series, the bound falls back to everything from 0
            // minutes upward with an empty MZ series.
            if (rngAdd == null && mzSeries == null)
            {
                this.AddRange(0, BRANOTOR_RangeOpt_Direction.UpperSide, inEx);
                return;
            }

            // A null span means the whole minutes axis, so only the MZ condition narrows the
            // result.
            if (rngAdd == null)
            {
                rngAdd = new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue);
            }

            if (this.IsSelectedWhole && inEx == BRANOTOR_RangeOpt_InEx.Exclude)
            {
                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue), new MZ_RANGE_SERIES(false)));
            }

            List<RT_RANGE_BOX> previous = this.ranges;
            this.ranges = new List<RT_RANGE_BOX>();
            // toSetLower is true while rngAdd still has to be placed as its own box. The two
            // boundary flags are set after the loop unless some box lies below rngAdd (clearing
            // the max flag) or above it (clearing the min flag); under Exclude all three start
            // false.
            bool toSetLower = inEx == BRANOTOR_RangeOpt_InEx.Include;
            bool toSetMinBoundary = inEx == BRANOTOR_RangeOpt_InEx.Include;
            bool toSetMaxBoundary = inEx == BRANOTOR_RangeOpt_InEx.Include;

            foreach (RT_RANGE_BOX rng in previous)
            {
                MZ_RANGE_SERIES merged = rng.MzSeries.MergeRanges(mzSeries, inEx);

                if (inEx == BRANOTOR_RangeOpt_InEx.Include)
                {
                    if (rng.RtRange.MaxMin < rngAdd.MinMin)
                    {//add条件に合致しないtimespanだったらそのまま
                        this.ranges.Add(rng);
                        toSetMaxBoundary = false;
                    }
                    else if (rngAdd.MaxMin < rng.RtRange.MinMin)
                    {//add条件に合致しないtimespanだったらそのまま
                        // Boxes arrive in ascending order, so the first box wholly above rngAdd is
                        // where rngAdd goes if no overlap has placed it yet.
                        if (toSetLower)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(rngAdd, mzSeries));
                            toSetLower = false;
                        }
                        this.ranges.Add(rng);
                        toSetMinBoundary = false;
                    }
                    else
                    {
                        // rngAdd lies inside this box. E.g. box [0,10] with series A and rngAdd
                        // [3,5] give [0,3] A, [3,5] merged and [5,10] A; an edge piece such as
                        // [0,0] is removed later by ClearDuplication.
                        if (rng.RtRange.MinMin <= rngAdd.MinMin && rngAdd.MaxMin <= rng.RtRange.MaxMin)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MinMin), rng.MzSeries));
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(rngAdd, merged));
                            }
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, rng.RtRange.MaxMin), rng.MzSeries));
                            toSetMaxBoundary = toSetMinBoundary = false;
                        }
                        else if (rngAdd.MinMin < rng.RtRange.MinMin && rng.RtRange.MaxMin < rngAdd.MaxMin)
                        {
                            if (toSetLower)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, rng.RtRange.MinMin), mzSeries));
                                if (merged != null)
                                {
                                    this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                                }
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                            }
                            else
                            {
                                // rngAdd was already placed, and its trailing piece is the last
                                // box; it is cut at this box's start. E.g. rngAdd [0,10] with
                                // boxes [2,3],[5,6] gives [0,2],[2,3] merged,[3,10], and then
                                // [3,10] becomes [3,5] followed by [5,6] merged and [6,10].
                                var rngPre = this.ranges[this.ranges.Count - 1];
                                this.ranges[this.ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(rngPre.RtRange.MinMin, rng.RtRange.MinMin), rngPre.MzSeries);
                                if (merged != null)
                                {
                                    this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                                }
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                            }
                        }
                        else if (rngAdd.MinMin < rng.RtRange.MinMin)
                        {
                            // rngAdd overlaps this box's left part and ends inside it: the gap
                            // before the box takes mzSeries, the overlap is merged, and the rest
                            // keeps the box's series.
                            if (toSetLower)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, rng.RtRange.MinMin), mzSeries));
                                if (merged != null)
                                {
                                    this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MaxMin), merged));
                                }
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, rng.RtRange.MaxMin), rng.MzSeries));
                            }
                            else
                            {
                                var rngPre = this.ranges[this.ranges.Count - 1];
                                this.ranges[this.ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(rngPre.RtRange.MinMin, rng.RtRange.MinMin), rngPre.MzSeries);
                                if (merged != null)
                                {
                                    this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MaxMin), merged));
                                }
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, rng.RtRange.MaxMin), rng.MzSeries));
                            }
                            toSetMinBoundary = false;
                        }
                        else if (rng.RtRange.MaxMin < rngAdd.MaxMin)
                        {
                            // This box starts at or before rngAdd and ends inside it: the box's
                            // own part stays, the overlap is merged, and the remainder up to
                            // rngAdd's end takes mzSeries.
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MinMin), rng.MzSeries));
                            if (merged != null)
                            {
                                this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, rng.RtRange.MaxMin), merged));
                            }
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                            toSetMaxBoundary = false;
                        }
                        else
                        {
                            // The four cases above cover every ordering of the two spans' bounds;
                            // the message reports both spans in minutes.
                            throw new ApplicationException(String.Format("?? RT_RANGE_SERIES.Select_ResultRangeRt_With_Conditions({0}-{1}, {2}-{3}", rng.RtRange.MinMin, rng.RtRange.MaxMin, rngAdd.MinMin, rngAdd.MaxMin));
                        }
                        // Any overlap places rngAdd's pieces, so it must not be added again before
                        // a later box or at the end.
                        toSetLower = false;
                    }
                }
                else
                {//inEx == BRANOTOR_RangeOpt_InEx.Exclude
                    if (rng.RtRange.MaxMin < rngAdd.MinMin)
                    {//add条件に合致しないtimespanだったらそのまま
                        this.ranges.Add(rng);
                        continue;
                    }
                    if (rngAdd.MaxMin < rng.RtRange.MinMin)
                    {//add条件に合致しないtimespanだったらそのまま
                        this.ranges.Add(rng);
                        continue;
                    }
                    // Exclude with rngAdd inside the box: the outer parts keep the box's series
                    // and only the middle is merged.
                    if (rng.RtRange.MinMin <= rngAdd.MinMin && rngAdd.MaxMin <= rng.RtRange.MaxMin)
                    {
                        this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MinMin), rng.MzSeries));
                        if (merged != null)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(rngAdd, merged));
                        }
                        this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, rng.RtRange.MaxMin), rng.MzSeries));
                        continue;
                    }
                    // The box lies wholly inside rngAdd, so it survives only as its merged series.
                    if (rngAdd.MinMin < rng.RtRange.MinMin && rng.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        if (merged != null)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(rng.RtRange, merged));
                        }
                        continue;
                    }
                    // rngAdd covers this box's left part: the overlap is merged and the right part
                    // keeps its series.
                    if (rngAdd.MinMin < rng.RtRange.MinMin)
                    {
                        if (merged != null)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MaxMin), merged));
                        }
                        this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, rng.RtRange.MaxMin), rng.MzSeries));
                        continue;
                    }
                    // rngAdd covers this box's right part: the left part keeps its series and the
                    // overlap is merged.
                    if (rng.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rng.RtRange.MinMin, rngAdd.MinMin), rng.MzSeries));
                        if (merged != null)
                        {
                            this.ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, rng.RtRange.MaxMin), merged));
                        }
                        continue;
                    }
                    throw new ApplicationException(String.Format("?? RT_RANGE_SERIES.Select_ResultRangeRt_With_Conditions({0}-{1}, {2}-{3}", rng.RtRange.MinMin, rng.RtRange.MaxMin, rngAdd.MinMin, rngAdd.MaxMin));
                }
            }
            // Still unplaced under Include means the list was empty or every box lay below rngAdd,
            // so rngAdd goes last.
            if (toSetLower)
            {
                this.ranges.Add(new RT_RANGE_BOX(rngAdd, mzSeries));
            }
            // Flags are only ever raised here, never lowered.
            if (toSetMinBoundary)
            {
                this.hasMinBoundary = true;
            }
            if (toSetMaxBoundary)
            {
                this.hasMaxBoundary = true;
            }
            this.ClearDuplication();
        }

        /// <summary>
        /// Writes to the console the min flag, each box's minute span followed by its MZ series'
        /// own DUMP output, and then the max flag.
        /// </summary>
        public void DUMP()
        {
            System.Console.WriteLine("      MIN BOUND : {0}", this.hasMinBoundary);
            for (int i = 0; i < this.ranges.Count; i++)
            {
                System.Console.Write("        {0} - {1}: ", ranges[i].RtRange.MinMin, ranges[i].RtRange.MaxMin);
                ranges[i].MzSeries.DUMP();
            }
            System.Console.WriteLine("      MAX BOUND : {0}", hasMaxBoundary);
        }
    }
}
