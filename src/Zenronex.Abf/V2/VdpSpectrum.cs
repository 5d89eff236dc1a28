/*
 * Holds one spectrum's peaks with its m/z range, intensity range, total ion current and base peak.
 * A derived reader or writer fills the protected fields, and this class only exposes them
 * read-only.
 */
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
	public abstract class VdpSpectrum
	{
		protected List<SpectrumPeak> _peaksList;
		protected ValueRange<double> _mzRange;
		protected ValueRange<double> _intensityRange;
		protected double _totalIonCurrent;
		protected double _basePeakIntensity;
		protected double _basePeakMz;

		protected VdpSpectrum()
		{
		}

		public List<SpectrumPeak> PeaksList
		{
			get { return _peaksList; }
		}

		public ValueRange<double> MzRange
		{
			get { return _mzRange; }
		}

		public ValueRange<double> IntensityRange
		{
			get { return _intensityRange; }
		}

		/// <summary>
		/// Throws NullReferenceException while _peaksList is still null, as in a reader before
		/// ReadSpectrum has run.
		/// </summary>
		public int CountPeaks
		{
			get { return _peaksList.Count; }
		}

		public double TotalIonCurrent
		{
			get { return _totalIonCurrent; }
		}

		public double BasePeakIntensity
		{
			get { return _basePeakIntensity; }
		}

		public double BasePeakMz
		{
			get { return _basePeakMz; }
		}
	}
}
