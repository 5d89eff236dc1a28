using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// `spectra` テーブルに相当するクラスのインスタンス
    /// </summary>
    public class DADSpectrumDescription
    {
        /// <summary>
        /// Every property reads through this wrapped description on each access, so this class adds
        /// no state or validation of its own.
        /// </summary>
        private Spectrum.Description m_description;

        /// <summary>
        /// Internal so only this assembly can wrap a description; callers receive instances and
        /// never build them.
        /// </summary>
        internal DADSpectrumDescription(Spectrum.Description description)
        {
            m_description = description;
        }

        #region Properties

        /// <summary>
        /// Spectrum index for [0,#(spectra)-1]
        /// </summary>
        public int Index => m_description.Index;

        /// <summary>
        /// Retention time
        /// </summary>
        public double? RetentionTime => m_description.RetentionTime;

        /// <summary>
        /// Spectrum related supplemental properties
        /// </summary>
        public IReadOnlyDictionary<string, string> SupplementalProperties => m_description.SupplementalProperties;

        #endregion
    }
}
