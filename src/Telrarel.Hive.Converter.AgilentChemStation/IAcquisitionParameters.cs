/*
 * Describes one set of acquisition parameters that also keeps unit records and can be loaded and
 * saved. Settings come as get/set pairs, with nullable types where a value may be absent; the run
 * number has only a getter.
 */
using Telrarel.ALROLIA.Common;

internal interface IAcquisitionParameters : IRecordCollection, IDataLoadable
{
	uint GetRunNumber();

	uint? GetStartIndex();

	void SetStartIndex(uint? startIndex);

	double? GetTimeOffset();

	void SetTimeOffset(double? timeOffset);

	AlroliaPolarityTypes GetPolarity();

	void SetPolarity(AlroliaPolarityTypes polarity);

	ushort? GetSignalCode();

	void SetSignalCode(ushort? signalCode);

	double? GetScaleFactor();

	void SetScaleFactor(double? scaleFactor);

	AlroliaValueRange<double> GetOutputRange();

	void SetOutputRange(AlroliaValueRange<double> range);

	double? GetThreshold();

	void SetThreshold(double? threshold);

	AlroliaValueRange<double> GetInputRange();

	void SetInputRange(AlroliaValueRange<double> range);

	bool? GetAutoZero();

	void SetAutoZero(bool? autoZero);

	/// <summary>
	/// Integrate, Smooth and AssignPeaks take x and y values as separate parallel arrays.
	/// </summary>
	void Integrate(double[] xValues, double[] yValues, bool flag);

	void Smooth(double[] xValues, double[] yValues);

	void AssignPeaks(int[] indices, double[] xValues, double[] yValues, int count);
}
