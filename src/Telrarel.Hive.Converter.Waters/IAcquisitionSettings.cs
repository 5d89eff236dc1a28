/*
 * Settings for one acquisition, each shown as a parameterless getter and a one-argument setter of
 * the same name. The nullable types let a setting be absent. It adds calibration and segment
 * calls, and through ILabelHolder and ILifecycle it gains labels and lifecycle calls.
 */
using Telrarel.ALROLIA.Common;

internal interface IAcquisitionSettings : ILabelHolder, ILifecycle
{
    /// <summary>
    /// ChannelId has no setter overload, unlike the scan, precursor and range values below.
    /// </summary>
    uint ChannelId();

    uint? ScanNumber();

    void ScanNumber(uint? p0);

    double? RetentionTime();

    void RetentionTime(double? p0);

    AlroliaPolarityTypes Polarity();

    void Polarity(AlroliaPolarityTypes p0);

    ushort? PrecursorLevel();

    void PrecursorLevel(ushort? p0);

    double? PrecursorMz();

    void PrecursorMz(double? p0);

    AlroliaValueRange<double> IsolationRange();

    void IsolationRange(AlroliaValueRange<double> p0);

    double? Threshold();

    void Threshold(double? p0);

    AlroliaValueRange<double> ScanRange();

    void ScanRange(AlroliaValueRange<double> p0);

    bool? IsContinuous();

    void IsContinuous(bool? p0);

    void ApplyCalibration(double[] p0, double[] p1, bool p2);

    void SetCalibrationData(double[] p0, double[] p1);

    void ConfigureSegments(int[] p0, double[] p1, double[] p2, int p3);
}
