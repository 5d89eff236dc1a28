/// <summary>
/// Pairs two float values; ToString prints both with a "min" suffix.
/// </summary>
internal struct FloatPoint
{
	public float X;

	public float Y;

	public FloatPoint(float x, float y)
	{
		this.X = x;
		this.Y = y;
	}

	public override string ToString()
	{
		return string.Format("{0}min / {1}min", this.X, this.Y);
	}
}
