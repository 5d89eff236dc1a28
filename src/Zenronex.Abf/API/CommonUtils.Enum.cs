/*
 * Extension helpers that translate between the library's enums, and between strings and enum or
 * integer values. MS levels map onto scan types, and two MS/MS acquisition types merge into one.
 * Free-text maker and polarity strings map onto enum values, and a polarity maps back to a symbol
 * string. Integer series round-trip through a compact text form: IntegerSeriesToSummarizedString
 * collapses consecutive runs into dash ranges through CompressedIteration, and
 * SummarizedStringToIntegerSeries expands that text back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.API
{
    using static Src.OneAbf.Kits.SafeStringClass;
    public static class AbfAPIextensions
    {
        #region Method type Definition
        /// <summary>
        /// Maps each MS level one-to-one onto its scan type; MS1 becomes MS, and any unlisted level
        /// yields NA.
        /// </summary>
        public static ScanTypes GetScanTypeFromMsLEvelType(this MsLevelTypes msLevelType)
        {
            switch (msLevelType)
            {
                case MsLevelTypes.MS1:
                    return ScanTypes.MS;
                case MsLevelTypes.MS2:
                    return ScanTypes.MS2;
                case MsLevelTypes.MS3:
                    return ScanTypes.MS3;
                case MsLevelTypes.MSE:
                    return ScanTypes.MSE;
                case MsLevelTypes.SWATH:
                    return ScanTypes.SWATH;
                default:
                    return ScanTypes.NA;
            }
        }
        /// <summary>
        /// Merges two acquisition types with DDA taking precedence over DIA. So DDA with DIA gives
        /// DDA, DIA with NA gives DIA, and NA results only when neither side is DDA or DIA.
        /// </summary>
        public static MsMsAcquisitionTypes CombineMsMsAcquisitionTypes(this MsMsAcquisitionTypes orig, MsMsAcquisitionTypes counter)
        {
            if (orig == MsMsAcquisitionTypes.DDA || counter == MsMsAcquisitionTypes.DDA)
                return MsMsAcquisitionTypes.DDA;
            if (orig == MsMsAcquisitionTypes.DIA || counter == MsMsAcquisitionTypes.DIA)
                return MsMsAcquisitionTypes.DIA;
            return MsMsAcquisitionTypes.NA;
        }

        public static IEnumerable<int> SummarizedStringToIntegerSeries(this string summaryStr)
        {
            int thisNum = 0;
            int lastNum = 0;
            // Null input yields an empty series. Blank or unparsable entries are skipped, and so
            // is int.MinValue. Ranges like "1-3", as IntegerSeriesToSummarizedString writes them,
            // are expanded to 1,2,3; the dash of a range is searched after a leading minus sign.
            foreach (var item in
                from i in (summaryStr ?? string.Empty).Split(',').Select(s => s.Trim())
                where !string.IsNullOrEmpty(i)
                let dash = i.IndexOf('-', 1)
                from n in int.TryParse(i, out thisNum) ? new[] { thisNum }
                    : 0 < dash && int.TryParse(i.Substring(0, dash), out thisNum) && int.TryParse(i.Substring(dash + 1), out lastNum) && thisNum <= lastNum
                    ? Enumerable.Range(thisNum, lastNum - thisNum + 1) : Enumerable.Empty<int>()
                where n != int.MinValue
                select n)
                yield return item;
        }
        public static string IntegerSeriesToSummarizedString(this IEnumerable<int> numbers)
        {
            return string.Join(",", CompressedIteration(numbers));
        }
        /// <summary>
        /// Yields one text entry per run of consecutive ascending values; for example, 1,2,3,5
        /// gives "1-3" and then "5". i1 and i2 hold the start and end of the current run, and -1
        /// marks that no value has been seen yet.
        /// </summary>
        private static IEnumerable<string> CompressedIteration(IEnumerable<int> a)
        {
            int i1 = -1;
            int i2 = -1;
            foreach (var i in a)
            {
                if (i1 == -1)
                {
                    i1 = i;
                    i2 = i1;
                    continue;
                }
                // A value one past the run end extends the run; anything else, including a repeat
                // or a smaller value, closes it, because the input is not sorted first.
                if (i2 + 1 == i)
                {
                    i2 = i;
                    continue;
                }
                if (i2 == i1)
                {
                    yield return i2.ToString();
                }
                else
                {
                    yield return i1.ToString() + "-" + i2;
                }
                // The value that closed the previous run starts a new one-value run.
                i2 = i;
                i1 = i2;
            }

            // An empty sequence yields nothing; otherwise the last open run has not been emitted
            // yet and is emitted here.
            if (i1 == -1)
                yield break;

            string ret;
            if (i2 == i1)
            {
                ret = i2.ToString();
            }
            else
            {
                ret = i1.ToString() + "-" + i2;
            }
            yield return ret;
        }
        public static InstrumentMakers MakerStringToRegulated(this string makerString)
        {
            if (string.IsNullOrEmpty(makerString))
                return InstrumentMakers.NA;
            // Compares the exact text against each maker's ToText form; with no match,
            // FirstOrDefault returns the enum's default value.
            return (from m in Enum.GetValues(typeof(InstrumentMakers)).Cast<InstrumentMakers>().Skip(2) // remove the NA and Undefined
                    where makerString== m.ToText()
                    select m).FirstOrDefault();
        }
        public static PolarityTypes AsPolaryTypes(this string polarityStr)
        {
            if (string.IsNullOrEmpty(polarityStr))
                return PolarityTypes.NA;
            // The input is lowercased before the Contains checks. A string holding both the
            // positive and negative symbol of either pair counts as Both, which is checked before
            // the single-polarity cases.
            polarityStr = polarityStr.ToLower();
            if (polarityStr.Contains(SymbolPosi) && polarityStr.Contains(SymbolNegi) ||
                polarityStr.Contains(p_SymbolPosi) && polarityStr.Contains(p_SymbolNegi))
                return PolarityTypes.Both;
            if (polarityStr.Contains(SymbolPosi) || polarityStr.Contains(p_SymbolPosi))
                return PolarityTypes.Positive;
            if (polarityStr.Contains(SymbolNegi) || polarityStr.Contains(p_SymbolNegi))
                return PolarityTypes.Negative;
            return PolarityTypes.NA;
        }
        public static string ToSymbolStr(this PolarityTypes polarity)
        {
            // Any polarity other than Positive, Negative or Both, such as NA, gives null.
            switch (polarity)
            {
                case PolarityTypes.Positive:
                    return SymbolPosi;
                case PolarityTypes.Negative:
                    return SymbolNegi;
                case PolarityTypes.Both:
                    return SymbolBoth;
                default:
                    return null;
            }
        }
        #endregion
    }
}
