using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis;
using Telrarel.ALROLIA.Common;

internal static class ExceptionFilter
{
    /// <summary>
    /// True for an I/O error the open maps to "file in use or unreadable"; gives the HRESULT.
    /// </summary>
    internal static bool TryGetHResult(IOException ex, out int code)
    {
        code = ex.HResult;
        return true;
    }
}

internal static class ListHelper
{
    /// <summary>True when the list holds any item.</summary>
    internal static bool HasItems<T>(List<T> list) => list != null && list.Count > 0;
}

internal static class RangeReader
{
    /// <summary>
    /// The acquired retention-time range of the data file, or null when it cannot be read.
    /// </summary>
    internal static AlroliaValueRange<double> ReadRetentionTimeRange(string path)
    {
        try
        {
            var reader = new MassSpecDataReader();
            if (!reader.OpenDataFile(path))
            {
                return null;
            }
            try
            {
                var count = (int)reader.MSScanFileInformation.TotalScansPresent;
                return count == 0 ? null : new AlroliaValueRange<double>(Enumerable.Range(0, count).Select(i => reader.GetScanRecord(i).RetentionTime));
            }
            finally
            {
                reader.CloseDataFile();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

internal static class ChromMath
{
    /// <summary>The precursor m/z of an MRM chromatogram.</summary>
    internal static double GetPrecursorMz(IBDAChromData data) => data.MZOfInterest[0].Start;

    /// <summary>The product m/z of an MRM chromatogram.</summary>
    internal static double GetProductMz(IBDAChromData data)
        => data.MeasuredMassRange[0] is CenterWidthRange range ? range.Center : data.MeasuredMassRange[0].Start;
}

/// <summary>
/// A transition: precursor m/z, product m/z and collision energy, equal within 0.1.
/// </summary>
internal class ChromKey : IEquatable<ChromKey>
{
    internal readonly double Precursor, Product, Energy;

    internal ChromKey(IBDAChromData data) : this(ChromMath.GetPrecursorMz(data), ChromMath.GetProductMz(data), data.CollisionEnergy) { }

    protected ChromKey(double precursor, double product, double energy)
    {
        Precursor = precursor;
        Product = product;
        Energy = energy;
    }

    public bool Equals(ChromKey other)
        => other != null && Math.Round(Precursor, 1) == Math.Round(other.Precursor, 1) && Math.Round(Product, 1) == Math.Round(other.Product, 1) && Math.Round(Energy, 1) == Math.Round(other.Energy, 1);

    public override bool Equals(object obj) => Equals(obj as ChromKey);

    public override int GetHashCode() => (Math.Round(Precursor, 1), Math.Round(Product, 1), Math.Round(Energy, 1)).GetHashCode();

    public override string ToString() => $"{Precursor}>{Product} CE {Energy}";
}

/// <summary>The transition of a method row together with its compound name.</summary>
internal sealed class GroupKey : ChromKey
{
    internal readonly string CompoundName;

    internal GroupKey(ScanEntry entry) : base(entry.GetPrimary(), entry.GetSecondary(), entry.GetEnergy()) => CompoundName = entry.GetName() ?? string.Empty;

    public override bool Equals(object obj) => obj is GroupKey other && Equals((ChromKey)other) && CompoundName == other.CompoundName;

    public override int GetHashCode() => base.GetHashCode();

    public override string ToString() => CompoundName + " " + base.ToString();
}

/// <summary>An MS level and collision energy pair.</summary>
internal sealed class LevelEnergyKey<T0, T1>
{
    private readonly T0 level;
    private readonly T1 energy;

    internal LevelEnergyKey(T0 level, T1 energy)
    {
        this.level = level;
        this.energy = energy;
    }

    internal T0 GetLevel() => level;

    internal T1 GetEnergy() => energy;

    public override bool Equals(object obj)
        => obj is LevelEnergyKey<T0, T1> other && EqualityComparer<T0>.Default.Equals(level, other.level) && EqualityComparer<T1>.Default.Equals(energy, other.energy);

    public override int GetHashCode() => (level, energy).GetHashCode();
}

/// <summary>A chromatogram and its distance in time from a wanted start.</summary>
internal sealed class TimedChromatogram<T0, T1>
{
    private readonly T0 item;
    private readonly T1 distance;

    internal TimedChromatogram(T0 item, T1 distance)
    {
        this.item = item;
        this.distance = distance;
    }

    internal T0 GetItem() => item;

    internal T1 GetDistance() => distance;
}
