/// <summary>
/// Interval settings with a read-only interval count plus settable minimum, maximum, step size and
/// repeat count, all typed as int.
/// </summary>
internal interface IIntervalSettings : IRecordCollection, IDataLoadable
{
	int GetIntervalCount();

	int GetMinimumInterval();

	void SetMinimumInterval(int value);

	int GetMaximumInterval();

	void SetMaximumInterval(int value);

	int GetStepSize();

	void SetStepSize(int value);

	int GetRepeatCount();

	void SetRepeatCount(int value);
}
