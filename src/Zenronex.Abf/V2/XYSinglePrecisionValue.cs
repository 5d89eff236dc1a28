/*
 * Pairs two single-precision floats as mutable public X and Y fields.
 */
namespace Zenronex.Abf.V2
{
	public struct XYSinglePrecisionValue
	{
		public float X;
		public float Y;

		public XYSinglePrecisionValue(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}
		
		public override string ToString()
		{
			// Separates X and Y with one space, formatted in the current culture.
			return string.Format("{0} {1}", X, Y);
		}
	}
}
