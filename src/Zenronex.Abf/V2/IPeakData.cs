namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Both values are float, so precision is single.
    /// </summary>
    public interface IPeakData
    {
        float X { get; set; }
        float Intensity { get; set; }
        // The values a window average reads: a point of a chromatogram has a retention time, a
        // peak of a spectrum an m/z; the center, width and height describe the point as a peak.
        float? RealTime => null;
        float OriginalCenter => X;
        float OriginalWidth => 0f;
        float OriginalMaxHeight => Intensity;
        float? MZ => null;
    }
}
