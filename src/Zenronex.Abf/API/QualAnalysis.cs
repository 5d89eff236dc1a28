/*
 * Wraps each item from the lower-level multi-chromatogram enumerator in a Chromatogram, lazily and
 * in source order. The first tgtMzs.Count items become XICs for the matching target m/z values.
 * Later items become one TIC or a run of BPCs, depending on varDataType.
 */
using Zenronex.Abf.V2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.API
{
    public partial class QualAnalysis
    {
        /// <summary>
        /// Retrieve chromatogram
        /// </summary>
        public IEnumerable<Chromatogram> GetMultipleChromatogramsEnumerator(IList<double> tgtMzs,
            Abf.V2.VariousDataProcessingType varDataType,
            FilterConditions commonFilterConditions = null)
        {
            // Counts every source item, so position alone decides whether an item is an XIC or a
            // trailing result.
            int tgtMzIndex = 0;
            bool hasSentTic = false;
            foreach (var item in _abfFunction.GetMultipleChromatogramsEnumerator(tgtMzs, varDataType, commonFilterConditions))
            {
                if (tgtMzIndex < tgtMzs.Count)
                {
                    // Only the target m/z is given, and the resulting Center and Tolerance fill
                    // the XIC's range fields.
                    var conditions = new ValueCenterWidth<double>(tgtMzs[tgtMzIndex]);
                    yield return new Chromatogram(item, ChromatogramTypes.XIC,
                        conditions.Center, conditions.Tolerance,
                        commonFilterConditions?.Polarity, commonFilterConditions?.MsLevel);
                }
                else if (varDataType.IsTIC() && !hasSentTic)
                {
                    // Only the first trailing item is labelled TIC; any later ones go to the BPC
                    // check.
                    hasSentTic = true;
                    yield return new Chromatogram(item, ChromatogramTypes.TIC,
                        null, null,
                        commonFilterConditions?.Polarity, commonFilterConditions?.MsLevel);
                }
                else if (varDataType.IsBPC())
                {
                    yield return new Chromatogram(item, ChromatogramTypes.BPC,
                        null, null,
                        commonFilterConditions?.Polarity, commonFilterConditions?.MsLevel);
                }

                // Advances even when nothing is yielded, so a trailing item that matches no branch
                // is dropped.
                tgtMzIndex++;
            }

        }
    }
}
