/*
 * Wraps internal function objects in public analysis types. The two analysis collections hand
 * their arguments to a shared base class and create a new wrapper each time an item is indexed or
 * enumerated. A QualAnalysis reads its spectrum-function values through at access time and picks a
 * TIC, BPC or XIC peak source for chromatograms. A QuantAnalysis does the same for MRM metadata
 * and replaces missing numbers with 0. PeakCollection converts spectrum peaks into its own list
 * once, when it is built. Small flag enums, flag helpers and a maker-name formatter complete the
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenronex.Abf.V2;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// The spectrum functions (qualitative analyses) of a measurement.
    /// </summary>
    public class QualAnalysisCollection : AbfFunctionsCollectionForAPI, IEnumerable<QualAnalysis>
    {
        /// <summary>
        /// Both arguments go unchanged to the base class, which decides which functions the indexer
        /// and the enumerator expose.
        /// </summary>
        internal QualAnalysisCollection(AbfFunctionsCollection functions, IList<int> loadedAnalyses) : base(functions, loadedAnalyses) { }

        /// <summary>
        /// Every read builds a new QualAnalysis, so two reads of one index give distinct objects
        /// that wrap the same function.
        /// </summary>
        public QualAnalysis this[int index] => new QualAnalysis(functionAt(index));

        /// <summary>
        /// The enumeration is lazy: one wrapper is created per function in __Functions as the
        /// caller advances.
        /// </summary>
        public IEnumerator<QualAnalysis> GetEnumerator() => __Functions.Select(f => new QualAnalysis(f)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The chromatogram functions (quantitative analyses, e.g. MRM) of a measurement.
    /// </summary>
    public class QuantAnalysisCollection : AbfFunctionsCollectionForAPI, IEnumerable<QuantAnalysis>
    {
        internal QuantAnalysisCollection(AbfFunctionsCollection functions, IList<int> loadedAnalyses) : base(functions, loadedAnalyses) { }

        /// <summary>
        /// As with the qualitative collection, each access builds a fresh wrapper around the same
        /// function.
        /// </summary>
        public QuantAnalysis this[int index] => new QuantAnalysis(functionAt(index));

        public IEnumerator<QuantAnalysis> GetEnumerator() => __Functions.Select(f => new QuantAnalysis(f)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A spectrum function of a measurement.
    /// </summary>
    public partial class QualAnalysis
    {
        /// <summary>
        /// Every property reads through this function when it is called, so the values are never a
        /// snapshot.
        /// </summary>
        protected AbfFunction _abfFunction;

        internal QualAnalysis(AbfFunction abfFunction)
        {
            _abfFunction = abfFunction;
        }

        internal AbfFunction GetAbfSpectrumFunction() => _abfFunction;

        public QualAnalysisTypes QualAnalysisType => _abfFunction.FunctionTypes.GetQualAnalysisTypeFromFunctionType();
        /// <summary>
        /// A new SpectrumCollection is built on every read and given this analysis.
        /// </summary>
        public SpectrumCollection SpectrumCollection => new SpectrumCollection(this);
        public string Description => _abfFunction.TextDescription;
        public string MsScanModeString => _abfFunction.MsScanModeString;
        public string MsScanTypeString => _abfFunction.MsScanTypeString;
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType => _abfFunction.MsMsAcquisitionType;
        public bool IsMrmQuantAnalysis => _abfFunction.IsMrmQuantAnalysis;

        /// <summary>The retention time (minutes) of a scan, by its serial number.</summary>
        public float? GetRetentionTime(uint scanNumber) => _abfFunction.Get_RetentionTimeInMinutes(scanNumber);

        /// <summary>The TIC, BPC or XIC of the function (see VdpChromatogramTypes).</summary>
        public Chromatogram GetChromatogram(ChromatogramTypes type, double xicCenter = 0, double xicTolerance = 0, FilterConditions filterConditions = null)
        {
            // TIC and BPC ignore xicCenter and xicTolerance, and any type other than those two
            // falls through to the XIC enumerator.
            IEnumerable<ChromatogramPeakFromScan> peaks =
                type == ChromatogramTypes.TIC ? _abfFunction.GetTicPeaksEnumerator(filterConditions)
                : type == ChromatogramTypes.BPC ? _abfFunction.GetBpcPeaksEnumerator(filterConditions)
                : _abfFunction.GetXicPeaksEnumerator(xicCenter, xicTolerance, filterConditions);
            // Only XIC records its center and tolerance; the others get nulls. With no filter,
            // polarity and MS level are null. For example, GetChromatogram(XIC, 500.2, 0.5)
            // carries 500.2 and 0.5 with null polarity and level.
            return type == ChromatogramTypes.XIC
                ? new Chromatogram(peaks, type, xicCenter, xicTolerance, filterConditions?.Polarity, filterConditions?.MsLevel)
                : new Chromatogram(peaks, type, null, null, filterConditions?.Polarity, filterConditions?.MsLevel);
        }
    }

    /// <summary>
    /// A chromatogram function of a measurement, such as one MRM transition.
    /// </summary>
    public class QuantAnalysis
    {
        protected AbfFunction _abfFunction;

        internal QuantAnalysis(AbfFunction abfFunction)
        {
            _abfFunction = abfFunction;
        }

        public string Description => _abfFunction.TextDescription;
        public bool IsMrmQuantAnalysis => _abfFunction.IsMrmQuantAnalysis;
        public string MsScanTypeString => _abfFunction.MsScanTypeString;
        /// <summary>
        /// A missing Q1 or Q3 reads as 0 rather than null, so it cannot be told apart from a real
        /// zero.
        /// </summary>
        public double Q1 => _abfFunction.MrmTransitionQ1 ?? 0d;
        public double Q3 => _abfFunction.MrmTransitionQ3 ?? 0d;
        /// <summary>
        /// Without a time range both bounds read 0, giving the range 0–0.
        /// </summary>
        public double RtRangeLow => _abfFunction.TimeRange?.Lo ?? 0d;
        public double RtRangeHigh => _abfFunction.TimeRange?.Hi ?? 0d;
        public string CompoundName => _abfFunction.MrmCompoundName;
        public string CompoundType => _abfFunction.MrmCompoundTypeString;
        public string CompoundIStdGroup => _abfFunction.MrmCompoundIStdGroupString;
        public string CompoundIdNos => _abfFunction.MrmCompoundIdNos;
        public double? CompoundRetentionTime => _abfFunction.MrmCompoundRetentionTime;
        public ValueRange<double> CompoundRtRange => _abfFunction.MrmCompoundRtRange;
        public double? CompoundIdentRelativeInt => _abfFunction.CompoundIdentRelativeInt;
        public double? CollisionEnergy => _abfFunction.MsCollisionEnergy;
        public int? ChannelNo => _abfFunction.MsChannelNo;
        public int? SegmentId => _abfFunction.MsSegmentNo;
        public int? EventId => _abfFunction.MsEventNo;
        public int? TransitionId => _abfFunction.MrmTransitionId;
        public int? ExperimentId => _abfFunction.MrmExperimentId;
        /// <summary>
        /// The polarity string is converted again on each read.
        /// </summary>
        public PolarityTypes Polarity => _abfFunction.MsPolarityString.GetApiPolarityFromPolarityString();

        public ChromatogramPointCollection ChromatogramPointCollection
        {
            get
            {
                var points = new ChromatogramPointCollection();
                // Each read converts every point into a fresh collection. Changing that collection
                // leaves the function untouched, and every read repeats the whole conversion.
                points.AddRange(_abfFunction.GetChromatogramOfChromatogramFunction.Select(p => new ChromatogramPoint(p)));
                return points;
            }
        }
    }

    /// <summary>
    /// The peaks of a spectrum.
    /// </summary>
    public class PeakCollection : IReadOnlyList<Peak>
    {
        private readonly List<Peak> _peaks;

        internal PeakCollection(List<SpectrumPeak> peaks)
        {
            // ToList copies the converted peaks, so later changes to the caller's list are not
            // seen here.
            _peaks = peaks.Select(p => new Peak(p)).ToList();
        }

        public int Count => _peaks.Count;
        /// <summary>
        /// An index outside 0 to Count−1 throws, as List does.
        /// </summary>
        public Peak this[int index] => _peaks[index];
        public IEnumerator<Peak> GetEnumerator() => _peaks.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Which placeholder functions RawObject.CreateEmptyAbfFile writes.
    /// </summary>
    [Flags]
    public enum QualQuantData
    {
        None = 0,
        Qual = 1,
        Quant = 2,
        /// <summary>
        /// Both equals Qual | Quant (1 | 2).
        /// </summary>
        Both = 3
    }

    public static class QualQuantDataHelper
    {
        /// <summary>
        /// The check uses bit masks, so Both also counts. For example, Both &amp; Qual = 1, which
        /// is not 0, so the result is true.
        /// </summary>
        public static bool HasQualData(QualQuantData data) => (data & QualQuantData.Qual) != 0;
        public static bool HasQuantData(QualQuantData data) => (data & QualQuantData.Quant) != 0;
    }

    public partial struct ChromatogramPoint
    {
        /// <summary>Which optional values of the point are set.</summary>
        [Flags]
        public enum ValueStatuses : byte
        {
            None = 0,
            /// <summary>
            /// These are bit flags, so ScanNumber | Base = 3 marks both values as set.
            /// </summary>
            ScanNumber = 1,
            Base = 2
        }
    }

    public static class InstrumentMakersExtension
    {
        /// <summary>The maker's name as it is written in a measurement.</summary>
        public static string ToText(this InstrumentMakers maker) => maker.ToString().Replace('_', ' ');
    }
}
