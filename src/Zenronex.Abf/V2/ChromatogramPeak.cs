using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// One point of a chromatogram: retention time (minutes) and intensity.
    /// </summary>
    public class ChromatogramPeak : IPeakData
    {
        public ChromatogramPeak(float time, float intensity)
        {
            Time = time;
            Intensity = intensity;
        }

        public float Time { get; set; }
        public float Intensity { get; set; }
        public float X { get => Time; set => Time = value; }
        public float? RealTime => Time;
        public float OriginalCenter => Time;
        public float OriginalMaxHeight => Intensity;

        public override string ToString() => $"{Intensity}@{Time}";
    }

    /// <summary>
    /// A chromatogram point taken from a scan, with the scan's serial number and base peak when known.
    /// </summary>
    public class ChromatogramPeakFromScan : ChromatogramPeak
    {
        private uint _scanNumber;
        private float _basePeakX;
        private ChromatogramPeakFromScanExtraValueStatuses _status;

        public ChromatogramPeakFromScan(float time) : this(time, 0f) { }

        public ChromatogramPeakFromScan(float time, float intensity) : base(time, intensity) { }

        public ChromatogramPeakFromScan(uint scanNumber, float time, float intensity) : base(time, intensity)
        {
            ScanNumber = scanNumber;
        }

        public ChromatogramPeakFromScan(uint scanNumber, float time, float intensity, float basePeakX) : this(scanNumber, time, intensity)
        {
            BasePeakX = basePeakX;
        }

        public ChromatogramPeakFromScan(ChromatogramPeak copyBase) : base(copyBase.Time, copyBase.Intensity) { }

        /// <summary>
        /// A point of the TIC kept in a scan index: the scan's retention time and total ion current.
        /// </summary>
        public ChromatogramPeakFromScan(VdxPositionValuePair scanIndexEntry)
            : this(((VdpScanDescriptor)scanIndexEntry.Value).ScanSerialNumber, ((VdpScanDescriptor)scanIndexEntry.Value).RTinMinutes, 0f)
        {
            var descriptor = (VdpScanDescriptor)scanIndexEntry.Value;
            BaseOriginalScanDescriptor = descriptor;
            MsLevel = descriptor.MsLevel;
            if (descriptor.HasTotalIonBasePeak)
            {
                Intensity = descriptor.TotalIonCurrent;
                BasePeakX = descriptor.BasePeakMz;
            }
        }

        public uint ScanNumber
        {
            get => _scanNumber;
            set { _scanNumber = value; _status |= ChromatogramPeakFromScanExtraValueStatuses.HasScanNumber; }
        }

        public bool HasScanNumber => (_status & ChromatogramPeakFromScanExtraValueStatuses.HasScanNumber) != 0;

        public float BasePeakX
        {
            get => _basePeakX;
            set { _basePeakX = value; _status |= ChromatogramPeakFromScanExtraValueStatuses.HasBasePeak; }
        }

        public bool HasBasePeak => (_status & ChromatogramPeakFromScanExtraValueStatuses.HasBasePeak) != 0;

        public VdpMsLevel? MsLevel { get; set; }

        public VdpScanDescriptor BaseOriginalScanDescriptor { get; set; }

        public static explicit operator ChromatogramPeakFromScan(API.ChromatogramPoint point)
        {
            var peak = new ChromatogramPeakFromScan(point.Rt, point.Intensity);
            if (point.ScanNumber.HasValue) peak.ScanNumber = point.ScanNumber.Value;
            if (point.BaseXvalue.HasValue) peak.BasePeakX = point.BaseXvalue.Value;
            return peak;
        }
    }

    /// <summary>
    /// The average of a window of chromatogram points, as made by ExtensionForPeakData.SlidingWindowAverage.
    /// </summary>
    public class RealtimeChromatogramPeakByTimeIntervalAvg : ChromatogramPeakFromScan
    {
        public RealtimeChromatogramPeakByTimeIntervalAvg(double realTime, double center, double width, double maxHeight)
            : base((float)realTime, (float)maxHeight)
        {
            Center = (float)center;
            Width = (float)width;
        }

        public float Center { get; }
        public float Width { get; }
    }

    public static class SlidingWindowExtension
    {
        /// <summary>
        /// One window per element: the element with the windowWidth - 1 elements that follow it,
        /// or, when centered, the elements around it. Windows are cut short at both ends.
        /// </summary>
        public static IEnumerable<IList<T>> SlidingWindow<T>(this IEnumerable<T> source, int windowWidth, bool centered)
        {
            if (windowWidth < 1) throw new ArgumentOutOfRangeException(nameof(windowWidth));
            var items = source.ToList();
            int before = centered ? (windowWidth - 1) / 2 : 0;
            for (int i = 0; i < items.Count; i++)
            {
                int start = Math.Max(0, i - before);
                int end = Math.Min(items.Count, i - before + windowWidth);
                yield return items.GetRange(start, end - start);
            }
        }
    }
}
