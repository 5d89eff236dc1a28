/*
 * Holds the values that describe a function, and the function object that pairs such a descriptor
 * with either a chromatogram or a list of scans. The descriptor keeps every value in protected
 * fields that subclasses fill, and exposes them through read-only properties; CopyAllValuesFrom
 * carries all of them from one descriptor to another. The function consults its descriptor to
 * decide whether it has a chromatogram and whether it is a quantitative or qualitative analysis.
 */
namespace Zenronex.Abf.V2
{
    /// <summary>
    /// The descriptive values of a function (type, time range, MS and MRM settings).
    /// </summary>
    public abstract class VdpFunctionDescriptor : IVdxEntryDescriptor, IVdxValue
    {
        /// <summary>
        /// IdNumber hands this same number out as a uint.
        /// </summary>
        protected int _functionNumber;
        protected VdpFunctionTypes _functionType;
        protected ValueRange<double> _timeRange;
        /// <summary>
        /// _isScannedSpectraFunction being false is what makes VdpFunction.HasChromatogram true
        /// before any chromatogram is loaded.
        /// </summary>
        protected bool _isScannedSpectraFunction, _isMrmQuantAnalysis;
        /// <summary>
        /// These reference fields default to null until a subclass sets them.
        /// </summary>
        protected string _msScanTypeString, _msScanModeString, _msPolarityString, _mrmCompoundName, _mrmCompoundTypeString,
            _mrmCompoundIStdGroupString, _msSegmentString, _msEventString, _description, _mrmCompoundIdNos;
        /// <summary>
        /// The nullable numbers and flags below default to null, and their properties pass that on
        /// unchanged, so callers must test HasValue.
        /// </summary>
        protected double? _mrmTransitionQ1, _mrmTransitionQ3, _mrmTransitionStartTime, _mrmCompoundRetentionTime,
            _msCollisionEnergy, _compoundIdentRelativeInt, _calibrationCompoundConcentration;
        protected int? _msSegmentNo, _msEventNo, _timeSegmentNo, _scanSegmentNo, _mrmTransitionId, _mrmExperimentId, _msChannelNo;
        protected VdpMsMsAcquisitionTypes? _msmsAcquisitionType;
        protected bool? _isAnalyteForQuantAnalysis;
        protected ValueRange<double> _mrmCompoundRtRange;
        protected VdpCompoundIdentificationTypes _compoundIdentificationType;

        protected VdpFunctionDescriptor() { }

        public uint IdNumber => (uint)_functionNumber;
        public int FunctionNumber => _functionNumber;
        public VdpFunctionTypes FunctionType => _functionType;
        public ValueRange<double> TimeRange => _timeRange;
        public bool IsScannedSpectraFunction => _isScannedSpectraFunction;
        public bool IsMrmQuantAnalysis => _isMrmQuantAnalysis;
        /// <summary>
        /// Both ask the function type through its own extension methods rather than a stored flag,
        /// so they always follow _functionType.
        /// </summary>
        public bool IsMsFunction => _functionType.IsMsFunction();
        public bool IsAnalogFunction => _functionType.IsAnalogFunction();
        public string MsScanTypeString => _msScanTypeString;
        public string MsScanModeString => _msScanModeString;
        public string MsPolarityString => _msPolarityString;
        public double? MrmTransitionQ1 => _mrmTransitionQ1;
        public double? MrmTransitionQ3 => _mrmTransitionQ3;
        public double? MrmTransitionStartTime => _mrmTransitionStartTime;
        public string MrmCompoundName => _mrmCompoundName;
        public string MrmCompoundTypeString => _mrmCompoundTypeString;
        public string MrmCompoundIStdGroupString => _mrmCompoundIStdGroupString;
        public double? MrmCompoundRetentionTime => _mrmCompoundRetentionTime;
        public string MsSegmentString => _msSegmentString;
        public string MsEventString => _msEventString;
        public int? MsSegmentNo => _msSegmentNo;
        public int? MsEventNo => _msEventNo;
        public int? TimeSegmentNo => _timeSegmentNo;
        public int? ScanSegmentNo => _scanSegmentNo;
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType => _msmsAcquisitionType;
        public bool? IsAnalyteForQuantAnalysis => _isAnalyteForQuantAnalysis;
        public int? MrmTransitionId => _mrmTransitionId;
        public int? MrmExperimentId => _mrmExperimentId;
        public int? MsChannelNo => _msChannelNo;
        public double? MsCollisionEnergy => _msCollisionEnergy;
        public string Description => _description;
        public string MrmCompoundIdNos => _mrmCompoundIdNos;
        public ValueRange<double> MrmCompoundRtRange => _mrmCompoundRtRange;
        public VdpCompoundIdentificationTypes CompoundIdentificationType => _compoundIdentificationType;
        public double? CompoundIdentRelativeInt => _compoundIdentRelativeInt;
        public double? CalibrationCompoundConcentration => _calibrationCompoundConcentration;

