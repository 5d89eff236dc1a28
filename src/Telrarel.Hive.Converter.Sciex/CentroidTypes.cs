using System;

/// <summary>
/// One profile point as CentroidProcessor labels it (with record details on): mass, raw intensity,
/// region id and smoothed intensity.
/// </summary>
internal sealed class CentroidPeak
{
    private readonly double _mass;
    private readonly double _intensity;
    private int _regionId;
    private double _smoothedIntensity;

    internal CentroidPeak(double mass, double intensity)
    {
        _mass = mass;
        _intensity = intensity;
    }

    internal double GetMass() => _mass;
    internal double GetIntensity() => _intensity;
    internal int GetRegionId() => _regionId;
    internal double GetSmoothedIntensity() => _smoothedIntensity;
    internal void SetRegionId(int regionId) => _regionId = regionId;
    internal void SetSmoothedIntensity(double smoothedIntensity) => _smoothedIntensity = smoothedIntensity;
}

/// <summary>
/// A centroided point of a profile spectrum: mass and intensity.
/// </summary>
internal sealed class ProfilePoint
{
    private readonly double _mass;
    private readonly double _intensity;

    internal ProfilePoint(double mass, double intensity)
    {
        _mass = mass;
        _intensity = intensity;
    }

    internal double GetMass() => _mass;
    internal double GetIntensity() => _intensity;
}

/// <summary>
/// Details of one centroided region: first and last mass, apex mass, centroid mass and apex intensity.
/// </summary>
internal sealed class PeakDetail
{
    internal double StartMass { get; private set; }
    internal double EndMass { get; private set; }
    internal double ApexMass { get; private set; }
    internal double CentroidMass { get; private set; }
    internal double Intensity { get; private set; }

    internal void SetStartMass(double value) => StartMass = value;
    internal void SetEndMass(double value) => EndMass = value;
    internal void SetApexMass(double value) => ApexMass = value;
    internal void SetCentroidMass(double value) => CentroidMass = value;
    internal void SetIntensity(double value) => Intensity = value;
}

internal static class SortNumberArray
{
    /// <summary>
    /// Sorts the keys ascending and moves the items with them.
    /// </summary>
    internal static void Sort(double[] keys, int[] items) => Array.Sort(keys, items);
}
