using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// Represents a collection of <see cref="QuanAnalysis" /> items.
    /// Each quantitative analysis provide chromatograms like MRM and SIM.
    /// </summary>
    /// <remarks>
    /// The QuanAnalysesCollection provides indexed access to each quantitative analysis,
    /// allowing you to retrieve and iterate over analyses by their index.
    /// </remarks>
    public class QuanAnalysisCollection : IReadOnlyList<QuanAnalysis>
    {
        private readonly SpectrumCollection2 source;
        private readonly List<int> analysisIndexes;
        /// <summary>
        /// Starts at 0, so the cachedAnalysis null check guards the first lookup of index 0.
        /// </summary>
        private int cachedIndex;
        private QuanAnalysis cachedAnalysis;

        internal QuanAnalysisCollection(SpectrumCollection2 dadFile, List<int> analysisIndexList)
        {
            analysisIndexes = analysisIndexList;
            source = dadFile;
        }

        /// <summary>
        /// Gets the number of <see cref="QuanAnalysis" /> instances contained in the Quan file.
        /// </summary>
        /// <remarks>
        /// Provides the total count of <see cref="QuanAnalysis" /> instances contained within this collection.
        /// </remarks>
        /// <value>The number of <see cref="QuanAnalysis" /> instances contained in the Quan file.</value>
        public int Count => analysisIndexes.Count;

        /// <summary>
        /// Gets a specific item in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        /// <returns>The item at the specified index.</returns>
        public QuanAnalysis this[int index]
        {
            get
            {
                // Only the last accessed index is reused. Any other index rebuilds the analysis.
                if (cachedIndex == index && cachedAnalysis != null)
                {
                    return cachedAnalysis;
                }
                cachedIndex = index;
                // The public index is mapped through analysisIndexes, and the analysis records the
                // public index.
                cachedAnalysis = new QuanAnalysis(source[analysisIndexes[index]], index);
                return cachedAnalysis;
            }
        }

        public IEnumerator<QuanAnalysis> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i)
            {
                // Yields new instances on every pass, separate from the indexer cache.
                yield return new QuanAnalysis(source[analysisIndexes[i]], i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        
        public override string ToString() => $"{nameof(QuanAnalysisCollection)}: QuanAnalysisCount: {Count}";
    }
}
