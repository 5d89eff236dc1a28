/*
 * Holds one scan's readings for the converter. The full constructor takes x and y arrays along
 * with the values; the short one takes only scalar values and leaves both arrays null until
 * SetArrays supplies them.
 */
using System;
using Telrarel.ALROLIA.Common;

internal sealed class ScanData
{
	private float[] mz;

	private float[] intensity;

	private int numPeaks;

	private float basePeakValue;

	private int polarity;

	private float spectrumTic;

	private float lowMZ;

	private float highMZ;

	/// <summary>
	/// Arguments are stored in order: the first is returned by GetScanIndex, the second by
	/// GetRetentionTime and the third by GetMsLevel. spectrumTic, lowMZ and highMZ come back
	/// through GetStartValue, GetEndValue and GetStepValue.
	/// </summary>
	internal ScanData(int numPeaks, float basePeakValue, int polarity, float[] mz, float[] intensity, float spectrumTic, float lowMZ, float highMZ)
	{
		SetScanIndex(numPeaks);
		SetRetentionTime(basePeakValue);
		SetMsLevel(polarity);
		this.mz = mz;
		this.intensity = intensity;
		SetStartValue(spectrumTic);
		SetEndValue(lowMZ);
		SetStepValue(highMZ);
	}

	internal ScanData(int numPeaks, float basePeakValue, int polarity, float mz, float intensity, float ic)
	{
		SetScanIndex(numPeaks);
		SetRetentionTime(basePeakValue);
		SetMsLevel(polarity);
		SetStartValue(mz);
		SetEndValue(intensity);
		SetStepValue(ic);
	}

	internal int GetScanIndex()
	{
		return numPeaks;
	}

	private void SetScanIndex(int numPeaks)
	{
		this.numPeaks = numPeaks;
	}

	internal float GetRetentionTime()
	{
		return basePeakValue;
	}

	private void SetRetentionTime(float basePeakValue)
	{
		this.basePeakValue = basePeakValue;
	}

	internal int GetMsLevel()
	{
		return polarity;
	}

	private void SetMsLevel(int polarity)
	{
		this.polarity = polarity;
	}

	/// <summary>
	/// Throws instead of returning null, so a scan built with the short constructor must get arrays
	/// through SetArrays before they are read; GetXValues follows the same rule.
	/// </summary>
	internal float[] GetYValues()
	{
		if (intensity == null)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA565015, null, null, new NotSupportedException(), ResourceLoader.GetString(1856648377), ResourceLoader.GetString(1856648323), 157);
		}
		return intensity;
	}

	internal float[] GetXValues()
	{
		if (mz == null)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA565015, null, null, new NotSupportedException(), ResourceLoader.GetString(1856648250), ResourceLoader.GetString(1856648323), 158);
		}
		return mz;
	}

	internal float GetStartValue()
	{
		return spectrumTic;
	}

	private void SetStartValue(float spectrumTic)
	{
		this.spectrumTic = spectrumTic;
	}

	internal float GetEndValue()
	{
		return lowMZ;
	}

	private void SetEndValue(float lowMZ)
	{
		this.lowMZ = lowMZ;
	}

	internal float GetStepValue()
	{
		return highMZ;
	}

	private void SetStepValue(float highMZ)
	{
		this.highMZ = highMZ;
	}

	/// <summary>
	/// Replaces both arrays by reference without checking their lengths against each other.
	/// </summary>
	internal void SetArrays(float[] mz, float[] intensity)
	{
		this.mz = mz;
		this.intensity = intensity;
	}
}
