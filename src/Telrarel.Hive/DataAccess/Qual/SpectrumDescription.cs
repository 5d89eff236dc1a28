using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// `spectra` テーブルに相当するクラスのインスタンス
    /// </summary>
    public class SpectrumDescription
    {
        /// <summary>
        /// All properties forward to this shared description, so this view exposes a subset of it
        /// with nothing computed here.
        /// </summary>
        private Spectrum.Description m_description;

        /// <summary>
        /// Internal so instances come only from inside this assembly, wrapping an existing
        /// description.
        /// </summary>
        internal SpectrumDescription(Spectrum.Description description)
        {
            m_description = description;
        }

        #region Properties

        /// <summary>
        /// Only this view exposes the scan condition, precursor and product links and spectrum
        /// type; the diode-array view omits them and keeps index, retention time and supplemental
        /// properties.
        /// </summary>
        public SpectrumCondition SpectrumCondition => m_description.SpectrumCondition;

        /// <summary>
        /// Spectrum index for [0,#(spectra)-1]
        /// </summary>
        public int Index => m_description.Index;

        /// <summary>
        /// Index of precursor-spectrum (NOT spectrum-array-index) for [0,#(spectra)-1]
        /// </summary>
        public int? PrecursorIndex => m_description.PrecursorIndex;
        
        /// <summary>
        /// List of product-spectrum indices (NOT spectrum-array-indices)
        /// </summary>
        public IReadOnlyList<int> ProductIndices =>  m_description.ProductIndices;

        /// <summary>
        /// Retention time
        /// </summary>
        public double? RetentionTime => m_description.RetentionTime;
        
        /// <summary>
        /// Spectrum's kind, e.g. MS1, MS(n), Neutral loss scan, precursor ion scan, etc.
        /// </summary>
        public SpectrumTypes SpectrumType => m_description.SpectrumType;
        
        /// <summary>
        /// Spectrum related supplemental properties
        /// </summary>
        public IReadOnlyDictionary<string, string> SupplementalProperties => m_description.SupplementalProperties;

        #endregion
    }
}
