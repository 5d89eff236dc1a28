using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// A scan held in memory: the header values of ScanDataProviderAbs and a list of peaks.
    /// </summary>
    public class ScanDataProvider : ScanDataProviderAbs
    {
        private List<SpectrumPeak> _peaks = new List<SpectrumPeak>();

        public ScanDataProvider(uint scanNumber, float retentionTimeInMinutes)
        {
            ScanNumber = scanNumber;
            RetentionTime = retentionTimeInMinutes;
        }

        /// <summary>
        /// Copies the header of another scan, and its peaks when copyPeaks is set.
        /// </summary>
        public ScanDataProvider(IScanDataProvider copyBase, bool copyPeaks)
        {
            CopyFrom(copyBase);
            if (copyPeaks) _peaks.AddRange(copyBase.SpectrumPeaksCollection);
        }

        public override IEnumerable<SpectrumPeak> SpectrumPeaksCollection
        {
            get => _peaks;
            set => _peaks = value?.ToList() ?? new List<SpectrumPeak>();
        }

        public void AddSpectrumPeak(SpectrumPeak peak) => _peaks.Add(peak);
    }
}
