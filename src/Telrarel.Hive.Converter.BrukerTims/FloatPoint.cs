/// <summary>
/// Pairs two floats, X and Y, and formats both through a resolved format string.
/// </summary>
struct FloatPoint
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
        return string.Format(StringResolver.GetString(613451743), this.X, this.Y);
    }
}
