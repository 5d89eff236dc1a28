/*
 * Detector settings extended with a quantitation analysis type and a calibration step applied to
 * parallel x and y arrays.
 */
using Telrarel.ALROLIA.Common;

internal interface IQuantAnalysisSettings : IDetectorSettings, IRecordCollection, IDataLoadable
{
	AlroliaQuanAnalysisTypes GetAnalysisType();

	void SetAnalysisType(AlroliaQuanAnalysisTypes analysisType);

	void ApplyCalibration(double[] xValues, double[] yValues);
}
