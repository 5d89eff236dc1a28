namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Both values are float, so precision is single.
    /// </summary>
    public interface IPeakData
    {
        float X { get; set; }
        float Intensity { get; set; }
    }
}
