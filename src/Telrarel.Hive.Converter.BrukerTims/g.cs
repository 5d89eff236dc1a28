/*
 * Declares the settings contracts for a TIMS dataset. ITimsDataSet hands out scan, frame and
 * quantitation settings by index, and it also exposes a segment count and an active segment. Frame
 * info gives per-frame settings by index. Every settings type can hold named sources and be reset
 * or flushed. The typed iterator interfaces add a strongly typed Current over the untyped one.
 */
using Telrarel.ALROLIA.Common;
using System;

/// <summary>
/// First, last and step describe which scans are taken.
/// </summary>
internal interface IScanSettings : ISourceContainer, IResettable
{
	int GetCount();

	void SetCount(int value);

	int GetFirstIndex();

	void SetFirstIndex(int value);

	int GetLastIndex();

	void SetLastIndex(int value);

	int GetStep();

	void SetStep(int value);

	int GetOffset();

	void SetOffset(int value);
}
internal interface IFrameInfo : IDetectorSettings, ISourceContainer, IResettable
{
	uint GetId();

	void SetId(uint value);

	string GetName();

	void SetName(string value);

	/// <summary>
	/// The index is unsigned, unlike the int indices used by ITimsDataSet.
	/// </summary>
	IFrameSettings GetFrame(uint index);
}
internal interface IFrameSettings : ISourceContainer, IResettable
{
	uint GetMsLevel();

	/// <summary>
	/// The setter takes a ushort while the getter returns a uint, so only values within the ushort
	/// range can be stored.
	/// </summary>
	void SetMsLevel(ushort value);

	uint? GetPrecursorScanId();

	void SetPrecursorScanId(uint? value);

	double? GetCollisionEnergy();

	void SetCollisionEnergy(double? value);

	AlroliaPolarityTypes GetPolarity();

	void SetPolarity(AlroliaPolarityTypes value);

	ushort? GetPrecursorCharge();

	void SetPrecursorCharge(ushort? value);

	double? GetIsolationWidth();

	void SetIsolationWidth(double? value);

	AlroliaValueRange<double> GetMzRange();

	void SetMzRange(AlroliaValueRange<double> value);

	double? GetRetentionTime();

	void SetRetentionTime(double? value);

	AlroliaValueRange<double> GetIntensityRange();

	void SetIntensityRange(AlroliaValueRange<double> value);

	/// <summary>
	/// Being nullable, validity can stay unset, which is distinct from false.
	/// </summary>
	bool? GetIsValid();

	void SetIsValid(bool? value);

	void ApplyMassCalibration(double[] mzValues, double[] intensities, bool flag);

	void Normalize(double[] mzValues, double[] intensities);

	void Accumulate(int[] indices, double[] mzValues, double[] intensities, int count);
}
internal interface IDetectorSettings : ISourceContainer, IResettable
{
	int GetDetectorId();

	/// <summary>
	/// IFrameInfo gets this member through IDetectorSettings, whereas IFrameSettings declares its
	/// own separate GetMzRange.
	/// </summary>
	AlroliaValueRange<double> GetMzRange();

	void SetMzRange(AlroliaValueRange<double> value);

	AlroliaDetectorTypes GetDetectorType();

	void SetDetectorType(AlroliaDetectorTypes value);
}
internal interface IValueHolder<T> : INamed
{
	T Value();
}
internal interface ITypedIterable<T> : IIterable
{
	ITypedIterator<T> GetEnumerator();
}
internal interface ITypedIterator<T> : IIterator, ICloseable
{
	/// <summary>
	/// The new modifier hides IIterator.Current, so callers holding an IIterator still receive
	/// object.
	/// </summary>
	new T Current();
}
internal interface IQuantSettings : IDetectorSettings, ISourceContainer, IResettable
{
	AlroliaQuanAnalysisTypes GetQuanAnalysisType();

	void SetQuanAnalysisType(AlroliaQuanAnalysisTypes value);

	void ApplyCalibration(double[] mzValues, double[] intensities);
}
/// <summary>
/// Disposal comes through IDisposable, which BrukerTimsConverter relies on in its finally blocks.
/// </summary>
internal interface ITimsDataSet : IResettable, IDisposable
{
	IScanSettings GetScanSettings(int index);

	IFrameInfo GetFrameInfo(int index);

	IQuantSettings GetQuanSettings(int index);

	int GetSegmentCount();

	void SetActiveSegment(int index);
}
