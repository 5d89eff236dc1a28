/// <summary>
/// A value-type point that pairs a mass (x) with an intensity (y) and a weight. Both constructors
/// set the weight to 1.0.
/// </summary>
internal struct Point2D
{
    private double mass;
    internal Point2D(double x, double y)
    {
        this.SetMass(x);
        this.SetIntensity(y);
        this.SetWeight(1.0);
    }

    /// <summary>
    /// The float overload widens both coordinates to double, giving the same result as the double
    /// constructor.
    /// </summary>
    internal Point2D(float x, float y)
    {
        this.SetMass((double)x);
        this.SetIntensity((double)y);
        this.SetWeight(1.0);
    }

    public readonly double GetMass()
    {
        return this.mass;
    }

    public void SetMass(double value)
    {
        this.mass = value;
    }

    private double intensity;
    public readonly double GetIntensity()
    {
        return this.intensity;
    }

    public void SetIntensity(double value)
    {
        this.intensity = value;
    }

    /// <summary>
    /// Set to 1.0 by both constructors; only SetWeight changes it.
    /// </summary>
    private double weight;

    public readonly double GetWeight()
    {
        return this.weight;
    }

    public void SetWeight(double value)
    {
        this.weight = value;
    }
}