        /// <summary>
        /// Copies every field one by one by assignment; a field added to this class must be added
        /// here too, or copies made through this method lose it.
        /// </summary>
        protected void CopyAllValuesFrom(VdpFunctionDescriptor c)
        {
            _functionNumber = c._functionNumber; _functionType = c._functionType; _timeRange = c._timeRange;
            _isScannedSpectraFunction = c._isScannedSpectraFunction; _isMrmQuantAnalysis = c._isMrmQuantAnalysis;
            _msScanTypeString = c._msScanTypeString; _msScanModeString = c._msScanModeString; _msPolarityString = c._msPolarityString;
            _mrmTransitionQ1 = c._mrmTransitionQ1; _mrmTransitionQ3 = c._mrmTransitionQ3; _mrmTransitionStartTime = c._mrmTransitionStartTime;
            _mrmCompoundName = c._mrmCompoundName; _mrmCompoundTypeString = c._mrmCompoundTypeString;
            _mrmCompoundIStdGroupString = c._mrmCompoundIStdGroupString; _mrmCompoundRetentionTime = c._mrmCompoundRetentionTime;
            _msSegmentString = c._msSegmentString; _msEventString = c._msEventString; _msSegmentNo = c._msSegmentNo; _msEventNo = c._msEventNo;
            _timeSegmentNo = c._timeSegmentNo; _scanSegmentNo = c._scanSegmentNo; _msmsAcquisitionType = c._msmsAcquisitionType;
            _isAnalyteForQuantAnalysis = c._isAnalyteForQuantAnalysis; _mrmTransitionId = c._mrmTransitionId; _mrmExperimentId = c._mrmExperimentId;
            _msChannelNo = c._msChannelNo; _msCollisionEnergy = c._msCollisionEnergy; _description = c._description;
            _mrmCompoundIdNos = c._mrmCompoundIdNos; _mrmCompoundRtRange = c._mrmCompoundRtRange;
            _compoundIdentificationType = c._compoundIdentificationType; _compoundIdentRelativeInt = c._compoundIdentRelativeInt;
            _calibrationCompoundConcentration = c._calibrationCompoundConcentration;
        }
    }

    /// <summary>
    /// A function: its descriptor with either scans of spectra or one chromatogram.
    /// </summary>
    public abstract class VdpFunction
    {
        protected VdpFunctionDescriptor _functionDescriptor;
        protected VdpChromatogram _chromatogram;
        /// <summary>
        /// Starts as an empty list, so ScanSpectra can be enumerated before any scan is added.
        /// </summary>
        protected System.Collections.Generic.List<VdpScan> _scanSpectra = new System.Collections.Generic.List<VdpScan>();
        protected VdxFunctionIndicesSection _functionIndicesSection;
        /// <summary>Set to read only the descriptor before the scans (see VdpFunctionReader.Scans).</summary>
        protected bool readFunctionDescOnly;

        protected VdpFunction() { }

        public VdpFunctionDescriptor FunctionDescriptor => _functionDescriptor;
        /// <summary>
        /// FunctionNumber, IsQuantAnalysis and IsQualAnalysis read the descriptor without a null
        /// check, so they need _functionDescriptor set; HasChromatogram alone tolerates a null
        /// descriptor.
        /// </summary>
        public int FunctionNumber => _functionDescriptor.FunctionNumber;
        /// <summary>
        /// True once a chromatogram is held, or when the descriptor says the function has no
        /// scanned spectra; with no descriptor and no chromatogram it is false.
        /// </summary>
        public bool HasChromatogram => _chromatogram != null || (_functionDescriptor != null && !_functionDescriptor.IsScannedSpectraFunction);
        public VdpChromatogram Chromatogram => _chromatogram;
        public System.Collections.Generic.List<VdpScan> ScanSpectra => _scanSpectra;
        /// <summary>
        /// The two are exact opposites, both taken from IsMrmQuantAnalysis.
        /// </summary>
        public bool IsQuantAnalysis => _functionDescriptor.IsMrmQuantAnalysis;
        public bool IsQualAnalysis => !_functionDescriptor.IsMrmQuantAnalysis;
    }
}
