/*
 * Holds the entries of a file index as position–descriptor pairs and answers lookups on them. On
 * first use, scan lookups build a list of every entry after the first, sorted by
 * ScanOriginalNumber. They binary-search it by original number, serial number or retention time,
 * and a miss can return the nearest lower entry. Spectrum lookups group the entries by scan serial
 * number into lists keyed by the low end of the m/z range. Both views come from
 * _positionValuePairsList, which derived classes fill, and each lookup first checks the index
 * type.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class VersatileDataIndex
    {
        public enum VersatileDataIndexTypes
        {
            MeasurementIndex,
            FunctionIndex,
            ScanIndex,
            SpectrumIndex,
        }

        #region ■Protected instance fields
        /// <summary>
        /// Scan entries sorted by ScanOriginalNumber; null until checkIndexType builds the list.
        /// </summary>
        protected List<VdxPositionValuePair> _indexListForScan;
        protected Dictionary<uint, SortedList<double, VdxPositionValuePair>> _indexListForSpectrumByScan; // The first parameter is scanSerialNumber
        #endregion

        #region IComparer pseudo-class
        /// <summary>
        /// Each comparer throws unless both pairs hold a VdpScanDescriptor, so the search keys
        /// built below must pass that check too.
        /// </summary>
        protected class CompareScanOriginalNumber : IComparer<VdxPositionValuePair>
        {
            public CompareScanOriginalNumber()
            {
            }

            public int Compare(VdxPositionValuePair a, VdxPositionValuePair b)
            {
                if (!(a.Value is VdpScanDescriptor) || !(b.Value is VdpScanDescriptor))
                {
                    throw new VersatileDataPackDataException("Both parameters should be instances of VdpScanDescriptor.");
                }
                return ((VdpScanDescriptor)a.Value).ScanOriginalNumber.CompareTo(((VdpScanDescriptor)b.Value).ScanOriginalNumber);
            }
        }

        protected class CompareScanSerialNumber : IComparer<VdxPositionValuePair>
        {
            public CompareScanSerialNumber()
            {
            }

            public int Compare(VdxPositionValuePair a, VdxPositionValuePair b)
            {
                if (!(a.Value is VdpScanDescriptor) || !(b.Value is VdpScanDescriptor))
                {
                    throw new VersatileDataPackDataException("Both parameters should be instances of VdpScanDescriptor.");
                }
                return ((VdpScanDescriptor)a.Value).ScanSerialNumber.CompareTo(((VdpScanDescriptor)b.Value).ScanSerialNumber);
            }
        }

        protected class CompareRetentionTimeInMinutes : IComparer<VdxPositionValuePair>
        {
            public CompareRetentionTimeInMinutes()
            {
            }

            public int Compare(VdxPositionValuePair a, VdxPositionValuePair b)
            {
                if (!(a.Value is VdpScanDescriptor) || !(b.Value is VdpScanDescriptor))
                {
                    throw new VersatileDataPackDataException("Both parameters should be instances of VdpScanDescriptor.");
                }
                return ((VdpScanDescriptor)a.Value).RTinMinutes.CompareTo(((VdpScanDescriptor)b.Value).RTinMinutes);
            }
        }

        protected CompareScanOriginalNumber compareScanOriginalNumber;
        protected CompareScanSerialNumber compareScanSerialNumber;
        protected CompareRetentionTimeInMinutes compareRetentionTimeInMinutes;
        #endregion

        protected VersatileDataIndexTypes _indexType;
        protected List<VdxPositionValuePair> _positionValuePairsList;

        #region Protected constructor
        protected VersatileDataIndex() { }
        #endregion

        #region #Access to Scan index
        /// <summary>
        /// On a miss BinarySearch returns the complement of the insertion point. With
        /// doReturnLowerElementIfNotFound set, the entry just below is returned, clamped to the
        /// first or last entry.
        /// </summary>
        public VdxPositionValuePair SearchScanIndexByScanOriginalNumber(uint scanOriginalNumber, bool doReturnLowerElementIfNotFound = false) // uses private field: _indexListForScan
        {
            checkIndexType();
            var tmp = _indexListForScan;
            const long defaultLongAsDescriptorLocation = 0L;
            int n = tmp.BinarySearch(new VdxPositionValuePair(defaultLongAsDescriptorLocation, new VdpScanDescriptorForSearch(scanOriginalNumber: scanOriginalNumber)), this.compareScanOriginalNumber);
            if (0 <= n)
            {
                return _indexListForScan[n];
            }
            if (!doReturnLowerElementIfNotFound)
            {
                return null;
            }
            // For example, with keys 10, 20, 30 a search for 25 gives n = ~2 and k = 1, so 20 is
            // returned. A search for 5 gives k = -1, clamped to 0, so the first entry, which lies
            // above the key, is returned. On an empty list this indexes 0 and throws.
            int k = ~n - 1;
            k = k < 0 ? 0 : _indexListForScan.Count <= k ? _indexListForScan.Count - 1 : k;
            return _indexListForScan[k];
        }

        public VdxPositionValuePair SearchScanIndexByScanSerialNumber(uint scanSerialNumber, bool doReturnLowerElementIfNotFound = false) // uses private field: _indexListForScan
        {
            checkIndexType();
            // The list stays sorted by original number, so this search assumes serial numbers rise
            // in the same order.
            int n = _indexListForScan.BinarySearch(new VdxPositionValuePair(0L, new VdpScanDescriptorForSearch(scanSerialNumber: scanSerialNumber)), this.compareScanSerialNumber);
            if (0 <= n)
            {
                return _indexListForScan[n];
            }
            if (!doReturnLowerElementIfNotFound)
            {
                return null;
            }
            int k = ~n - 1;
            k = k < 0 ? 0 : _indexListForScan.Count <= k ? _indexListForScan.Count - 1 : k;
            return _indexListForScan[k];
        }

        public VdxPositionValuePair SearchScanIndexByRetentionTimeInMinutes(float retentionTimeInMinutes, bool doReturnLowerElementIfNotFound = false) // uses private field: _indexListForScan
        {
            checkIndexType();
            var tmp = _indexListForScan;
            const long defaultLongAsDescriptorLocation = 0L;
            // This also assumes retention times rise in original-number order.
            int n = tmp.BinarySearch(new VdxPositionValuePair(defaultLongAsDescriptorLocation, new VdpScanDescriptorForSearch(retentionTimeInMinutes: retentionTimeInMinutes)), this.compareRetentionTimeInMinutes);
            if (0 <= n)
            {
                return _indexListForScan[n];
            }
            if (!doReturnLowerElementIfNotFound)
            {
                return null;
            }
            int k = ~n - 1;
            k = k < 0 ? 0 : _indexListForScan.Count <= k ? _indexListForScan.Count - 1 : k;
            return _indexListForScan[k];
        }

        public int CountScanIndices
        {
            get
            {
                checkIndexType();
                return _indexListForScan.Count;
            }
        }

        public VdxPositionValuePair GetScanIndexPositionValuePairByIndex(int index)
        {
            checkIndexType();
            if (index < 0 || _indexListForScan.Count <= index) { throw new ArgumentOutOfRangeException(); }
            return _indexListForScan[index];
        }

        private void checkIndexType()
        {
            if (_indexType != VersatileDataIndexTypes.ScanIndex)
            {
                throw new VersatileDataPackDataException("The method allows to call when and only when the VDX index is \"ScanIndex\" type.");
            }
            if (_indexListForScan == null)
            {
                // The first pair is left out, and the rest are sorted by original number for the
                // searches above.
                _indexListForScan = _positionValuePairsList.Skip(1).ToList();
                _indexListForScan.Sort((a, b) => ((VdpScanDescriptor)a.Value).ScanOriginalNumber.CompareTo(((VdpScanDescriptor)b.Value).ScanOriginalNumber));
                compareScanOriginalNumber = new CompareScanOriginalNumber();
                compareScanSerialNumber = new CompareScanSerialNumber();
                compareRetentionTimeInMinutes = new CompareRetentionTimeInMinutes();
            }
        }
        #endregion
        #region #Access to Spectrum index
        /// <summary>
        /// Walks the scan's ranges by ascending Lo and returns an exact match, else the last range
        /// starting below mzStart. For example, with starts 100, 200, 300, a value of 250 gives
        /// 200, 50 gives 100 and 400 gives 300. An unknown scan gives null.
        /// </summary>
        public VdxPositionValuePair SearchSpectrumIndex(uint scanSerialNumber, double mzStart)
        {
            checkSpectrumIndexInit();
            if (!_indexListForSpectrumByScan.ContainsKey(scanSerialNumber))
            {
                return null;
            }

            VdxPositionValuePair lastValue = null;
            foreach (var j in _indexListForSpectrumByScan[scanSerialNumber])
            {
                if (j.Key == mzStart)
                {
                    return j.Value;
                }
                else if (mzStart < j.Key)
                {
                    return lastValue == null ? j.Value : lastValue;
                }
                lastValue = j.Value;
            }
            return lastValue;
        }

        public VdxPositionValuePair SearchSpectrumIndex(uint scanSerialNumber)
        {
            checkSpectrumIndexInit();
            if (!_indexListForSpectrumByScan.ContainsKey(scanSerialNumber))
            {
                return null;
            }

            // Returns the range with the lowest Lo; the scan's list has at least one entry.
            return _indexListForSpectrumByScan[scanSerialNumber].Values.FirstOrDefault();
        }

        private void checkSpectrumIndexInit()
        {
            if (_indexType != VersatileDataIndexTypes.SpectrumIndex)
            {
                throw new VersatileDataPackDataException("The method allows to call when and only when the VDX index is \"SpectrumIndex\" type.");
            }
            if (_indexListForSpectrumByScan == null)
            {
                // One SortedList per distinct serial number; every Value must be a
                // VdxSpectrumIndexDescriptor, or the cast throws.
                _indexListForSpectrumByScan =
                    _positionValuePairsList.Select(e => (uint)((VdxSpectrumIndexDescriptor)e.Value).ScanSerialNumber).Distinct().ToDictionary(k => k,
                    k => new SortedList<double, VdxPositionValuePair>());

                foreach (var i in _positionValuePairsList)
                {
                    VdxSpectrumIndexDescriptor h = (VdxSpectrumIndexDescriptor)i.Value;
                    // Entries with the same Lo in one scan overwrite each other, so the later one
                    // is kept.
                    _indexListForSpectrumByScan[h.ScanSerialNumber][h.MzRange.Lo] = i;
                }
            }
        }

        #endregion

        #region ●メンバー変数を操作するクラスメソッドたち
        /// <summary>
        /// Minor version 6 and above count as usable, so the default here is true.
        /// </summary>
        public static bool UseNewIndexOrignMarkers { get; set; } = IsNewIndexOriginMarkersUsable(6);
        public static bool IsNewIndexOriginMarkersUsable(UInt16 abfMinorVersion)
        {
            if (abfMinorVersion >= 6)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region ●派生クラスでのみ使用するメソッドたち
        internal VersatileDataIndexTypes getIndexTypeForDerivativeOnly() { return this._indexType; }
        internal List<VdxPositionValuePair> getPositionValuePairsListForDerivativeOnly() { return this._positionValuePairsList; }
        /// <summary>The entries of the index, in file order; a writer writes what this list holds.</summary>
        public List<VdxPositionValuePair> GetIndexList() { return this._positionValuePairsList; }
        /// <summary>The entries of a scan index, the first of which points at the function block.</summary>
        public List<VdxPositionValuePair> GetScanIndexPositionValuePairs() { return this._positionValuePairsList; }
        #endregion

        /// <summary>
        /// Set while reading a measurement index whose file stores an origin.
        /// </summary>
        protected internal long? originOfRelativePosition { get; protected set; }
        protected internal bool isIndexPositionAbsolute { get; protected set; }
    }

    internal static class VersatileDataIndexExtension
    {
        /// <summary>The entries of an index that must be present.</summary>
        internal static List<VdxPositionValuePair> TestNotNull(this VersatileDataIndex index)
        {
            // A null index throws here instead of failing later in a lookup.
            if (index == null) throw new ArgumentNullException(nameof(index), "The index section holds no scan and spectrum index.");
            return index.GetIndexList();
        }
    }
}
