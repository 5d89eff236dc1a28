/*
 * Detector data shared by IChannel and IQuantChannel: a buffer size that can only be read, plus an
 * input range and a detector type that can be read and set.
 */
using Telrarel.ALROLIA.Common;

internal interface IDetectorChannel : ILabelHolder, ILifecycle
{
    int BufferSize();

    AlroliaValueRange<double> InputRange();

    void InputRange(AlroliaValueRange<double> p0);

    AlroliaDetectorTypes DetectorType();

    void DetectorType(AlroliaDetectorTypes p0);
}
