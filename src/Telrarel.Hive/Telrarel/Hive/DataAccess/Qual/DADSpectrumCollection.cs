using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// Represents a collection of DAD spectra.
    /// </summary>
    public class DADSpectrumCollection : IEnumerable<DADSpectrum>
    {
        /// <summary>
        /// Shared with the owning analysis; this collection reads from it and never disposes it.
        /// </summary>
        private readonly ChromatogramBuilder builder;

        internal DADSpectrumCollection(ChromatogramBuilder dadFile)
        {
            builder = dadFile;
        }

        /// <summary>
        /// Gets the number of DAD spectra contained in the analysis.
        /// </summary>
        /// <value>Number of spectra</value>
        public int Count => builder.GetScanCount();

        /// <summary>
        /// Gets a specific item in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        /// <returns>The item at the specified index.</returns>
        public DADSpectrum this[int index] => new DADSpectrum(builder.CreateScanSpectrumWithSettings(index));

        /// <summary>
        /// Each step builds a new spectrum and re-reads Count, so a count that changes mid-loop
        /// changes how far enumeration goes. Nothing is cached here, unlike the indexer caches in
        /// the other collections.
        /// </summary>
        public IEnumerator<DADSpectrum> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i)
            {
                yield return new DADSpectrum(builder.CreateScanSpectrumWithSettings(i));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"DADSpectrumCount: {Count}";
    }
}
