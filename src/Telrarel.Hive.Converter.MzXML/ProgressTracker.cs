using System;
using System.Threading;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Tracks conversion progress, weighting each analysis type differently.
/// </summary>
internal sealed class ProgressTracker
{
	/// <summary>
	/// Weight of a type one analysis.
	/// </summary>
	int typeOneWeight = 10000;

	/// <summary>
	/// Weight of a type two analysis.
	/// </summary>
	int typeTwoWeight = 1;

	/// <summary>
	/// Weight of a type four analysis.
	/// </summary>
	int typeFourWeight = 100;

	/// <summary>
	/// Weight of a type eight analysis.
	/// </summary>
	int typeEightWeight = 1;

	int typeOneCount;

	int typeTwoCount;

	int typeFourCount;

	int typeEightCount;

	/// <summary>
	/// Delegate that receives progress values.
	/// </summary>
	Action<float> progressCallback;

	/// <summary>
	/// Defaults to 1 so GetProgressScale never divides by zero unless SetStepCount(0) is called.
	/// </summary>
	int stepCount = 1;

	int typeOneTotal;

	int typeTwoTotal;

	int typeFourTotal;

	int typeEightTotal;

	/// <summary>
	/// Upper limit of the reported value.
	/// </summary>
	int maxProgress = 100;

	int reportCount;

	CancellationToken cancellationToken;

	/// <summary>
	/// Last reported value.
	/// </summary>
	float lastValue;

	/// <summary>
	/// Whether fractional progress has started since the last recorded analysis.
	/// </summary>
	bool started;

	/// <summary>
	/// Progress value at the start of fractional progress.
	/// </summary>
	float baseline;

	/// <summary>
	/// Progress value of the completed steps.
	/// </summary>
	float stepOffset;

	public ProgressTracker()
	{ }

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="action">Delegate that receives progress values</param>
	/// <param name="cancel">Token checked for cancellation</param>
	public ProgressTracker(Action<float> action, CancellationToken cancel)
	{
		SetProgressCallback(action);
		SetCancellationToken(cancel);
	}

	public Action<float> GetProgressCallback()
	{
		return progressCallback;
	}
	public void SetProgressCallback(Action<float> action)
	{
		progressCallback = action;
	}

	public int GetStepCount()
	{
		return stepCount;
	}
	public void SetStepCount(int value)
	{
		stepCount = value;
	}

	/// <summary>
	/// Weighted number of analyses processed so far.
	/// </summary>
	public int GetWeightedCount()
	{
		// Types carry different weights, so one type one analysis counts as much as 10000 type two
		// analyses. For example, 1 type one and 3 type four analyses give 1*10000 + 3*100 = 10300.
		return typeOneCount * typeOneWeight + typeTwoCount * typeTwoWeight + typeFourCount * typeFourWeight + typeEightCount * typeEightWeight;
	}
	/// <summary>
	/// Weighted number of all analyses.
	/// </summary>
	public float GetWeightedTotal()
	{
		// When all totals are zero this is 0, and the divisions that use it yield NaN or infinity.
		return GetTypeOneTotal() * typeOneWeight + GetTypeTwoTotal() * typeTwoWeight + GetTypeFourTotal() * typeFourWeight + GetTypeEightTotal() * typeEightWeight;
	}

	public int GetTypeOneTotal()
	{
		return typeOneTotal;
	}
	public void SetTypeOneTotal(int value)
	{
		typeOneTotal = value;
	}

	public int GetTypeTwoTotal()
	{
		return typeTwoTotal;
	}
	public void SetTypeTwoTotal(int value)
	{
		typeTwoTotal = value;
	}

	public int GetTypeFourTotal()
	{
		return typeFourTotal;
	}
	public void SetTypeFourTotal(int value)
	{
		typeFourTotal = value;
	}

	public int GetTypeEightTotal()
	{
		return typeEightTotal;
	}
	public void SetTypeEightTotal(int value)
	{
		typeEightTotal = value;
	}

	public int GetMaxProgress()
	{
		return maxProgress;
	}
	public void SetMaxProgress(int value)
	{
		maxProgress = value;
	}

	/// <summary>
	/// Share of the maximum progress for one step.
	/// </summary>
	public float GetProgressScale()
	{
		// For example, with a maximum of 100 and 4 steps, each step covers 25.
		return (float)GetMaxProgress() / GetStepCount();
	}

