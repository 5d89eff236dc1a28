using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

/// <summary>
/// Which spectra a TDF conversion writes: one per mobility scan (profile or centroid), and/or the
/// summed spectra per frame (groups).
/// </summary>
[Flags]
internal enum OutputModes
{
    Profile = 1,
    Centroid = 1 << 1,
    Groups = 1 << 2,
}

/// <summary>
/// An m/z and intensity pair of arrays of one spectrum.
/// </summary>
internal sealed class SpectrumData
{
    private readonly double[] _Mz;
    private readonly double[] _Intensities;

    internal SpectrumData(double[] mz, double[] intensities)
    {
        _Mz = mz;
        _Intensities = intensities;
    }

    internal double[] GetMz() => _Mz;

    internal double[] GetIntensities() => _Intensities;
}

internal static class QueryRunner
{
    /// <summary>
    /// Runs the command and returns every row as its column values, read to the end before the
    /// reader closes.
    /// </summary>
    internal static IEnumerable<object[]> ExecuteToCollection(SQLiteCommand command)
    {
        var rows = new List<object[]>();
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
        }
        return rows;
    }
}

/// <summary>
/// A named value handed to a settings object as one of its sources (an attribute of the written
/// sample, data set or spectrum).
/// </summary>
internal sealed class NamedValue<T> : IValueHolder<T>
{
    private readonly string _Name;
    private readonly T _Value;

    internal NamedValue(string name, T value)
    {
        _Name = name;
        _Value = value;
    }

    public string GetName() => _Name;

    public string GetDisplayName() => Convert.ToString(_Value, System.Globalization.CultureInfo.InvariantCulture);

    public T Value() => _Value;
}

internal static class MetadataSetter
{
    internal static void SetMetadata(IScanSettings settings, string key, object value)
        => settings.AddSource(new NamedValue<object>(key, value));
}

internal static class AttributeSetter
{
    internal static void SetAttribute(ISourceContainer target, string key, string value)
        => target.AddSource(new NamedValue<string>(key, value));

    internal static void SetAttribute<T>(ISourceContainer target, string key, T value)
        => target.AddSource(new NamedValue<T>(key, value));
}

internal static class PeakWriter
{
    /// <summary>
    /// Hands line-spectrum peaks to the spectrum as its centroid data.
    /// </summary>
    internal static void WritePeaks(IFrameSettings spectrum, double[] mz, float[] intensities, bool flag)
        => spectrum.ApplyMassCalibration(mz, Array.ConvertAll(intensities, x => (double)x), flag);
}

internal static class ExceptionFilter
{
    internal static void ForEach<T>(IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }

    /// <summary>
    /// True when a native library could not be loaded; gives the name the message names.
    /// </summary>
    internal static bool IsLoadFailure(DllNotFoundException ex, out string library)
    {
        library = ex.Message;
        return true;
    }
}
