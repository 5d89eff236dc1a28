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

    internal string bqi() => name;
    internal void bqj(string v) => name = v;
    internal double bqk() => primary;
    internal void bql(double v) => primary = v;
    internal double bqm() => secondary;
    internal void bqn(double v) => secondary = v;
    internal double bqo() => primaryStop;
    internal void bqp(double v) => primaryStop = v;
    internal double bqq() => secondaryStop;
    internal void bqr(double v) => secondaryStop = v;
    internal double bqs() => primaryStep;
    internal void bqt(double v) => primaryStep = v;
    internal double bqu() => secondaryStep;
    internal void bqv(double v) => secondaryStep = v;
    internal double bqw() => energy;
    internal void bqx(double v) => energy = v;
    internal double? bqy() => time;
    internal void bqz(double? v) => time = v;
    internal double bra() => extra;
    internal void brb(double v) => extra = v;
    internal bool brc() => flag;
    internal void brd(bool v) => flag = v;
    internal int bre() => block;
    internal void brf(int v) => block = v;
    internal int brg() => group;
    internal void brh(int v) => group = v;
    internal int bri() => number;
    internal void brj(int v) => number = v;
    internal double? brk() => value;
    internal void brl(double v) => value = v;
    internal bool? brm() => active;
    internal void brn(bool v) => active = v;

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

    internal int adt() => number;
    internal void adu(int v) => number = v;
    internal double? adv() => primary;
    internal void adw(double? v) => primary = v;
    internal double? adx() => secondary;
    internal void ady(double? v) => secondary = v;
    internal List<int> adz() => points;
}

/// <summary>The kind of an MS/MS scan of the method.</summary>
internal enum ScanKind
{
    NA,
    PrecursorScan,
    ProductScan,
    ConstantNeutralLossOrGainScan,
}

internal static class MethodFileExtensions
{
    /// <summary>The enabled scan rows of the method (MethodFile.GetItems).</summary>
    internal static List<ScanEntry> age(this MethodFile methodFile) => methodFile.GetItems();
}
