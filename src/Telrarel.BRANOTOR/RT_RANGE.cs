/*
 * Models a span of TimeSpan values that can be built and read in minutes, and can be combined with
 * + into one span covering both operands.
 */
using System;

namespace Telrarel.BRANOTOR
{
    public class RT_RANGE : MinMaxRange<TimeSpan>
    {
        /// <summary>
        /// Lowest and highest minute values that RT_RANGE_SERIES uses as the two ends of a full
        /// span.
        /// </summary>
        public static readonly Double MinMinValue = 0;
        public static readonly Double MaxMinValue = 999999;

        public RT_RANGE() : base() { }
        public RT_RANGE(TimeSpan t1,TimeSpan t2)
        {
            min = t1;
            max = t2;
            initialized = true;
        }
        /// <summary>
        /// Both Double arguments are minutes, converted through TimeSpan.FromMinutes.
        /// </summary>
        public RT_RANGE(Double t1, Double t2)
        {
            min = TimeSpan.FromMinutes(t1);
            max = TimeSpan.FromMinutes(t2);
            initialized = true;
        }
        /// <summary>
        /// Copies src's bounds and marks this range initialized whatever src's own state is; a null
        /// src throws.
        /// </summary>
        public RT_RANGE(RT_RANGE src)
        {
            min = src.min;
            max = src.max;
            initialized = true;
        }

        public override TimeSpan NullValue => new TimeSpan(0);
        /// <summary>
        /// An uninitialized range reads as 0 minutes here and in MinMin, through NullValue.
        /// </summary>
        public Double MaxMin {
            get
            {
                return (initialized?max:NullValue).TotalMinutes;
            }
        }
        public Double MinMin {
            get
            {
                return (initialized?min:NullValue).TotalMinutes;
            }
        }

        public MinMaxDoubleRange ToMinutes()
        {
            return new MinMaxDoubleRange(this.Min.TotalMinutes, this.Max.TotalMinutes);
        }

        public void Update(Double rt) {
            base.Update(TimeSpan.FromMinutes(rt));
        }
        /// <summary>
        /// When either side is null or has no value, the other operand itself is returned, not a
        /// copy, and it may be null.
        /// </summary>
        public static RT_RANGE operator +(RT_RANGE a, RT_RANGE b)
        {
            if (a == null || !a.HasValue)
            {
                return b;
            }
            if (b == null || !b.HasValue)
            {
                return a;
            }
            RT_RANGE ret = new RT_RANGE() { initialized = true };
            ret.Update(a);
            ret.Update(b);
            return ret;
        }
    }
}
