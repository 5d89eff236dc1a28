using System.Collections.Generic;

/// <summary>
/// One scan row of the acquisition method XML: the name, the primary (precursor) and secondary
/// (product) m/z with their stop and step, the collision energy, retention time, block, group and
/// number, and whether the row is enabled.
/// </summary>
internal sealed class ScanEntry
{
    private string name;
    private double primary, secondary, primaryStop, secondaryStop, primaryStep, secondaryStep, energy, extra;
    private double? time, value;
    private bool flag, enabled;
    private int block, group, number;
    private bool? active;

    internal string GetName() => name;
    internal void SetName(string v) => name = v;
    internal double GetPrimary() => primary;
    internal void SetPrimary(double v) => primary = v;
    internal double GetSecondary() => secondary;
    internal void SetSecondary(double v) => secondary = v;
    internal double GetPrimaryStop() => primaryStop;
    internal void SetPrimaryStop(double v) => primaryStop = v;
    internal double GetSecondaryStop() => secondaryStop;
    internal void SetSecondaryStop(double v) => secondaryStop = v;
    internal double GetPrimaryStep() => primaryStep;
    internal void SetPrimaryStep(double v) => primaryStep = v;
    internal double GetSecondaryStep() => secondaryStep;
    internal void SetSecondaryStep(double v) => secondaryStep = v;
    internal double GetEnergy() => energy;
    internal void SetEnergy(double v) => energy = v;
    internal double? GetTime() => time;
    internal void SetTime(double? v) => time = v;
    internal double GetExtra() => extra;
    internal void SetExtra(double v) => extra = v;
    internal bool GetFlag() => flag;
    internal void SetFlag(bool v) => flag = v;
    internal int GetBlock() => block;
    internal void SetBlock(int v) => block = v;
    internal int GetGroup() => group;
    internal void SetGroup(int v) => group = v;
    internal int GetNumber() => number;
    internal void SetNumber(int v) => number = v;
    internal double? GetValue() => value;
    internal void SetValue(double v) => value = v;
    internal bool? GetActive() => active;
    internal void SetActive(bool v) => active = v;

    public override string ToString()
        => string.Join("\t", name, primary, secondary, energy, time, block, group, number, value, active);
}

/// <summary>
/// A time segment of the method: its number, the carried primary and secondary values and its
/// points.
/// </summary>
internal sealed class Segment
{
    private int number;
    private double? primary, secondary;
    private readonly List<int> points = new List<int>();

    internal int GetNumber() => number;
    internal void SetNumber(int v) => number = v;
    internal double? GetPrimary() => primary;
    internal void SetPrimary(double? v) => primary = v;
    internal double? GetSecondary() => secondary;
    internal void SetSecondary(double? v) => secondary = v;
    internal List<int> GetPoints() => points;
}

/// <summary>The kind of an MS/MS scan of the method.</summary>
internal enum ScanKind
{
    NA,
    PrecursorScan,
    ProductScan,
    ConstantNeutralLossOrGainScan,
}
