/*
 * Exposes a read-only list of DAD analyses. Each list position is mapped through the stored index
 * list onto the file handle, and the result is wrapped in a DADAnalysis whose Index is the list
 * position rather than the mapped index.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    public class DADAnalysisCollection : IReadOnlyList<DADAnalysis>
    {
        private SpectrumCollection2 _fileHandle;
        private List<int> _analysisIndexes;
        private int _currentAnalysisIndex;
        private DADAnalysis? _currentAnalysis;

        internal DADAnalysisCollection(SpectrumCollection2 fileHandle, List<int> analysisIndexes)
        {
            _analysisIndexes = analysisIndexes;
            _fileHandle = fileHandle;
        }

        public int Count
        {
            get { return _analysisIndexes.Count; }
        }

        public DADAnalysis this[int index]
        {
            get
            {
                // Only the most recently requested analysis is cached. The index field starts at
                // zero and the cache starts at null, so the first read of position 0 still builds
                // an analysis.
                if (_currentAnalysisIndex == index && _currentAnalysis != null) { return _currentAnalysis; }
                _currentAnalysisIndex = index;
                _currentAnalysis = new DADAnalysis(_fileHandle[_analysisIndexes[index]], index);
                return _currentAnalysis;
            }
        }

        public IEnumerator<DADAnalysis> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                // Enumeration builds a fresh object for each item and bypasses the indexer's
                // cache.
                yield return new DADAnalysis(_fileHandle[_analysisIndexes[i]], i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return $"DADAnalysisCount:{Count}";
        }


    }
}
