namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Implements an instance representing one value based on a pair of center and width
    /// which means [center + width/2, center - width/2] expressed as an interval in a real number space.
    /// </summary>
    public class FloatValueCenterWidth : ValueCenterWidth<float>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FloatValueCenterWidth(float center, float width) : base(center, width) { }

        /// <summary>
        /// Center value of range which is represented.
        /// </summary>
        public override float Center { get => base.Center; set => base.Center = value; }

        /// <summary>
        /// Width value of a range which is to be expressed by this instance.
        /// </summary>
        public override float Width { get => base.Width; set => base.Width = value; }

        /// <summary>
        /// With center 10 and width 4, the bounds are 8 and 12, all in float precision.
        /// </summary>
        public override float UpperBound => Center + Width * 0.5f;

        public override float LowerBound => Center - Width * 0.5f;

        /// <summary>
        /// Setting a range stores its midpoint and span; range 8 to 12 gives center 10 and width 4.
        /// </summary>
        public override ValueRange<float> ValueRange { get => new ValueRange<float>(LowerBound, UpperBound); set { Center = (value.Lo + value.Hi) * 0.5f; Width = value.Hi - value.Lo; } }
    }
}
