using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// Represents a collection of spectra contained in a qualitative analysis.
    /// </summary>
    public class SpectrumCollection : IReadOnlyList<Spectrum>
    {
        private readonly ChromatogramBuilder builder;
        /// <summary>
        /// Starts at 0, so the null check on cachedSpectrum is what prevents returning nothing on
        /// the first request for index 0.
        /// </summary>
        private int cachedIndex;
        private Spectrum cachedSpectrum;
        internal SpectrumCollection(ChromatogramBuilder dadFile)
        {
            builder = dadFile;
        }

        /// <summary>
        /// Gets the number of spectra, including MS1, MS2, and SIM, contained in the RAW analysis.
        /// </summary>
        /// <value>Number of spectra</value>
        public int Count => builder.GetScanCount();

        /// <summary>
        /// Gets a specific item in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        /// <returns>The item at the specified index.</returns>
        public Spectrum this[int index]
        {
            get
            {
                // A one-entry cache: only the last requested spectrum is reused.
                if (cachedIndex == index && cachedSpectrum != null)
                {
                    return cachedSpectrum;
                }
                cachedIndex = index;
                cachedSpectrum = new Spectrum(builder.CreateScanSpectrum(index));
                return cachedSpectrum;
            }
        }

        public IEnumerator<Spectrum> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i)
            {
                // Enumeration creates new spectra and does not touch the indexer cache.
                yield return new Spectrum(builder.CreateScanSpectrum(i));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"{nameof(SpectrumCollection)}: SpectrumCount: {Count}";
    }
}
