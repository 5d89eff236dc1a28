using Telrarel.ALROLIA.Common;

/// <summary>
/// Per-channel acquisition settings; each getter has a matching setter, and null values mean a
/// setting was not given.
/// </summary>
internal interface IAcquisitionSettings : ILabelHolder, ILifecycle
{
    uint ChannelId();

    uint? TriggerDelay();

    void TriggerDelay(uint? p0);

    double? Gain();

    void Gain(double? p0);

    AlroliaPolarityTypes Polarity();

    void Polarity(AlroliaPolarityTypes p0);

    ushort? PreTriggerSamples();

    void PreTriggerSamples(ushort? p0);

    double? Offset();

    void Offset(double? p0);

    AlroliaValueRange<double> VoltageRange();

    void VoltageRange(AlroliaValueRange<double> p0);

    double? Threshold();

    void Threshold(double? p0);

    AlroliaValueRange<double> TimeRange();

    void TimeRange(AlroliaValueRange<double> p0);

    bool? IsEnabled();

    void IsEnabled(bool? p0);

    void ApplyCalibration(double[] p0, double[] p1, bool p2);

    void SetCalibrationData(double[] p0, double[] p1);

    /// <summary>
    /// Segment configuration is given as parallel arrays plus a count.
    /// </summary>
    void ConfigureSegments(int[] p0, double[] p1, double[] p2, int p3);
}
