/*
 * Declares a contract that splits paired m/z and intensity lists into two output lists, with an
 * overload that also passes calibration points by reference.
 */
using System.Collections.Generic;

internal interface ISpectrumSplitter
{
	void Split(IList<double> mzValues, IList<double> intensities, out IList<double> firstPart, out IList<double> secondPart, ref IList<CalibrationPoint> calibrationPoints);

	void Split(IList<double> mzValues, IList<double> intensities, out IList<double> firstPart, out IList<double> secondPart);
}
