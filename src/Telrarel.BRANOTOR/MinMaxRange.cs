using System;
using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// A [min, max] range that widens with the values it is updated with. Min and Max of a range
    /// with no value are the defaults of T; NullValue is what views of such a range report.
    /// </summary>
    [DataContract]
    public abstract class MinMaxRange<T> where T : IComparable
    {
        [DataMember] protected T min;
        [DataMember] protected T max;
        [DataMember] protected bool initialized;

        public T Min => min;
        public T Max => max;
        public bool HasValue => initialized;
        public abstract T NullValue { get; }

        public void Update(params T[] values)
        {
            foreach (T value in values)
            {
                if (!initialized) { min = max = value; initialized = true; }
                if (min.CompareTo(value) > 0) min = value;
                if (max.CompareTo(value) < 0) max = value;
            }
        }

        public void Update(MinMaxRange<T> range)
        {
            if (range != null && range.initialized) Update(range.min, range.max);
        }

        public override string ToString() => initialized ? min + " - " + max : string.Empty;
    }

    public class MinMaxDoubleRange : MinMaxRange<double>
    {
        public MinMaxDoubleRange(double min, double max)
        {
            this.min = min;
            this.max = max;
            this.initialized = true;
        }

        public override double NullValue => 0.0;
    }
}

namespace Zenronex.Files
{
    /// <summary>
    /// Untyped view of a ValueRange.
    /// </summary>
    [DataContract]
    public abstract class ValueRangeAbs
    {
        public abstract object MinObj { get; }
        public abstract object MaxObj { get; }
        public abstract bool HasValue { get; }
    }

    /// <summary>
    /// The measurements of an ABF file (IABFFile).
    /// </summary>
    public class ABFMeasurementCollection
    {
    }
}
