/*
 * Holds a pair of float coordinates and formats them through a resource format string.
 */
namespace Telrarel.Hive.NetCdfConverter
{
    internal struct FloatPoint
    {
        public float X;
        public float Y;

        public FloatPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return string.Format( ResourceStrings.Get(-465565723), X, Y);
        }
    }
}