	public int GetReportCount()
	{
		return reportCount;
	}
	public void SetReportCount(int value)
	{
		reportCount = value;
	}

	public CancellationToken GetCancellationToken()
	{
		return cancellationToken;
	}
	public void SetCancellationToken(CancellationToken value)
	{
		cancellationToken = value;
	}

	/// <summary>
	/// Report a progress value.
	/// </summary>
	/// <param name="value">Progress value</param>
	/// <exception cref="OperationCanceledException">
	/// Cancellation was requested.
	/// </exception>
	public void Report(float value)
	{
		GetCancellationToken().ThrowIfCancellationRequested();
		Update(value);
	}

	/// <summary>
	/// Clamp the value to the maximum and report it unless it is lower than the last one.
	/// </summary>
	/// <param name="val">New value</param>
	private void Update(float val)
	{
		// Values above the maximum are clamped. A lower value is dropped unless it is zero, so a
		// report of zero always gets through and restarts the sequence.
		if (val > GetMaxProgress())
			val = GetMaxProgress();

		if ((val > 0f) && (val < lastValue))
			return;

		GetProgressCallback()?.Invoke(val);
		lastValue = val;
	}

	/// <summary>
	/// Report the given number of completed steps and reset the analysis counts.
	/// </summary>
	/// <param name="value">Number of completed steps</param>
	/// <exception cref="OperationCanceledException">
	/// Cancellation was requested.
	/// </exception>
	public void AdvanceSteps(int value)
	{
		GetCancellationToken().ThrowIfCancellationRequested();
		// Reports an absolute position: value steps times the scale. Counts are reset so the next
		// step's weighted fraction starts from zero.
		Update(value * GetProgressScale());
		stepOffset = value * GetProgressScale();
		typeOneCount = 0;
		typeTwoCount = 0;
		typeFourCount = 0;
		typeEightCount = 0;
	}

	/// <summary>
	/// Count one processed analysis of the given type and report the progress.
	/// </summary>
	/// <param name="value">Number of processed spectra</param>
	/// <param name="type">Analysis type</param>
	public void RecordAnalysis(int value, AlroliaAnalysisTypes type)
	{
		GetCancellationToken().ThrowIfCancellationRequested();
		switch (type)
		{
			case AlroliaAnalysisTypes.Type1:
				typeOneCount++;
				break;
			case AlroliaAnalysisTypes.Type2:
				typeTwoCount++;
				break;
			case AlroliaAnalysisTypes.Type3:
				typeFourCount++;
				break;
			case AlroliaAnalysisTypes.Unknown:
				typeEightCount++;
				break;
			// Not analyzable analyses are not counted but still trigger a report.
			case AlroliaAnalysisTypes.Not_Analyzable:
				break;
		}
		// The current step's share is added to the completed steps. With 10300 of 20600 weighted
		// and a scale of 25 this adds 12.5.
		Update(GetWeightedCount() / GetWeightedTotal() * GetProgressScale() + stepOffset);
		// Clearing the flag makes the next fractional report take a new baseline that includes
		// this analysis.
		started = false;
	}

	/// <summary>
	/// Report progress within the current analysis.
	/// </summary>
	/// <param name="spectraCount">Number of processed spectra</param>
	/// <param name="total">Total amount of work</param>
	/// <param name="position">Amount of work done</param>
	/// <param name="peak">Whether the work is weighted as a type one analysis</param>
	public void RecordFractionalProgress(int spectraCount, uint total, uint position, bool peak)
	{
		GetCancellationToken().ThrowIfCancellationRequested();

		if (!started)
		{
			started = true;
			// The baseline is captured once per analysis, so later fractional reports add to the
			// same starting point.
			baseline = GetWeightedCount() / GetWeightedTotal() * GetProgressScale() + stepOffset;
		}

		var c = peak ? typeOneWeight : typeFourWeight;
		// Adds the completed share of one analysis's weight. For example, position 50 of 100 with
		// weight 100, a total of 20600 and a scale of 25 adds about 0.12. A total of zero yields
		// NaN or infinity.
		Update((float)position / total * c / GetWeightedTotal() * GetProgressScale() + baseline);
	}
}
