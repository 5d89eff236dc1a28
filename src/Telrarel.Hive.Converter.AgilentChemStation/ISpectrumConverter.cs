/*
 * Turns x and y lists into converted output lists; one overload also passes a peak list by ref, so
 * the callee may replace it.
 */
using System.Collections.Generic;

internal interface ISpectrumConverter
{
	void ConvertSpectrum(IList<double> xValues, IList<double> yValues, out IList<double> convertedX, out IList<double> convertedY, ref IList<PeakSample> peaks);

	void ConvertSpectrum(IList<double> xValues, IList<double> yValues, out IList<double> convertedX, out IList<double> convertedY);
}
