/*
 * Time segment whose start and end may each be absent, tracked by a flag field kept beside the
 * base values. Setting a side to a number stores it and sets that side's flag; setting null clears
 * the flag and stores negative infinity for start or positive infinity for end. Getters return
 * null whenever the flag is clear, whatever the base holds.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public class IDATimeSegmentStartEndClass : IDATimeSegmentBaseClass,
                                               IDATimeSegmentStartEnd,
                                               IDATimeSegment
    {
        #region Variables
        /// <summary>
        /// Records which of start and end currently hold a value; it begins as NotDefined because
        /// the field starts at zero.
        /// </summary>
        private IDATimeSegmentValueTypes _timeSegmentType;
        #endregion

        #region Constructor
        public IDATimeSegmentStartEndClass() : base() { }
        /// <summary>
        /// Passes both arguments through the setters so the flags match them: (3.0, null) gives
        /// StartDefined only, with the base end held at positive infinity.
        /// </summary>
        public IDATimeSegmentStartEndClass(double? startTime = null, double? endTime = null) : base()
        {
            this.StartTime = startTime;
            this.EndTime = endTime;
        }
        #endregion

        #region Public properties
        public double? StartTime
        {
            get
            {
                // The flag, not the stored number, decides whether a start exists.
                if (IDATimeSegmentHelper.IsStartDefined(this.TimeSegmentType) == false)
                {
                    return null;
                }
                return base.StartTime;
            }
            set
            {
                if (value != null)
                {
                    this.TimeSegmentType |= IDATimeSegmentValueTypes.StartDefined;
                    base.StartTime = value;
                }
                else
                {
                    // Clears only the start bit, leaving any end flag as it was.
                    this.TimeSegmentType &= (~IDATimeSegmentValueTypes.StartDefined);
                    base.StartTime = Double.NegativeInfinity;
                }
            }
        }

        public double? EndTime
        {
            get
            {
                if (IDATimeSegmentHelper.IsEndDefined(this.TimeSegmentType) == false)
                {
                    return null;
                }
                return base.EndTime;
            }
            set
            {
                if (value != null)
                {
                    this.TimeSegmentType |= IDATimeSegmentValueTypes.EndDefined;
                    base.EndTime = value;
                }
                else
                {
                    this.TimeSegmentType &= (~IDATimeSegmentValueTypes.EndDefined);
                    // Positive infinity pairs with the negative infinity used for a missing start.
                    base.EndTime = Double.PositiveInfinity;
                }
            }
        }

        public IDATimeSegmentValueTypes TimeSegmentType
        {
            get
            {
                return this._timeSegmentType;
            }
            // Protected, so outside this class and its subclasses the flags change only through
            // StartTime and EndTime.
            protected set
            {
                this._timeSegmentType = value;
            }
        }
        #endregion
    }
}
