/*
 * Builds a value key from one ScanEntry. The constructor copies two ranges, the energy, the time
 * and the block level, then classifies the scan by how the two ranges relate. Equals and
 * GetHashCode use only the five copied inputs, so entries with matching settings act as one key in
 * hashed collections.
 */
using System;
using Telrarel.ALROLIA.AgilentMassHunterReader;
using System.Collections.Generic;

/// <summary>
/// Identifies a scan by its two ranges, collision energy, retention time and MS level, and derives a scan
/// kind and value from the ranges.
/// </summary>
internal sealed class ScanRangeKey
{
    private readonly ValueRange3<double> primaryRange;

    private readonly ValueRange3<double> secondaryRange;

    private readonly double collisionEnergy;

    private readonly double? retentionTime;

    private readonly int msLevel;

    private readonly ScanKind scanType;

    private readonly double scanValue;

    internal ScanRangeKey(ScanEntry rawSpec)
    {
        primaryRange = new ValueRange3<double>(rawSpec.GetPrimary(), rawSpec.GetPrimaryStop(), rawSpec.GetPrimaryStep());

        secondaryRange = new ValueRange3<double>(rawSpec.GetSecondary(), rawSpec.GetSecondaryStop(), rawSpec.GetSecondaryStep());

        collisionEnergy = rawSpec.GetEnergy();

        retentionTime = rawSpec.GetTime();

        msLevel = rawSpec.GetBlock();

        // Classification runs last because ClassifyScan reads the range fields assigned above.
        var tmp = ClassifyScan();

        scanType = tmp.Item1;

        scanValue = tmp.Item2;
    }

    public ValueRange3<double> GetPrimaryRange() => this.primaryRange;

    public ValueRange3<double> GetSecondaryRange() => this.secondaryRange;

    public double GetCollisionEnergy() => this.collisionEnergy;

    public double? GetRetentionTime() => this.retentionTime;

    public int GetMsLevel() => this.msLevel;

    public ScanKind GetScanType() => this.scanType;

    public double GetScanValue() => this.scanValue;

    private (ScanKind, double) ClassifyScan()
    {
        // A missing range gives NA with value 0.
        if (this.GetPrimaryRange() == null || this.GetSecondaryRange() == null)
            return (ScanKind.NA, 0d);

        //Constant Neutral Loss
        if (this.GetPrimaryRange().HasRange && this.GetSecondaryRange().HasRange)
        {
            // When both ranges span values, the scan counts as a constant offset only if start and
            // stop shift by exactly the same amount, compared as exact doubles. For example,
            // primary 100–500 with secondary 82–482 gives -18 and -18, so the value is -18; a
            // secondary of 82–480 gives NA.
            var loss = this.GetSecondaryRange().Start - this.GetPrimaryRange().Start;
            var gain = this.GetSecondaryRange().Stop.Value - this.GetPrimaryRange().Stop.Value;
            if (loss == gain)
                return (ScanKind.ConstantNeutralLossOrGainScan, loss);
            else
                return (ScanKind.NA, 0d);
        }
        else if (this.GetPrimaryRange().HasRange && !this.GetSecondaryRange().HasRange)
            return (ScanKind.PrecursorScan, this.GetSecondaryRange().SingleValue);
        else if (!this.GetPrimaryRange().HasRange && this.GetSecondaryRange().HasRange)
            return (ScanKind.ProductScan, this.GetPrimaryRange().SingleValue);
        else
            return (ScanKind.NA, 0d);
    }
    public override bool Equals(object obj)
    {
        if (obj is ScanRangeKey sp)
        {
            // Kind and value are not compared because they derive from the ranges, which are
            // compared.
            if (this.GetPrimaryRange()?.Equals(sp.GetPrimaryRange()) ?? sp.GetPrimaryRange() == null)
                if (this.GetSecondaryRange()?.Equals(sp.GetSecondaryRange()) ?? sp.GetSecondaryRange() == null)
                    if (this.GetCollisionEnergy() == sp.GetCollisionEnergy())
                        if (this.GetRetentionTime().GetValueOrDefault() == sp.GetRetentionTime().GetValueOrDefault() && this.GetRetentionTime().HasValue == sp.GetRetentionTime().HasValue)
                            if (this.GetMsLevel() == sp.GetMsLevel())
                                return true;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Hashes the same five inputs that Equals compares, with null ranges and times
        // contributing 0, so equal keys hash equally.
        var tmp = (this.GetPrimaryRange()?.GetHashCode() ?? 0) ^ (this.GetSecondaryRange()?.GetHashCode() ?? 0)
            ^ this.GetCollisionEnergy().GetHashCode();
        tmp ^= this.GetRetentionTime()?.GetHashCode() ?? 0;
        return tmp ^ this.GetMsLevel().GetHashCode();
    }

    public override string ToString() => string.Format(StringLookup.GetString(-72656618), this.GetScanType(), this.GetScanValue(), this.GetMsLevel(), this.GetPrimaryRange(), this.GetSecondaryRange(), this.GetCollisionEnergy(), this.GetRetentionTime());
}
