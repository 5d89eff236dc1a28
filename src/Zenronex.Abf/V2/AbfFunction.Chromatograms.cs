/*
 * Builds chromatograms from a single pass over the filtered scans. For each scan, every requested
 * m/z range gets one point from the peaks inside it (the strongest peak, or the sum of the peaks),
 * and the TIC and BPC get points when their flags are set. makePoint turns a peak list into one
 * point. Points are buffered, and nothing is yielded until every scan has been read. Output order
 * is the XICs in range order, then the TIC, then the BPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// A chromatogram made by AbfFunction.GetMultipleChromatogramsWithExtraInfoEnumerator.
    /// </summary>
    public class ChromatogramWithExtraInfo
    {
        public ChromatogramWithExtraInfo(IEnumerable<ChromatogramPeakFromScan> peaks)
        {
            ListOfChromPeaksFromScanHolder = peaks;
        }

        public IEnumerable<ChromatogramPeakFromScan> ListOfChromPeaksFromScanHolder { get; }
    }

    public partial class AbfFunction
    {
        /// <summary>
        /// Reads the scans once and makes one chromatogram per m/z range (base peak, or total with
        /// takeTicInsteadOfBpcForEachXic), then the TIC and the BPC when asked for. A range that an
        /// extra condition applies to takes only the scans that the condition selects.
        /// </summary>
        public IEnumerable<ChromatogramWithExtraInfo> GetMultipleChromatogramsWithExtraInfoEnumerator(IList<ValueRange<double>> xicRanges, VdpChromatogramTypes ticBpcRequired, DataRetrievalFilterConditions filterCondition, bool takeTicInsteadOfBpcForEachXic, Action<IScanDataProvider> additionalScanAction, IList<ScanToXicExtraCondition> scanToXicExtraConditionsList, bool skipActualRetrievalOfSpectra, bool suppressZeroIntensity)
        {
            // A function without scanned spectra yields nothing, not even an empty TIC or BPC.
            if (!this.IsScannedSpectraFunction) { yield break; }
            // A null range list is treated as empty, so only the TIC or BPC can come out.
            xicRanges = xicRanges ?? new List<ValueRange<double>>();
            // There is one list per range, kept in the same index order as xicRanges.
            var xics = xicRanges.Select(_ => new List<ChromatogramPeakFromScan>()).ToList();
            var tic = new List<ChromatogramPeakFromScan>();
            var bpc = new List<ChromatogramPeakFromScan>();
            foreach (var scan in this.SpectraScanEnumeratorWithFilterCondition(filterCondition, skipActualRetrievalOfSpectra))
            {
                additionalScanAction?.Invoke(scan);
                // The peaks are copied once per scan, so all ranges and the TIC/BPC filter the
                // same list; a null collection counts as no peaks.
                var peaks = scan.SpectrumPeaksCollection?.ToList() ?? new List<SpectrumPeak>();
                var descriptor = scan.ScanDescriptor;
                for (int i = 0; i < xicRanges.Count; i++)
                {
                    var range = xicRanges[i];
                    var conditions = scanToXicExtraConditionsList?.Where(c => c.IsMzRangeApplicable(range)).ToList();
                    // If any applicable condition's selector rejects the scan, the range gets no
                    // point for it, so chromatograms can differ in length. Conditions without a
                    // selector never block.
                    if (conditions != null && conditions.Any(c => c.ScanSelectFunc != null && !c.ScanSelectFunc(scan))) { continue; }
                    // Both range bounds are inclusive. A range with no peaks in this scan still
                    // gets a zero point.
                    xics[i].Add(makePoint(descriptor, peaks.Where(p => range.Lo <= p.Mz && p.Mz <= range.Hi).ToList(), takeTicInsteadOfBpcForEachXic));
                }
                if ((ticBpcRequired & VdpChromatogramTypes.TIC) != 0) { tic.Add(makePoint(descriptor, peaks, true)); }
                if ((ticBpcRequired & VdpChromatogramTypes.BPC) != 0) { bpc.Add(makePoint(descriptor, peaks, false)); }
            }
            // Zero suppression is applied only when a chromatogram is yielded, not while points
            // are collected.
            Func<List<ChromatogramPeakFromScan>, ChromatogramWithExtraInfo> result = list =>
                new ChromatogramWithExtraInfo(suppressZeroIntensity ? list.SuppressZeroIntensity().ToList() : list);
            foreach (var xic in xics) { yield return result(xic); }
            if ((ticBpcRequired & VdpChromatogramTypes.TIC) != 0) { yield return result(tic); }
            if ((ticBpcRequired & VdpChromatogramTypes.BPC) != 0) { yield return result(bpc); }
        }

        private static ChromatogramPeakFromScan makePoint(VdpScanDescriptor descriptor, List<SpectrumPeak> peaks, bool sumIntensities)
        {
            // An empty peak list gives intensity 0 and m/z NaN.
            float intensity = 0f, mz = float.NaN;
            if (peaks.Count != 0)
            {
                // The m/z always comes from the strongest peak, even when intensities are summed.
                // Example: peaks (100, 5) and (101, 9) give 14 at m/z 101 when summed, or 9 at m/z
                // 101 otherwise.
                var top = peaks.OrderByDescending(p => p.Intensity).First();
                mz = top.Mz;
                intensity = sumIntensities ? peaks.Sum(p => p.Intensity) : top.Intensity;
            }
            return new ChromatogramPeakFromScan(descriptor.ScanSerialNumber, descriptor.RTinMinutes, intensity, mz)
            {
                MsLevel = descriptor.MsLevel,
                BaseOriginalScanDescriptor = descriptor
            };
        }

        /// <summary>
        /// One extracted-ion chromatogram per center (a window of unit width around it), then the
        /// TIC and the BPC that the processing type asks for.
        /// </summary>
        public IEnumerable<IEnumerable<ChromatogramPeakFromScan>> GetMultipleChromatogramsEnumerator(IList<double> xicCenters, VariousDataProcessingType processingType, DataRetrievalFilterConditions filterCondition = null)
        {
            return this.GetMultipleChromatogramsEnumerator(xicCenters.Select(center => new ValueCenterWidth<double>(center)), (VdpChromatogramTypes)processingType, filterCondition);
        }
    }
}
