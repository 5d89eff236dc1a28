/*
 * Detector settings with a read-only index, a settable value range and detector type; channel and
 * quantitation settings extend it.
 */
using Telrarel.ALROLIA.Common;

internal interface IDetectorSettings : IRecordCollection, IDataLoadable
{
	int GetDetectorIndex();

	AlroliaValueRange<double> GetValueRange();

	void SetValueRange(AlroliaValueRange<double> range);

	AlroliaDetectorTypes GetDetectorType();

	void SetDetectorType(AlroliaDetectorTypes detectorType);
}
