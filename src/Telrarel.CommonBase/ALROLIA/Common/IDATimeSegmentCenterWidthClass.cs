/*
 * Time segment built from a center and a width but stored only as start and end on the base class;
 * CenterTime and TimeWidth are recomputed from those two on each read and rewrite both on each
 * write.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public class IDATimeSegmentCenterWidthClass : IDATimeSegmentBaseClass,
                                                  IDATimeSegmentCenterWidth,
                                                  IDATimeSegment

    {
        #region Constructor
        public IDATimeSegmentCenterWidthClass(double centerTime, double timeWidth) : base()
        {
            // Each end sits half a width from the center: center 5, width 2 gives start 4 and end
            // 6.
            this.StartTime = centerTime - (timeWidth / 2.0);
            this.EndTime = centerTime + (timeWidth / 2.0);
        }
        #endregion

        #region Public properties
        public double CenterTime
        {
            get
            {
                // Reads Value on both nullable times, so it throws if either is null.
                return (this.StartTime.Value + this.EndTime.Value) * 0.5;
            }
            set
            {
                // Keeps the present width and moves both ends: start 4, end 6 moved to center 10
                // gives 9 and 11. Math.Abs keeps the half-width non-negative, and a null end
                // counts as zero.
                var half = (Math.Abs(this.EndTime.GetValueOrDefault() - this.StartTime.GetValueOrDefault())) / 2;
                this.StartTime = value - half;
                this.EndTime = value + half;
            }
        }
        public double TimeWidth 
        { 
            get
            {
                // Signed difference of the two stored times; Value throws if either is null.
                return this.EndTime.Value - this.StartTime.Value;
            } 
            set
            {
                // The current center, with null ends counted as zero.
                var center_time = (StartTime.GetValueOrDefault() + EndTime.GetValueOrDefault()) / 2.0;
                var half_width = value / 2.0;
                // Keeps the start from going below zero by moving the center to half the
                // width, so start lands at zero. Center 1, width 4 gives start 0, end 4.
                if ((center_time - half_width) < 0) center_time = half_width;

                StartTime = center_time - half_width;
                EndTime = center_time + half_width;
            } 
        }
        #endregion
    }
}
