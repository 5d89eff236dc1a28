/*
 * Wraps the V2 layer's filter and measurement types in API-facing types. FilterConditions extends
 * the V2 filter class. It converts polarity and MS level between API enums and V2 enums through
 * AbfV2toAPI, and adds a factory, value equality, and two checks that tell whether two filters
 * differ only on the retention-time side or only on the m/z side. Measurement reads most of its
 * fields from the wrapped AbfMeasurement's Description on every access, but builds its qual and
 * quant analysis collections once, in its constructor. MeasurementCollection creates a fresh
 * Measurement with a 1-based index for each indexer call or enumeration step. Peak is a
 * serializable x/intensity pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenronex.Abf.V2;

namespace Zenronex.Abf.API
{
    #region FilterConditions

    public class FilterConditions : DataRetrievalFilterConditions
    {
        public FilterConditions() : base()
        {
        }

        /// <summary>
        /// Copies every filter setting from copyBase. Polarity and MsLevel are read and written
        /// through the API-enum properties below, so they pass through the AbfV2toAPI conversion in
        /// both directions.
        /// </summary>
        public FilterConditions(FilterConditions copyBase) : this()
        {
            Polarity = copyBase.Polarity;
            MsLevel = copyBase.MsLevel;
            PrecursorMz = copyBase.PrecursorMz;
            PrecursorMzTolerance = copyBase.PrecursorMzTolerance;
            RtLowerBound = copyBase.RtLowerBound;
            RtUpperBound = copyBase.RtUpperBound;
            MzLowerBound = copyBase.MzLowerBound;
            MzUpperBound = copyBase.MzUpperBound;
            IntensityLowerBound = copyBase.IntensityLowerBound;
            RelativeIntensityCutoffRatio = copyBase.RelativeIntensityCutoffRatio;
            RtRanges = copyBase.RtRanges;
            MzRanges = copyBase.MzRanges;
            RtMzRanges = copyBase.RtMzRanges;
            ScanAssociatedActionByScanDescriptor = copyBase.ScanAssociatedActionByScanDescriptor;
        }

        /// <summary>
        /// Hides the base V2 Polarity with an API-typed view over the same stored value; code
        /// holding this object as the base type still sees the V2 enum. A missing V2 value maps to
        /// null rather than to a converted default.
        /// </summary>
        public new PolarityTypes? Polarity
        {
            get
            {
                var polarisV2 = base.Polarity;

                if (polarisV2.HasValue)
                {
                    return AbfV2toAPI.GetApiPolarityFromV2Polarity(polarisV2.Value);
                }

                return null;
            }

            set
            {
                // Null is stored as null, so clearing the API value also clears the underlying V2
                // polarity.
                VdpPolarity? polarisV2 = (value.HasValue) ? AbfV2toAPI.GetV2PolarityFromApiPolarity(value.Value) : (VdpPolarity?)null ;

                base.Polarity = polarisV2;
            }
        }

        /// <summary>
        /// Same pattern as Polarity: the stored value stays a V2 VdpMsLevel, and conversion happens
        /// on every get and set.
        /// </summary>
        public new MsLevelTypes? MsLevel
        {
            get
            {
                var msLevelV2 = base.MsLevel;

                if (msLevelV2.HasValue)
                {
                    return AbfV2toAPI.GetApiMsLevelFromV2MsLevel(msLevelV2.Value);
                }

                return null;
            }

            set
            {
                VdpMsLevel? msLevelV2 = (value.HasValue) ? AbfV2toAPI.GetV2MsLevelFromApiMsLevel(value.Value) : (VdpMsLevel?)null;

                base.MsLevel = msLevelV2;
            }
        }

        /// <summary>
        /// Builds a filter from optional arguments; any argument left null leaves that property as
        /// the parameterless constructor set it. PrecursorMzTolerance cannot be set here. Numeric
        /// arguments arrive as double but are stored as float, so they are narrowed; for example
        /// 500.123456789 becomes the nearest float value.
        /// </summary>
        public static FilterConditions Factory
        (
            PolarityTypes? polarity = null,
            MsLevelTypes? msLevel = null,
            double? precursorMz = null,
            double? mzLowerBound = null,
            double? mzUpperBound = null,
            double? rtLowerBound = null,
            double? rtUpperBound = null,
            double? intensityLowerBound = null,
            double? relativeIntensityCutoffRatio = null,
            Zenronex.Abf.V2.RtMzRanges rtMzRanges = null,
            Zenronex.Abf.V2.ValueRangesCollection<double> rtRanges = null,
            Zenronex.Abf.V2.ValueRangesCollection<double> mzRanges = null,
            Action<Zenronex.Abf.V2.VdpScanDescriptor> scanAssociatedActionByScanDescriptor = null
        )
        {
            var conditions = new FilterConditions();

            if (polarity.HasValue)
            {
                conditions.Polarity = polarity;
            }

            if (msLevel.HasValue)
            {
                conditions.MsLevel = msLevel;
            }

            if (precursorMz.HasValue)
            {
                // The explicit cast narrows double? to float?, losing digits beyond float
                // precision.
                conditions.PrecursorMz = (float?)precursorMz;
            }

            if (mzLowerBound.HasValue)
            {
                conditions.MzLowerBound = (float?)mzLowerBound;
            }

            if (mzUpperBound.HasValue)
            {
                conditions.MzUpperBound = (float?)mzUpperBound;
            }

            if (rtLowerBound.HasValue)
            {
                conditions.RtLowerBound = (float?)rtLowerBound;
            }

            if (rtUpperBound.HasValue)
            {
                conditions.RtUpperBound = (float?)rtUpperBound;
            }

            if (intensityLowerBound.HasValue)
            {
                conditions.IntensityLowerBound = (float?)intensityLowerBound;
            }

            if (relativeIntensityCutoffRatio.HasValue)
            {
                conditions.RelativeIntensityCutoffRatio = (float?)relativeIntensityCutoffRatio;
            }

            // A null or empty range collection is treated as "no condition", so an empty argument
            // never replaces the property.
            if (rtMzRanges is not null && 0 < rtMzRanges.Count)
            {
                // rtMzRanges is stored as passed, while the rt and m/z range arguments below are
                // passed through the ValueRangesCollection constructor.
                conditions.RtMzRanges = rtMzRanges;
            }

            if (rtRanges is not null && 0 < rtRanges.Count)
            {
                conditions.RtRanges = new Zenronex.Abf.V2.ValueRangesCollection<double>(rtRanges);
            }

            if (mzRanges is not null && 0 < mzRanges.Count)
            {
                conditions.MzRanges = new Zenronex.Abf.V2.ValueRangesCollection<double>(mzRanges);
            }

            if (scanAssociatedActionByScanDescriptor is not null)
            {
                conditions.ScanAssociatedActionByScanDescriptor = scanAssociatedActionByScanDescriptor;
            }

            return conditions;
        }

        /// <summary>
        /// Returns true only when every non-retention-time setting matches and the retention-time
        /// side differs. A difference counts if either Rt bound differs, or if RtRanges differ; a
        /// null RtRanges on this side differs only when that side has a non-empty one. On the m/z
        /// side, null and empty MzRanges count as equal. Example: two filters equal except
        /// RtUpperBound 5 versus 6 give true. Two identical filters give false, because nothing on
        /// the Rt side differs.
        /// </summary>
        public bool IsDifferentOnlyForChromatogram(FilterConditions that)
        {
            return (
                    (this.Polarity == that.Polarity)
                    && (this.MsLevel == that.MsLevel)
                    && (this.PrecursorMz == that.PrecursorMz)
                    && (this.PrecursorMzTolerance == that.PrecursorMzTolerance)
                    && (
                            ((this.RtLowerBound != that.RtLowerBound) || (this.RtUpperBound != that.RtUpperBound))
                            || ((this.RtRanges is null) ? ((that.RtRanges is not null) && (0 < that.RtRanges.Count)) : !this.RtRanges.Equals(that.RtRanges))
                       )
                    && (this.MzLowerBound == that.MzLowerBound)
                    && (this.MzUpperBound == that.MzUpperBound)
                    && (this.IntensityLowerBound == that.IntensityLowerBound)
                    && (this.RelativeIntensityCutoffRatio == that.RelativeIntensityCutoffRatio)
                    && ((this.MzRanges is null) ? ((that.MzRanges is null) || (that.MzRanges.Count <= 0)) : this.MzRanges.Equals(that.MzRanges))
                    && (
                            (this.RtMzRanges is null)
                            ? ((that.RtMzRanges is null) || (!that.RtMzRanges.HasEffectForChromatogram))
                            : this.RtMzRanges.IsDifferentOnlyForChromatogram(that.RtMzRanges)
                       )
                   );
        }

        /// <summary>
        /// Mirror of IsDifferentOnlyForChromatogram. All retention-time settings must match and the
        /// m/z side must differ, either in a bound or in MzRanges. Null and empty RtRanges count as
        /// equal. When this RtMzRanges is null, the other must be null or have no effect for
        /// spectra; otherwise the decision is delegated to RtMzRanges.IsDifferentOnlyForSpectrum.
        /// The scan action delegates must also be equal.
        /// </summary>
        public bool IsDifferentOnlyForSpectrum(FilterConditions that)
        {
            return (
                    (this.Polarity == that.Polarity)
                    && (this.MsLevel == that.MsLevel)
                    && (this.PrecursorMz == that.PrecursorMz)
                    && (this.PrecursorMzTolerance == that.PrecursorMzTolerance)
                    && (this.RtLowerBound == that.RtLowerBound)
                    && (this.RtUpperBound == that.RtUpperBound)
                    && (
                            ((this.MzLowerBound != that.MzLowerBound) || (this.MzUpperBound != that.MzUpperBound))
                            || ((this.MzRanges is null) ? ((that.MzRanges is not null) && (0 < that.MzRanges.Count)) : !this.MzRanges.Equals(that.MzRanges))
                       )
                    && (this.IntensityLowerBound == that.IntensityLowerBound)
                    && (this.RelativeIntensityCutoffRatio == that.RelativeIntensityCutoffRatio)
                    && ((RtRanges is null) ? ((that.RtRanges is null) || (that.RtRanges.Count <= 0)) : this.RtRanges.Equals(that.RtRanges))
                    && (
                             ((this.RtMzRanges is null) && ((that.RtMzRanges is null) || (!that.RtMzRanges.HasEffectForSpectrum))) || (this.RtMzRanges?.IsDifferentOnlyForSpectrum(that.RtMzRanges) ?? false)
                       )
                    && (this.ScanAssociatedActionByScanDescriptor == that.ScanAssociatedActionByScanDescriptor)
                   );
        }

        /// <summary>
        /// Strict field-by-field equality. Unlike the IsDifferentOnly checks, a null range
        /// collection here equals only null, not an empty collection. Delegates use delegate
        /// equality, so they match only for the same target and method list.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not FilterConditions that)
            {
                return false;
            }

            return (
                    (this.Polarity == that.Polarity)
                    && (this.MsLevel == that.MsLevel)
                    && (this.PrecursorMz == that.PrecursorMz)
                    && (this.PrecursorMzTolerance == that.PrecursorMzTolerance)
                    && (this.RtLowerBound == that.RtLowerBound)
                    && (this.RtUpperBound == that.RtUpperBound)
                    && (this.MzLowerBound == that.MzLowerBound)
                    && (this.MzUpperBound == that.MzUpperBound)
                    && (this.IntensityLowerBound == that.IntensityLowerBound)
                    && (this.RelativeIntensityCutoffRatio == that.RelativeIntensityCutoffRatio)
                    && (this.RtRanges?.Equals(that.RtRanges) ?? (that.RtRanges is null))
                    && (this.MzRanges?.Equals(that.MzRanges) ?? (that.MzRanges is null))
                    && (this.RtMzRanges?.Equals(that.RtMzRanges) ?? (that.RtMzRanges is null))
                    && (this.ScanAssociatedActionByScanDescriptor == that.ScanAssociatedActionByScanDescriptor)
                  );
        }

        /// <summary>
        /// XORs the member hashes, with null members contributing 0. Equal filters produce equal
        /// values because the same members are used as in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (
                    (Polarity?.GetHashCode() ?? 0)
                    ^ (MsLevel?.GetHashCode() ?? 0)
                    ^ (PrecursorMz?.GetHashCode() ?? 0)
                    ^ PrecursorMzTolerance.GetHashCode()
                    ^ (RtLowerBound?.GetHashCode() ?? 0)
                    ^ (RtUpperBound?.GetHashCode() ?? 0)
                    ^ (MzLowerBound?.GetHashCode() ?? 0)
                    ^ (MzUpperBound?.GetHashCode() ?? 0)
                    ^ (IntensityLowerBound?.GetHashCode() ?? 0)
                    ^ (RelativeIntensityCutoffRatio?.GetHashCode() ?? 0)
                    ^ (RtRanges?.GetHashCode() ?? 0)
                    ^ (MzRanges?.GetHashCode() ?? 0)
                    ^ (RtMzRanges?.GetHashCode() ?? 0)
                    ^ (ScanAssociatedActionByScanDescriptor?.GetHashCode() ?? 0)
                   );
        }

        /// <summary>
        /// Builds a one-line summary of only the conditions that are set, plus range collections on
        /// their own lines. The first break is a literal CRLF, while the range lines use
        /// Environment.NewLine. Example: RtLowerBound 1.5 with no upper bound prints "Rt=1.5- ".
        /// The absolute intensity cutoff takes precedence: when both it and the relative ratio are
        /// set, only IntensityCutoffLower is printed. The scan action is never printed.
        /// </summary>
        public override string ToString()
        {
            // HasNoEffectiveCondition is defined on the base class; when it holds, none of the
            // individual settings are listed.
            if (HasNoEffectiveCondition)
            {
                return "NO effective retrieving condition";
            }

            return string.Concat
            (
                "Specified as:\r\n    ",
                (Polarity.HasValue ? $"{Polarity} " : string.Empty),
                (MsLevel.HasValue     ? $"{MsLevel} " : string.Empty),
                (PrecursorMz.HasValue ? $"Precursor_m/z={PrecursorMz}+-{PrecursorMzTolerance} " : string.Empty),
                ((RtLowerBound.HasValue || RtUpperBound.HasValue) ? $"Rt={RtLowerBound}-{RtUpperBound} " : string.Empty),
                ( ((RtMzRanges is not null) && (0 < RtMzRanges.Count)) ? ($"{Environment.NewLine}{RtMzRanges}") : string.Empty ),
                ( ((RtRanges is not null) && (0 < RtRanges.Count)) ? ($"{Environment.NewLine}Rt ranges={RtRanges}") : string.Empty ),
                ((MzLowerBound.HasValue || MzUpperBound.HasValue) ? $"m/z={MzLowerBound}-{MzUpperBound} " : string.Empty),
                ( ((MzRanges is not null) && (0 < MzRanges.Count)) ? ($"{Environment.NewLine}m/z ranges {MzRanges}") : string.Empty ),
                (
                    IntensityLowerBound.HasValue       ? $"IntensityCutoffLower={IntensityLowerBound} "
                    : RelativeIntensityCutoffRatio.HasValue ? $"RelativeIntensityCutoff={RelativeIntensityCutoffRatio} "
                    : string.Empty
                )
            );
        }
    }
    #endregion // FilterConditions

    #region data structures storing information whole of a measurement

    /// <summary>
    /// Read-only API view of one measurement. Its string properties forward to the wrapped
    /// AbfMeasurement's Description on each read, so they reflect whatever that object currently
    /// holds.
    /// </summary>
    public class Measurement
    {
        #region Protected field members

        /// <summary>
        /// The wrapped V2 measurement that all forwarding properties read from; it is exposed to
        /// derived and internal code through abfMeasurement.
        /// </summary>
        protected AbfMeasurement              _abfMeasurement;
        protected QualAnalysisCollection _qualAnalysisCollection;
        protected QuantAnalysisCollection _quantAnalysisCollection;
        #endregion // Protected field members

        #region fields to store results of parsing properties

        /// <summary>
        /// 1-based position of this measurement in its MeasurementCollection, assigned by the
        /// collection when it builds the instance.
        /// </summary>
        private int                           _indexNumber;
        /// <summary>
        /// Cache for InstrumentMakerRegulated; null means not yet computed.
        /// </summary>
        private InstrumentMakers?             _instrumentMakerRegulated;
        #endregion // fields

        /// <summary>
        /// The analysis collections are built here, once per Measurement instance, from the
        /// measurement's functions and its loaded analyses. Later reads of QualAnalysisCollection
        /// and QuantAnalysisCollection therefore return the same objects.
        /// </summary>
        internal Measurement(AbfMeasurement abfMeasurement, int indexNumber)
        {
            _abfMeasurement = abfMeasurement;

            _qualAnalysisCollection = new QualAnalysisCollection(abfMeasurement.Functions, abfMeasurement.GetQualAnalysesLoaded());
            _quantAnalysisCollection = new QuantAnalysisCollection(abfMeasurement.Functions, abfMeasurement.GetQuantAnalysesLoaded());

            IndexNumber = indexNumber;
        }

        protected internal AbfMeasurement abfMeasurement
        {
            get
            {
                return _abfMeasurement;
            }
        }

        public string                        AcquisitionMethod => _abfMeasurement.Description.AcquisitionMethod;
        public string                           ProcessMethod  => _abfMeasurement.Description.ProcessMethod;
        public string                        OriginalFileName  => _abfMeasurement.Description.OriginalFileName;
        public string                              SampleName  => _abfMeasurement.Description.SampleName;
        public string                                SampleId  => _abfMeasurement.Description.SampleId;

        /// <summary>
        /// Marked NotSupported; it always returns null regardless of the data.
        /// </summary>
        [NotSupported]
        public bool?                              IsStandard => null;

        [NotSupported]
        public bool?                         IsQualityControled => null;

        public string                           InstrumentName  => _abfMeasurement.Description.InstrumentName;
        public string                          InstrumentMaker  => _abfMeasurement.Description.InstrumentMaker;
        public string                        MeasurementDate => _abfMeasurement.Description.MeasurementAnyDate;
        public DateTime?                MeasurementDateTime => _abfMeasurement.Description.MeasurementDateTimeLocal;
        public string                     MeasurementOperator => _abfMeasurement.Description.MeasurementAnyOperator;

        /// <summary>
        /// Marked NotSupported; it always reports PolarityTypes.NA and does not inspect the scans.
        /// </summary>
        [NotSupported]
        public PolarityTypes              MeasurementPolarity => PolarityTypes.NA;

        public string                              PlateCode  => _abfMeasurement.Description.PlateCode;
        public string                          PlatePosition  => _abfMeasurement.Description.PlatePosition;
        public string                              RackCode  => _abfMeasurement.Description.RackCode;
        public string                          RackPosition  => _abfMeasurement.Description.RackPosition;
        public string                           VialPosition  => _abfMeasurement.Description.VialPosition;
        public QualAnalysisCollection        QualAnalysisCollection => _qualAnalysisCollection;
        public QuantAnalysisCollection        QuantAnalysisCollection => _quantAnalysisCollection;
        public string                           DilutionFactor  => _abfMeasurement.Description.DilutionFactor;
        public string                          InjectionVolume  => _abfMeasurement.Description.InjectionVolume;
        public string                            SampleComment  => _abfMeasurement.Description.SampleComment;
        public string                               SampleType  => _abfMeasurement.Description.SampleType;
        public string                                BatchName  => _abfMeasurement.Description.BatchName;
        public string                      InstrumentIdentifier  => _abfMeasurement.Description.InstrumentIdentifier;
        public string                           SoftwareVersion  => _abfMeasurement.Description.SoftwareVersion;
        public string                                  BarCode  => _abfMeasurement.Description.BarCode;
        public IDictionary<string, string>     CustomFieldsDict  => _abfMeasurement.Description.CustomFieldsDict;
        public string                                 TrayName  => _abfMeasurement.TrayName;

        public int                                  IndexNumber
        {
            get
            {
                return _indexNumber;
            }

            protected set
            {
                _indexNumber = value;
            }
        }

        /// <summary>
        /// Maps the free-text InstrumentMaker to the enum on first access and caches the result. A
        /// null maker string yields default(InstrumentMakers), which is cached too, so the mapping
        /// runs at most once per instance.
        /// </summary>
        public InstrumentMakers               InstrumentMakerRegulated
        {
            get
            {
                if (!_instrumentMakerRegulated.HasValue)
                {
                    _instrumentMakerRegulated = InstrumentMaker?.MakerStringToRegulated() ?? default(InstrumentMakers);
                }
                return _instrumentMakerRegulated.Value;
            }
        }

        /// <summary>
        /// True when at least one qualitative analysis was loaded into the collection built by the
        /// constructor.
        /// </summary>
        public bool                           HasQualAnalysis
        {
            get
            {
                return ((0 < QualAnalysisCollection.Count));
            }
        }

        public bool                           HasQuantAnalysis
        {
            get
            {
                return ((0 < QuantAnalysisCollection.Count));
            }
        }

    }

    /// <summary>
    /// Exposes the V2 measurements as API Measurements without caching them. Every indexer call and
    /// every enumeration step constructs a new Measurement, which rebuilds its analysis
    /// collections, so reading [0] twice yields two distinct objects.
    /// </summary>
    public class MeasurementCollection : IEnumerable<Measurement>
    {
        #region Protected field members

        protected AbfMeasurementsCollection _abfMeasurementCollection;
        #endregion // Protected field members

        internal MeasurementCollection(AbfMeasurementsCollection abfMeasurementCollection)
        {
            _abfMeasurementCollection = abfMeasurementCollection;
        }

        public int Count => _abfMeasurementCollection.Count;
        /// <summary>
        /// n is zero-based, while the created Measurement gets IndexNumber n + 1; for example, [0]
        /// has IndexNumber 1. The range check runs before the V2 collection is touched, so an
        /// out-of-range n throws ArgumentOutOfRangeException.
        /// </summary>
        public Measurement this[int n]
        {
            get
            {
                if ((n < 0) || (_abfMeasurementCollection.Count <= n))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                return new Measurement(_abfMeasurementCollection[n], n + 1);
            }
        }

        /// <summary>
        /// Count is re-read on each loop test, and each yielded Measurement gets the 1-based index
        /// i + 1, matching the indexer.
        /// </summary>
        public IEnumerator<Measurement> GetEnumerator()
        {
            for (int i = 0; i < _abfMeasurementCollection.Count; ++i)
            {
                yield return new Measurement(_abfMeasurementCollection[i], i + 1);
            }
            yield break;
        }
        /// <summary>
        /// Non-generic enumerator with the same 1-based numbering and the same fresh Measurement
        /// per step.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < _abfMeasurementCollection.Count; ++i)
            {
                yield return (object)new Measurement(_abfMeasurementCollection[i], i + 1);
            }
            yield break;
        }

        /// <summary>
        /// Constant flags; the collection offers no way to add or remove measurements.
        /// </summary>
        public bool IsReadOnly => true;
        public bool IsSynchronized => false;
    }
    #endregion // data structures storing information whole of a measurement

    #region Peak DataContract

    /// <summary>
    /// Mutable value type holding one spectrum point. DataMember sits on the properties, so a
    /// DataContract serializer reads and writes through the getters and setters.
    /// </summary>
    [DataContract]
    public struct Peak : IPeakData
    {
        private float          _x;
        private float          _intensity;

        /// <summary>
        /// Chaining to this() zero-initializes the fields before the property setters run, which a
        /// struct constructor needs before it can call instance members.
        /// </summary>
        public Peak(float x, float intensity) : this()
        {
            X                   = x;
            Intensity           = intensity;
        }

        /// <summary>
        /// Converts a V2 SpectrumPeak by copying its X and Intensity into a new API Peak.
        /// </summary>
        internal Peak(SpectrumPeak data) : this(data.X, data.Intensity)
        { }

        [DataMember]
        public float X
        {
            // The readonly getter lets the property be read on readonly Peak instances without a
            // defensive copy of the struct.
            readonly get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        [DataMember]
        public float Intensity
        {
            readonly get
            {
                return _intensity;
            }
            set
            {
                _intensity = value;
            }
        }

        public  override string ToString()
        {
            // Example: new Peak(100.5f, 2000f) prints "Intensity=2000 at X=100.5".
            return $"Intensity={Intensity} at {nameof(X)}={X}";
        }
    }

    #endregion // Peak DataContract

}
