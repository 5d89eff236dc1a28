using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Implements an instance representing one value based on a pair of center and width
    /// which means [center + width/2, center - width/2] expressed as an interval in a real number space.
    /// </summary>
    public class DoubleValueCenterWidth : ValueCenterWidth<Double>
    {        
        /// <summary>
        /// Constructor.
        /// </summary>
        public DoubleValueCenterWidth(Double center, Double width) : base(center, width) { }

        /// <summary>
        /// Center value of range which is represented.
        /// </summary>
        /// <summary>
        /// The base constructor receives center and width; this override relies on it to store them
        /// through these properties.
        /// </summary>
        public override Double Center { get => base.Center; set => base.Center = value; }

        /// <summary>
        /// Width value of a range which is to be expressed by this instance.
        /// </summary>
        public override Double Width { get => base.Width; set => base.Width = value; }

        /// <summary>
        /// With center 10 and width 4, the bounds are 8 and 12.
        /// </summary>
        public override Double UpperBound => Center + Width * 0.5;

        public override Double LowerBound => Center - Width * 0.5;

        /// <summary>
        /// Setting a range stores its midpoint and span; range 8 to 12 gives center 10 and width 4.
        /// </summary>
        public override ValueRange<Double> ValueRange { get => new ValueRange<Double>(LowerBound, UpperBound); set { Center = (value.Lo + value.Hi) * 0.5; Width = value.Hi - value.Lo; } }
    }
}
