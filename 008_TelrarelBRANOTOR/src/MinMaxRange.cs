using System;
using System.Runtime.Serialization;
using Zenronex.Files;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// A [min, max] range with the value that stands for "no value" in views of an empty range.
    /// </summary>
    [DataContract]
    public abstract class MinMaxRange<T> : ValueRange<T> where T : IComparable
    {
        public abstract T NullValue { get; }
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
