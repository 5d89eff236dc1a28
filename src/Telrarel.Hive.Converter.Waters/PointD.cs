/// <summary>
/// Plain pair of doubles with get/set accessors; as a struct it is copied on assignment, so setters
/// on a copy leave the original unchanged.
/// </summary>
internal struct PointD
{
    private double x;
    private double y;

    public PointD(double x, double y)
    {
        this.x = x;
        this.y = y;
    }

    public double GetX() { return x; }
    public void SetX(double value) { x = value; }
    public double GetY() { return y; }
    public void SetY(double value) { y = value; }
}
