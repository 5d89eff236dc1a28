/*
 * Carries chromatogram data: an m/z range, a centroided flag, and lists of spectrum points and
 * spectrum-based chromatogram points, all exposed through plain getters and setters.
 */
using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;

internal sealed class ChromatogramData
{
	private ValueRange<Double> mzRange;

	private Boolean isCentroided;

	/// <summary>
	/// Both lists start empty, and the getters return these same instances, so callers that add
	/// points change this object directly.
	/// </summary>
	private List<SpectrumPoint> spectrumPoints = new List<SpectrumPoint>();

	private List<SpectrumBasedChromatogramPoint> chromatogramPoints = new List<SpectrumBasedChromatogramPoint>();

	public ValueRange<Double> GetMzRange()
	{
		return mzRange;
	}

	public void SetMzRange( ValueRange<Double> value )
	{
		mzRange = value;
	}

	public List<SpectrumPoint> GetSpectrumPoints()
	{
		return spectrumPoints;
	}

	public void SetSpectrumPoints( List<SpectrumPoint> value )
	{
		spectrumPoints = value;
	}

	public List<SpectrumBasedChromatogramPoint> GetChromatogramPoints()
	{
		return chromatogramPoints;
	}

	public void SetChromatogramPoints( List<SpectrumBasedChromatogramPoint> value )
	{
		chromatogramPoints = value;
	}

	public Boolean GetIsCentroided()
	{
		return isCentroided;
	}

	public void SetIsCentroided( Boolean value )
	{
		isCentroided = value;
	}
}
