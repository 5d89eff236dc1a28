/// <summary>
/// Holds an x, y pair and a weight for QuadraticFitter's sums; both constructors set weight 1, so
/// points made this way count equally, and the float overload widens its arguments to double.
/// </summary>
internal struct WeightedPoint
{
	private double x;
	private double y;
	private double weight;

	internal WeightedPoint(double x, double y)
	{
		this.x = 0;
		this.y = 0;
		this.weight = 0;
		this.SetX(x);
		this.SetY(y);
		this.SetWeight(1);
	}

	internal WeightedPoint(float x, float y)
	{
		this.x = 0;
		this.y = 0;
		this.weight = 0;
		this.SetX(x);
		this.SetY(y);
		this.SetWeight(1);
	}

	public double GetX()
	{
		return this.x;
	}

	public void SetX(double value)
	{
		this.x = value;
	}

	public double GetY()
	{
		return this.y;
	}

	public void SetY(double value)
	{
		this.y = value;
	}

	public double GetWeight()
	{
		return this.weight;
	}

	public void SetWeight(double value)
	{
		this.weight = value;
	}
}
