using System;
using System.Linq;
using Telrarel.ALROLIA.NetCdfReader;

/// <summary>
/// A chromatogram detector of a netCDF chromatography file (PDA, analog, MRM or MS chromatogram):
/// name, unit and description texts and the X (time, minutes) / Y (ordinate) values.
/// </summary>
internal sealed class AlroliaSupplementalDetectorInfo
{
    private const double SecondsPerMinute = 60.0;

    private readonly MeasurementRecord _record;
    private readonly MeasurementType _type;
    private string _name;
    private string _unit;
    private string _description;

    internal AlroliaSupplementalDetectorInfo(MeasurementRecord record, MeasurementType type)
    {
        _record = record;
        _type = type;
    }

    internal MeasurementType GetMeasurementType() => _type;
    internal string GetName() => _name;
    internal string GetUnit() => _unit;
    internal string GetDescription() => _description;
    internal void SetName(string name) => _name = name;
    internal void SetUnit(string unit) => _unit = unit;
    internal void SetDescription(string description) => _description = description;

    /// <summary>
    /// The ordinate variable (the one the chromatogram test of NetCdfDataset requires), as doubles.
    /// </summary>
    internal double[] GetYValues() => ReadNumbers(ResourceStrings.GetString(-465561076)) ?? new double[0];

    /// <summary>
    /// The explicit time variable when the file has it, else delay + i * sampling interval, from the
    /// two scalar variables of the chromatogram test.
    /// </summary>
    internal double[] GetXValues()
    {
        double[] seconds = ReadNumbers(ResourceStrings.GetString(-465561049));
        if (seconds == null)
        {
            double interval = _record.Source().GetSecondVariableValue() ?? 0;
            double delay = _record.Source().GetThirdVariableValue() ?? 0;
            seconds = Enumerable.Range(0, GetYValues().Length).Select(i => delay + i * interval).ToArray();
        }
        return seconds.Select(s => s / SecondsPerMinute).ToArray();
    }

    private double[] ReadNumbers(string key)
    {
        NetCdfDataset source = _record.Source();
        if (source.doubleVariables.TryGetValue(key, out double[] d)) return d;
        if (source.floatVariables.TryGetValue(key, out float[] f)) return f.Select(v => (double)v).ToArray();
        if (source.intVariables.TryGetValue(key, out int[] n)) return n.Select(v => (double)v).ToArray();
        if (source.shortVariables.TryGetValue(key, out short[] s)) return s.Select(v => (double)v).ToArray();
        return null;
    }
}
