/// <summary>
/// Mutable pair of double coordinates; the constructor chains to this() before calling both
/// setters.
/// </summary>
internal struct Point2D
{
  private double x;
  private double y;
  public Point2D( double xValue, double yValue ) : this()
  {
    SetX( xValue );
    SetY( yValue );
  }

  public double GetX() => x;

  public void SetX( double value ) => x = value;

  public double GetY() => y;

  public void SetY( double value ) => y = value;
}
