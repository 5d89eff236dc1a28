// Stand-in for SCIEX Clearcore2: the spectrum data members (XYData, MassSpectrum, mass rounding, TOF
// calibration) that 023's CentroidProcessor calls. Spectra are built from plain X/Y arrays.
using System;
using Clearcore2.Data.CommonInterfaces;

namespace Clearcore2.Data
{
    public class XYData
    {
        private double[] _x;
        private double[] _y;

        public XYData(double[] x, double[] y, bool continuumData)
        {
            _x = x;
            _y = y;
            ContinuumData = continuumData;
        }

        public bool ContinuumData { get; }
        public int NumDataPoints => _x.Length;
        public double[] GetActualXValues() => (double[])_x.Clone();
        public double[] GetActualYValues() => (double[])_y.Clone();
        internal void SetValues(double[] x, double[] y) { _x = x; _y = y; }
    }

    /// <summary>
    /// A mass spectrum; with a rounding step it reports mass rounding as supported and rounds to that step.
    /// </summary>
    public class MassSpectrum : XYData, IRoundMassCalculator
    {
        private readonly double _roundingStep;

        public MassSpectrum(double[] x, double[] y, bool continuumData, double roundingStep = 0) : base(x, y, continuumData)
        {
            _roundingStep = roundingStep;
        }

        public MassSpectrumInfo Info { get; set; }
        public bool MassRoundingSupported => _roundingStep > 0;
        public double Round(double mass) => Math.Round(mass / _roundingStep) * _roundingStep;
    }
}

namespace Clearcore2.Data.CommonInterfaces
{
    public interface IRoundMassCalculator
    {
        bool MassRoundingSupported { get; }
        double Round(double mass);
    }
}

namespace Clearcore2.Data.AnalystDataProvider
{
    public class DefaultTofCalibration
    {
        public double CalA { get; set; }
        public double CalT0 { get; set; }
        public double TimeResolution { get; set; }
    }
}

namespace Clearcore2.RawXYProcessing
{
    public static class XYDataExtensions
    {
        /// <summary>
        /// The spacing of the data points next to the given mass (0 with fewer than two points).
        /// </summary>
        public static double GetStepSize(this Clearcore2.Data.XYData data, double mass)
        {
            double[] x = data.GetActualXValues();
            if (x.Length < 2) return 0;
            int index = Array.BinarySearch(x, mass);
            if (index < 0) index = ~index;
            index = Math.Max(0, Math.Min(index, x.Length - 2));
            return x[index + 1] - x[index];
        }
    }
}
