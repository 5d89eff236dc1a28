/// <summary>
/// Holds one detected peak's position, height, left and right base and prominence as a mutable
/// value type with a get and set pair per field. Because it is a struct, calling a setter on a copy
/// taken from a list leaves the stored element unchanged.
/// </summary>
internal struct Peak
{
    double _position;
    double _height;
    double _leftBase;
    double _rightBase;
    double _prominence;

    public double GetPosition()
    {
        return _position;
    }
    public void SetPosition(double x)
    {
        _position = x;
    }

    public double GetHeight()
    {
        return _height;
    }
    public void SetHeight(double x)
    {
        _height = x;
    }

    public double GetLeftBase()
    {
        return _leftBase;
    }
    public void SetLeftBase(double x)
    {
        _leftBase = x;
    }

    public double GetRightBase()
    {
        return _rightBase;
    }
    public void SetRightBase(double x)
    {
        _rightBase = x;
    }

    public double GetProminence()
    {
        return _prominence;
    }
    public void SetProminence(double x)
    {
        _prominence = x;
    }
}
