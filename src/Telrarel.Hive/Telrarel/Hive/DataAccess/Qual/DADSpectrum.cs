/*
 * Wraps a scan spectrum and reads its metadata once at construction. Index, retention time and
 * annotations are served from that cached header, while points are fetched from the spectrum on
 * each access, including in ToString.
 */
using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    public class DADSpectrum
    {
        private ScanSpectrum _spectrumReference;
        private SpectrumDescription _header;

        internal DADSpectrum(ScanSpectrum spectrumReference)
        {
            _spectrumReference = spectrumReference;
            _header = spectrumReference.GetMetadata();
        }


        public int Index { get { return _header.GetSpectrumIndex(); } }
        public double? RetentionTime { get { return _header.GetMinimumMz(); } }

        public SpectrumPointCollection SpectrumPointCollection
        {
            get { return _spectrumReference.GetPoints(); }
        }

        public IReadOnlyDictionary<string, string> SupplementalProperties
        {
            get { return _header.GetAnnotations(); }
        }

        public override string ToString()
        {
            return $"DADSpectrum-{Index}:PointCount-{_spectrumReference.GetPoints().Count}";
        }
    }
}
