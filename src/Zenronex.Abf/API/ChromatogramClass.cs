/*
 * Wraps V2 chromatogram peaks in the serializable API types. The Chromatogram constructor copies
 * each peak into a ChromatogramPoint and finds the retention-time and intensity bounds in the same
 * pass. The extension methods cast points to V2.ChromatogramPeakFromScan, run the V2 routine, and
 * build a new Chromatogram with the same type, extraction window, polarity and MS level, which
 * recomputes the bounds and leaves the input unchanged. ChromatogramPoint uses status flags to
 * mark whether its optional scan number and base-peak X are present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenronex.Abf.V2;
using CuDataBase = Zenronex.Abf.V2.ExtensionForPeakData;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// クロマトグラムの情報を保持します
    /// </summary>
    [DataContract]
    [KnownType(typeof(ChromatogramTypes))]
    [KnownType(typeof(MsLevelTypes))]
    [KnownType(typeof(ChromatogramPointCollection))]
    [KnownType(typeof(ChromatogramPoint))]
    [KnownType(typeof(PolarityTypes))]
    public class Chromatogram
    {
        /// <summary>
        /// Chromatogram用のコンストラクタ
        /// </summary>
        /// <param name="chromatoPeaksCollection">クロマトのデータ({Time, Int}: V2.ChromatogramPeakFromScan)</param>
        public Chromatogram(IEnumerable<V2.ChromatogramPeakFromScan> chromatoPeaksCollection, ChromatogramTypes chromatoType, double? xicCenter = null, double? xicTolerance = null, PolarityTypes? polarity = null, MsLevelTypes? msLevel = null)
        {
            ChromatogramType = chromatoType;
            ExtractValue = xicCenter;
            ExtractTolerance = xicTolerance;
            // Polarity and MsLevel are set only when given. A null argument leaves them at the
            // enum default.
            if (polarity.HasValue)
            {
                Polarity = polarity.Value;
            }
            if (msLevel.HasValue)
            {
                MsLevel = msLevel.Value;
            }

            this.ChromatogramPointCollection = new ChromatogramPointCollection();

            // Starting from the opposite extremes lets the first point set all four bounds. For
            // example, points (Rt 1.2, I 50) then (0.8, 10) give LowestRt 0.8, HighestRt 1.2,
            // LowestIntensity 10 and HighestIntensity 50.
            LowestRt = LowestIntensity = float.MaxValue;
            HighestRt = HighestIntensity = float.MinValue;

            // The input is enumerated exactly once, in order, and a null collection throws. Points
            // are kept in input order and are not sorted by Rt.
            foreach (var scanNChromPeak in chromatoPeaksCollection)
            {
                this.ChromatogramPointCollection.Add(new ChromatogramPoint(scanNChromPeak));

                var p = scanNChromPeak;
                var rt = p.Time;
                if (rt < LowestRt)
                {
                    LowestRt = rt;
                }
                if (HighestRt < rt)
                {
                    HighestRt = rt;
                }
                if (p.Intensity < LowestIntensity)
                {
                    LowestIntensity = p.Intensity;
                }
                if (HighestIntensity < p.Intensity)
                {
                    HighestIntensity = p.Intensity;
                }
            }

            // Without this reset, empty input would leave float.MaxValue and float.MinValue in the
            // bounds.
            if (this.ChromatogramPointCollection.Count == 0)
            {
                LowestIntensity = HighestIntensity = 0;
                LowestRt = HighestRt = 0;
            }
        }

        /// <summary>
        /// The setters are protected, so after construction only derived classes can change these
        /// values. DataContractSerializer still fills them when reading.
        /// </summary>
        [DataMember]
        public ChromatogramTypes ChromatogramType { get; protected set; }
        [DataMember]
        public PolarityTypes Polarity { get; protected set; }
        [DataMember]
        public MsLevelTypes MsLevel { get; protected set; }
        [DataMember]
        public double? ExtractValue { get; protected set; } = null;
        [DataMember]
        public double? ExtractTolerance { get; protected set; } = null;
        [DataMember]
        public float LowestRt { get; protected set; } = 0;
        [DataMember]
        public float HighestRt { get; protected set; } = 0;
        [DataMember]
        public float LowestIntensity { get; protected set; } = 0;
        [DataMember]
        public float HighestIntensity { get; protected set; } = 0;

        [DataMember]
        public ChromatogramPointCollection ChromatogramPointCollection { get; protected set; } = null;
    }

    public static class ChromatogramExtension
    {
        /// <summary>
        /// The points go through the V2 SuppressZeroIntensity for ChromatogramPeakFromScan
        /// sequences, not through the ChromatogramPoint overload below.
        /// </summary>
        public static Chromatogram SuppressZeroIntensity(this Chromatogram chromatogram)
        {
            return new Chromatogram(chromatogram.ChromatogramPointCollection.Select(__ => (V2.ChromatogramPeakFromScan)__).SuppressZeroIntensity(), chromatogram.ChromatogramType, chromatogram.ExtractValue, chromatogram.ExtractTolerance, chromatogram.Polarity, chromatogram.MsLevel);
        }

        /// <summary>
        /// Lazy, and keeps the count and order of points. Points with intensity above zero pass
        /// through unchanged. Zero, negative or NaN intensities become a point at the same Rt with
        /// intensity 0, which drops the scan number and base-peak value because the two-argument
        /// constructor clears the flags.
        /// </summary>
        public static IEnumerable<ChromatogramPoint> SuppressZeroIntensity(this IEnumerable<ChromatogramPoint> chromatogramPoints)
        {
            foreach (var p in chromatogramPoints)
            {
                if (p.Intensity > 0)
                {
                    yield return p;
                }
                else
                {
                    yield return new ChromatogramPoint(p.Rt, 0);
                }
            }
        }

        public static Chromatogram SlidingWindowAverage(this Chromatogram chromatogram, int windowWidth, V2.SlidingWindowAverageOptions option = V2.SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            return new Chromatogram(chromatogram.ChromatogramPointCollection.Select(__ => (V2.ChromatogramPeakFromScan)__).SlidingWindowAverage(windowWidth, option), chromatogram.ChromatogramType, chromatogram.ExtractValue, chromatogram.ExtractTolerance, chromatogram.Polarity, chromatogram.MsLevel);
        }

        /// <summary>
        /// Each averaged peak goes back through the ChromatogramPeakFromScan constructor, so its
        /// scan and base-peak flags carry over.
        /// </summary>
        public static IEnumerable<ChromatogramPoint> SlidingWindowAverage(this IEnumerable<ChromatogramPoint> chromatogramPoints, int windowWidth, V2.SlidingWindowAverageOptions option = V2.SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges)
        {
            foreach (var peak in chromatogramPoints.Select(__ => (V2.ChromatogramPeakFromScan)__).SlidingWindowAverage(windowWidth, option))
            {
                yield return new ChromatogramPoint(peak);
            }
        }
    }

    /// <summary>
    /// Chromatogramのデータをxy座標で保持します。
    /// </summary>
    [DataContract]
    [KnownType(typeof(ChromatogramPoint.ValueStatuses))]
    public partial struct ChromatogramPoint
    {
        /// <summary>
        /// _rt and _intensity have no DataMember attribute; the Rt and Intensity properties are
        /// serialized instead.
        /// </summary>
        private float _rt;
        private float _intensity;
        [DataMember]
        private ValueStatuses _status;
        [DataMember]
        private uint _scanNumber;
        [DataMember]
        private float _basePeakX;

        public ChromatogramPoint(float rt, float intensity)
        {
            // A struct constructor must have every field assigned before it may call the Rt and
            // Intensity setters, and assigning default does that.
            this = default;
            this.Rt = rt;
            this.Intensity = intensity;
            _scanNumber = 0;
            _basePeakX = 0;
            _status = 0;
        }
        internal ChromatogramPoint(V2.ChromatogramPeak copyBase) : this(copyBase.Time, copyBase.Intensity)
        {
        }
        /// <summary>
        /// Scan number zero is still recorded as present because the flag is set.
        /// </summary>
        internal ChromatogramPoint(V2.ChromatogramPeak copyBase, uint scanNumber) : this(copyBase.Time, copyBase.Intensity)
        {
            _scanNumber = scanNumber;
            _status |= ValueStatuses.ScanNumber;
        }
        /// <summary>
        /// Each optional value is copied, and its flag set, only when the source reports it.
        /// </summary>
        internal ChromatogramPoint(V2.ChromatogramPeakFromScan copyBase) : this(copyBase.Time, copyBase.Intensity)
        {
            if (copyBase.HasScanNumber)
            {
                _scanNumber = copyBase.ScanNumber;
                _status |= ValueStatuses.ScanNumber;
            }
            if (copyBase.HasBasePeak)
            {
                _basePeakX = copyBase.BasePeakX;
                _status |= ValueStatuses.Base;
            }
        }
        public ChromatogramPoint(ChromatogramPoint copyBase) : this(copyBase.Rt, copyBase.Intensity)
        {
            _scanNumber = copyBase._scanNumber;
            _basePeakX = copyBase._basePeakX;
            _status = copyBase._status;
        }

        /// <summary>
        /// Retention time of the top
        /// </summary>
        [DataMember]
        public float Rt
        {
            readonly get { return _rt; }
            set { _rt = value; }
        }

        /// <summary>
        /// Intensity of the top
        /// </summary>
        [DataMember]
        public float Intensity
        {
            readonly get { return _intensity; }
            set { _intensity = value; }
        }

        /// <summary>
        /// Reads null unless the ScanNumber flag is set. Setting null clears the flag and zeroes
        /// the field, so a point at scan 0 stays distinct from a point with no scan.
        /// </summary>
        public uint? ScanNumber
        {
            get
            {
                return (_status & ValueStatuses.ScanNumber) == ValueStatuses.ScanNumber
                    ? _scanNumber : default(uint?);
            }
            set
            {
                if (value.HasValue)
                {
                    _status |= ValueStatuses.ScanNumber;
                    _scanNumber = value.Value;
                }
                else
                {
                    _status &= ~ValueStatuses.ScanNumber;
                    _scanNumber = 0;
                }
            }
        }

        /// <summary>
        /// Uses the same flag scheme as ScanNumber, but with the Base flag.
        /// </summary>
        public float? BaseXvalue
        {
            get
            {
                // Gives null unless the Base flag is set, whatever _basePeakX holds.
                return (_status & ValueStatuses.Base) == ValueStatuses.Base
                    ? _basePeakX : default(float?);
            }
            set
            {
                if (value.HasValue)
                {
                    _status |= ValueStatuses.Base;
                    _basePeakX = value.Value;
                }
                else
                {
                    _status &= ~ValueStatuses.Base;
                    _basePeakX = 0;
                }
            }
        }

        /// <summary>
        /// Uses the current culture, with intensity at no decimals and Rt at three. Scan and X are
        /// added only when flagged. For example, intensity 1234.6, Rt 2.5 and scan 17 give "I=1235
        /// T=2.500 S=17".
        /// </summary>
        public override string ToString()
        {
            var r = string.Format("I={0:F0} T={1:F3}", Intensity, Rt);
            if ((_status & ValueStatuses.ScanNumber) == ValueStatuses.ScanNumber)
            {
                r += string.Format(" S={0}", ScanNumber);
            }
            if ((_status & ValueStatuses.Base) == ValueStatuses.Base)
            {
                r += string.Format(" X={0}", BaseXvalue);
            }
            return r;
        }
    }

    /// <summary>
    /// Many Chromatogram point data collection
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(ChromatogramPoint))]
    public class ChromatogramPointCollection : System.Collections.Generic.List<ChromatogramPoint>
    {
        public ChromatogramPointCollection()
        {
        }
    }
}
