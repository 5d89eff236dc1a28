/*
 * Detector settings contract: a detector index, a wavelength range and a detector type, plus named
 * entries and reset support.
 */
using Telrarel.ALROLIA.Common;

internal interface IDetectorSettings : AttributeWriter, IResettable
{
    int GetDetectorIndex();
    AlroliaValueRange<double> GetWavelengthRange();
    void SetWavelengthRange(AlroliaValueRange<double> range);
    AlroliaDetectorTypes GetDetectorType();
    void SetDetectorType(AlroliaDetectorTypes detectorType);
}
