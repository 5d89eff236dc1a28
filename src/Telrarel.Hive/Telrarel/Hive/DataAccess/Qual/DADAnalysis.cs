/*
 * Wraps one DAD analysis around a file handle. Chromatograms, max plots and properties are fetched
 * from that handle on each call, while the spectrum collection is built once in the constructor
 * over the same handle. Both chromatogram and max-plot requests pass the wavelength range together
 * with the coefficients read from the run context's extended description.
 */
using System;
using System.Collections.Generic;
using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual
{
    public class DADAnalysis
    {
        private ChromatogramBuilder _fileHandle;
        private DADSpectrumCollection _spectrumCollection;
        private int _index;

        internal DADAnalysis(ChromatogramBuilder fileHandle, int index)
        {
            _fileHandle = fileHandle;
            _setIndex(index);
            _spectrumCollection = new DADSpectrumCollection(_fileHandle);
        }


        public int Index { get { return _index; } }
        private void _setIndex(int index) { _index = index; }

        public DADSpectrumCollection SpectrumCollection
        {
            get { return _spectrumCollection; }
        }

        /// <summary>
        /// Read through the run context on every access rather than cached, so each read repeats
        /// the lookup.
        /// </summary>
        public IReadOnlyDictionary<string, string> SupplementalProperties
        {
            get { return _fileHandle.GetRunContext().GetExtendedDescription().GetAttributes(); }
        }

        public SpectrumBasedChromatogramPointCollection GetChromatogram(ValueRange<double> extractWavelengthRange)
        {
            return _fileHandle.GetPeakChromatogramPoints(
                extractWavelengthRange,
                _fileHandle.GetRunContext().GetExtendedDescription().GetCoefficients()
                );
        }

        /// <summary>
        /// Unlike GetChromatogram, this asks the handle for averaged points and also forwards the
        /// wavelength tolerance.
        /// </summary>
        public SpectrumBasedChromatogramPointCollection GetMaxPlot(ValueRange<double> extractWavelengthRange, double wavelengthTolerance)
        {
            return _fileHandle.GetAveragedChromatogramPoints(
                extractWavelengthRange,
                wavelengthTolerance,
                _fileHandle.GetRunContext().GetExtendedDescription().GetCoefficients()
                );
        }

        public DADSpectrum FindNearestSpectrum(double retentionTime)
        {
            // The scan number returned here is used directly as the position in
            // SpectrumCollection.
            var spIdx = _fileHandle.FindNearestScanNumber(retentionTime, null);
            return SpectrumCollection[spIdx];
        }

        public override string ToString()
        {
            return $"DADAnalysis-{Index}:SpectraCount-{_spectrumCollection.Count}";
        }

    }
}
