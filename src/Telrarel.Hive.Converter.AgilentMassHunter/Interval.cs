/// <summary>
/// Mutable pair of doubles set through the constructor or setters; nothing checks that start
/// precedes end.
/// </summary>
internal struct Interval
{
private double start;

private double end;public Interval(double start, double end) : this()
{
SetStart(start);
SetEnd(end);
}public double GetStart()
{
return start;

}
public void SetStart(double value)
{
start = value;
}
public double GetEnd()
{
return end;

}
public void SetEnd(double value)
{
end = value;
}
}
