/*
 * Describes one spectrum record: an id, optional numeric and flag settings with value ranges,
 * curve operations on x and y arrays, and a begin, set and end sequence that writes the spectrum.
 */
using System;
using Telrarel.ALROLIA.Common;

internal interface SpectrumRecord : AttributeWriter, IResettable
{
    uint GetId();
    /// <summary>
    /// Nullable types let each of these settings hold no value instead of a default one.
    /// </summary>
    Nullable<uint> GetOptionalCount();
    void SetOptionalCount(Nullable<uint> count);
    Nullable<double> GetThreshold();
    void SetThreshold(Nullable<double> threshold);
    AlroliaPolarityTypes GetPolarity();
    void SetPolarity(AlroliaPolarityTypes polarity);
    Nullable<ushort> GetWindowSize();
    void SetWindowSize(Nullable<ushort> windowSize);
    Nullable<double> GetTolerance();
    void SetTolerance(Nullable<double> tolerance);
    AlroliaValueRange<double> GetRange();
    void SetRange(AlroliaValueRange<double> range);
    Nullable<double> GetBaseline();
    void SetBaseline(Nullable<double> baseline);
    AlroliaValueRange<double> GetLimits();
    void SetLimits(AlroliaValueRange<double> limits);
    Nullable<bool> GetEnabledFlag();
    void SetEnabledFlag(Nullable<bool> enabled);
    void ApplyCorrection(double[] xValues, double[] yValues, bool flag);
    void ComputeResiduals(double[] xValues, double[] yValues);
    void FitCurve(int[] indices, double[] xValues, double[] yValues, int order);
    /// <summary>Points are set between BeginUpdate and EndUpdate, which writes the spectrum.</summary>
    void BeginUpdate();
    /// <summary>
    /// Retention time, given in minutes, is set inside the same BeginUpdate and EndUpdate pair as
    /// the points.
    /// </summary>
    void SetRetentionTime(Nullable<double> minutes);
    void SetPoints(double[] xValues, double[] yValues, bool centroid);
    void EndUpdate();
}
