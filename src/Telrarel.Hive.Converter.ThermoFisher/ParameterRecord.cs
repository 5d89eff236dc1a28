/// <summary>
/// Holds seven values, each read and written through a paired getter and setter method, and
/// compares by value. Equals, GetHashCode and ToString all draw on the same seven fields, so two
/// records built with the same values are equal and hash alike. The numeric and flag values are
/// nullable, so a value that was never set stays null rather than becoming zero or false.
/// </summary>
internal sealed class ParameterRecord
{
    private string _file;

    private string _object;

    private decimal? _x;

    private decimal? _y;

    private int? _z;
    private string _originalText;
    private bool? _peakCenter;

    public ParameterRecord()
    {
    }

#pragma warning disable

    #region Properties

    public string Category()
    {
        return this._file;
    }

    public void SetCategory(string value)
    {
        this._file = value;
    }

    public string Label()
    {
        return this._object;
    }

    public void SetLabel(string value)
    {
        this._object = value;
    }

    public decimal? MinValue()
    {
        return this._x;
    }

    public void SetMinValue(decimal? value)
    {
        this._x = value;
    }

    public decimal? MaxValue()
    {
        return this._y;
    }

    public void SetMaxValue(decimal? value)
    {
        this._y = value;
    }

    public int? Precision()
    {
        return this._z;
    }

    public void SetPrecision(int? value)
    {
        this._z = value;
    }

    public string Unit()
    {
        return this._originalText;
    }

    public void SetUnit(string value)
    {
        this._originalText = value;
    }

    public bool? IsEnabled()
    {
        return this._peakCenter;
    }

    public void SetIsEnabled(bool? value)
    {
        this._peakCenter = value;
    }

    #endregion

#pragma warning restore

    /// <summary>
    /// A null argument or any non-ParameterRecord returns false. Otherwise every field must match:
    /// two nulls count as equal under the lifted == operators, and strings are compared by content.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj is not ParameterRecord comparePeakCenter)
        {
            return false;
        }

        return
            this._file == comparePeakCenter._file
            && this._object == comparePeakCenter._object
            && this._x == comparePeakCenter._x
            && this._y == comparePeakCenter._y
            && this._z == comparePeakCenter._z
            && this._originalText == comparePeakCenter._originalText
            && this._peakCenter == comparePeakCenter._peakCenter;
    }

    public override int GetHashCode()
    {
        // Each null field contributes 0 and the field hashes are XORed, so any two records that
        // Equals accepts produce the same value.
        return (this._file?.GetHashCode() ?? 0) ^
               (this._object?.GetHashCode() ?? 0) ^
               (this._x?.GetHashCode() ?? 0) ^
               (this._y?.GetHashCode() ?? 0) ^
               (this._z?.GetHashCode() ?? 0) ^
               (this._originalText?.GetHashCode() ?? 0) ^
               (this._peakCenter?.GetHashCode() ?? 0);
    }

    public override string ToString()
    {
        // The trailing ", PEAK Center" appears only when the flag is true. False and null both add
        // nothing, so the text alone does not tell those two apart.
        return $"FILE: {this._file}, Object: {this._object}, X: {this._x}, Y: {this._y}, Z: {this._z}, OriginalText: {this._originalText}" + (this._peakCenter == false ? string.Empty : this._peakCenter == true ? ", PEAK Center" : string.Empty);
    }
}
