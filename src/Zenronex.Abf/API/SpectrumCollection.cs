/*
 * Presents the scans of a qualitative analysis's spectrum function as an indexable, enumerable
 * collection. Nothing is cached: every access asks the parent analysis for the function again and
 * builds a new Spectrum for the requested index.
 */
using Zenronex.Abf.V2;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// Mass spectrum equivalent as ZenronexDataAccess DataObjectTICWaveFormCollection
    /// </summary>
    public class SpectrumCollection : IEnumerable<Spectrum>
    {
        protected QualAnalysis _parentQualAnalysis;

        internal SpectrumCollection(QualAnalysis qualAnalysis)
        {
            _parentQualAnalysis = qualAnalysis;
        }

        public int Count
        {
            // Count re-queries the parent analysis on each call.
            get { return _abfFunction.CountScanIndices; }
        }

        public Spectrum this[int index]
        {
            get
            {
                // With Count 3, valid indices are 0 to 2; index 3 or -1 throws.
                if (index < 0 || Count <= index)
                    throw new ArgumentOutOfRangeException();

                return new Spectrum(_abfFunction.GetVdpScan_ByIndex(index));
            }
        }

        /// <summary>
        /// Because this is a property, the enumeration loops below fetch the function again on
        /// every iteration check.
        /// </summary>
        protected AbfFunction _abfFunction
        {
            get { return _parentQualAnalysis.GetAbfSpectrumFunction(); }
        }

        #region IEnumerable

        public IEnumerator<Spectrum> GetEnumerator()
        {
            // Each iteration creates a new Spectrum, so two enumerations yield distinct instances
            // for the same scan.
            for (int i = 0; i < _abfFunction.CountScanIndices; i++)
                yield return new Spectrum(_abfFunction.GetVdpScan_ByIndex(i));
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < _abfFunction.CountScanIndices; i++)
                yield return new Spectrum(_abfFunction.GetVdpScan_ByIndex(i));
        }

        public bool IsReadOnly => true;

        public bool IsSynchronized => false;
        #endregion

    }
}
