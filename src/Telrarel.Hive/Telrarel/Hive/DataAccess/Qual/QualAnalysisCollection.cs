using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// Represents a collection of qualitative analysis results.
    /// </summary>
    public class QualAnalysisCollection : IReadOnlyList<QualAnalysis>
    {
        private readonly SpectrumCollection2 source;
        private readonly List<int> analysisIndexes;
        /// <summary>
        /// Starts at 0, so the null check on cachedAnalysis is what stops a false hit before the
        /// first lookup.
        /// </summary>
        private int cachedIndex;
        private QualAnalysis cachedAnalysis = default;
        internal QualAnalysisCollection(SpectrumCollection2 dadFile, List<int> analysisIndexList)
        {
            analysisIndexes = analysisIndexList;
            source = dadFile;
        }

        /// <summary>
        /// Gets the number of qualitative analyses, each representing a single run of an LC/MS analysis conducted on one prepared sample,
        /// contained in the qualitative file.
        /// </summary>
        /// <value>Number of qualitative analyses</value>
        public int Count => analysisIndexes.Count;

        /// <summary>
        /// Gets a specific item in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        /// <returns>The item at the specified index.</returns>
        public QualAnalysis this[int index]
        {
            get
            {
                // Only the most recent index is cached. Alternating between two indices rebuilds
                // the analysis on every access.
                if (cachedIndex == index && cachedAnalysis != null)
                {
                    return cachedAnalysis;
                }
                cachedIndex = index;
                // The public index is mapped through analysisIndexes to the source position. The
                // analysis keeps the public index, not the source one.
                cachedAnalysis = new QualAnalysis(source[analysisIndexes[index]], index);
                return cachedAnalysis;
            }
        }

        public IEnumerator<QualAnalysis> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i)
            {
                // Enumeration bypasses the cache and always yields fresh instances, so they are
                // not reference-equal to indexer results.
                yield return new QualAnalysis(source[analysisIndexes[i]], i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"{nameof(QualAnalysisCollection)}: QualAnalysisCount: {Count}";
    }
}
