using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// Represents a collection of analog analyses. Each analog analysis provide chromatograms acquired from analog channel.
    /// </summary>
    /// <remarks>
    /// The AnalogAnalysisCollection provides indexed access to each analog analysis, 
    /// allowing you to retrieve and iterate over analog analyses by their index.
    /// </remarks>
    public class AnalogAnalysisCollection : IReadOnlyList<AnalogAnalysis>
    {
        private readonly SpectrumCollection2 source;
        private readonly List<int> analysisIndexes;
        /// <summary>
        /// Starts at 0, so cachedAnalysis must be non-null for a hit, which avoids a false match
        /// before the first load.
        /// </summary>
        private int cachedIndex;
        private AnalogAnalysis cachedAnalysis;
        internal AnalogAnalysisCollection(SpectrumCollection2 dadFile, List<int> analysisIndexList)
        {
            analysisIndexes = analysisIndexList;
            source = dadFile;
        }

        /// <summary>
        /// Gets the number of analog analyses contained in the Quan file.
        /// </summary>
        /// <remarks>
        /// Provides the total count of <see cref="AnalogAnalysis" /> instances contained within this collection.
        /// </remarks>
        /// <value>The number of <see cref="AnalogAnalysis" /> instances contained in the Quan file.</value>
        public int Count => analysisIndexes.Count;

        /// <summary>
        /// Gets a specific item in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        /// <returns>The item at the specified index.</returns>
        public AnalogAnalysis this[int index]
        {
            get
            {
                // Only one analysis is held at a time. Switching indices discards the previous
                // instance.
                if (cachedIndex == index && cachedAnalysis != null)
                {
                    return cachedAnalysis;
                }
                cachedIndex = index;
                // The position in this collection is translated through analysisIndexes into the
                // index in the shared source.
                cachedAnalysis = new AnalogAnalysis(source[analysisIndexes[index]], index);
                return cachedAnalysis;
            }
        }

        public IEnumerator<AnalogAnalysis> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i)
            {
                // Each step produces a new instance, and enumeration does not populate or consult
                // the cache.
                yield return new AnalogAnalysis(source[analysisIndexes[i]], i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        
        public override string ToString() => $"{nameof(AnalogAnalysisCollection)}: AnalogAnalysisCount: {Count}";
    }
}
