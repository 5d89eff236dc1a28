/*
 * Holds the descriptive fields of one function and packs them into the data pack as a descriptor
 * block. The constructor fixes the five header fields and leaves every optional field unset, and
 * the properties fill optional fields afterwards. WriteDescription then emits a begin symbol, the
 * untagged header, one symbol-and-value pair for each optional field that is set, and an end
 * symbol, and flushes the buffer. The function writers in this document each own one instance,
 * forward their property setters to it and call WriteDescription inside their function block, so a
 * value set after that call never reaches the file.
 */
using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// This class manages to write information of a function.
    /// </summary>

    public class VdpFunctionDescriptorWriter : VdpFunctionDescriptor
    {
        /// <summary>
        /// The five arguments become the header that WriteDescription always writes. Every optional
        /// field starts as null and the compound identification type starts as NA, so a new
        /// descriptor writes only the begin symbol, the header and the end symbol.
        /// </summary>
        public VdpFunctionDescriptorWriter(
            int functionNumber, VdpFunctionTypes functionType, ValueRange<double> timeRange,
            bool isScannedSpectraFunction, bool isMrmQuantAnalysis)
        {
            // Header fields are written unconditionally and in this order, right after the begin
            // symbol.
            _functionNumber = functionNumber;
            _functionType = functionType;
            _timeRange = timeRange;
            _isScannedSpectraFunction = isScannedSpectraFunction;
            _isMrmQuantAnalysis = isMrmQuantAnalysis;
            // Null here means "not written": WriteDescription skips a string that is null or empty
            // and a nullable value that has no value.
            _msScanTypeString = null;
            _msScanModeString = null;
            _msPolarityString = null;
            _mrmTransitionQ1 = null;
            _mrmTransitionQ3 = null;
            _mrmTransitionStartTime = null;
            _mrmCompoundName = null;
            _mrmCompoundTypeString = null;
            _mrmCompoundIStdGroupString = null;
            _mrmCompoundRetentionTime = null;
            _msSegmentString = null;
            _msEventString = null;
            _msSegmentNo = null;
            _msEventNo = null;
            _timeSegmentNo = null;
            _scanSegmentNo = null;
            _msmsAcquisitionType = null;
            _isAnalyteForQuantAnalysis = null;
            _mrmTransitionId = null;
            _mrmExperimentId = null;
            _msChannelNo = null;
            _msCollisionEnergy = null;
            _description = null;
            _mrmCompoundIdNos = null;
            _mrmCompoundRtRange = null;
            // NA stands in for null on this field because the enum is not nullable;
            // WriteDescription writes the field only when it differs from NA.
            _compoundIdentificationType = VdpCompoundIdentificationTypes.NA;
            _compoundIdentRelativeInt = null;
            _calibrationCompoundConcentration = null;
        }

        /// <summary>
        /// Takes every value, header and optional alike, from an existing descriptor through
        /// CopyAllValuesFrom. The chromatogram copy constructor and the whole-scans writer use this
        /// to build a writable descriptor from one they are given.
        /// </summary>
        public VdpFunctionDescriptorWriter(VdpFunctionDescriptor copyBase)
        {
            CopyAllValuesFrom(copyBase);
        }

        // properties

        public string MsScanTypeString
        {
            // An empty string is treated the same as null when written, so setting "" drops the
            // field from the output.
            set { _msScanTypeString = value; }
            get { return _msScanTypeString; }
        }

        public string MsScanModeString
        {
            set { _msScanModeString = value; }
            get { return _msScanModeString; }
        }

        public string MsPolarityString
        {
            set { _msPolarityString = value; }
            get { return _msPolarityString; }
        }

        /// <summary>
        /// Written as a tagged double only when it has a value; Q3 and the start time below follow
        /// the same rule.
        /// </summary>
        public double? MrmTransitionQ1
        {
            set { _mrmTransitionQ1 = value; }
            get { return _mrmTransitionQ1; }
        }

        public double? MrmTransitionQ3
        {
            set { _mrmTransitionQ3 = value; }
            get { return _mrmTransitionQ3; }
        }

        public double? MrmTransitionStartTime
        {
            set { _mrmTransitionStartTime = value; }
            get { return _mrmTransitionStartTime; }
        }

        /// <summary>
        /// This name, the compound type string and the IStd group string are packed with an
        /// explicit UTF-8 encoding. The scan type, mode, polarity, segment, event and id-number
        /// strings use the PackData overload that takes no encoding.
        /// </summary>
        public string MrmCompoundName
        {
            set { _mrmCompoundName = value; }
            get { return _mrmCompoundName; }
        }

        public string MrmCompoundTypeString
        {
            set { _mrmCompoundTypeString = value; }
            get { return _mrmCompoundTypeString; }
        }

        public string MrmCompoundIStdGroupString
        {
            set { _mrmCompoundIStdGroupString = value; }
            get { return _mrmCompoundIStdGroupString; }
        }

        public double? MrmCompoundRetentionTime
        {
            set { _mrmCompoundRetentionTime = value; }
            get { return _mrmCompoundRetentionTime; }
        }

        /// <summary>
        /// 2023/11/26 for multiple Mass Segment
        /// </summary>
        public string MsSegmentString
        {
            set { _msSegmentString = value; }
            get { return _msSegmentString; }
        }

        /// <summary>
        /// 2023/11/26 for multiple Mass Event
        /// </summary>
        public string MsEventString
        {
            set { _msEventString = value; }
            get { return _msEventString; }
        }

        /// <summary>
        /// 2023/12/1 for multiple Mass Segment
        /// </summary>
        public int? MsSegmentNo
        {
            // Held as int but written as a 16-bit integer. MsEventNo, TimeSegmentNo,
            // ScanSegmentNo, MrmTransitionId, MrmExperimentId and MsChannelNo are written the same
            // way, so values meant to round-trip should lie between -32768 and 32767.
            set { _msSegmentNo = value; }
            get { return _msSegmentNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple Mass Event
        /// </summary>
        public int? MsEventNo
        {
            set { _msEventNo = value; }
            get { return _msEventNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple time segment
        /// </summary>
        public int? TimeSegmentNo
        {
            set { _timeSegmentNo = value; }
            get { return _timeSegmentNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple scan segment
        /// </summary>
        public int? ScanSegmentNo
        {
            set { _scanSegmentNo = value; }
            get { return _scanSegmentNo; }
        }

        /// <summary>
        /// 2023/12/2 for MS/MS type
        /// </summary>
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType
        {
            // Written through a cast to VdpMsMsAcquisitionTypesBaseType, the same way FunctionType
            // and CompoundIdentificationType are written.
            set { _msmsAcquisitionType = value; }
            get { return _msmsAcquisitionType; }
        }

        /// <summary>
        /// 2023/12/2 for MS/MS type
        /// </summary>
        public bool? IsAnalyteForQuantAnalysis
        {
            // Nullable so that false and unset differ: false is written as a tagged value, while
            // null is not written at all.
            set { _isAnalyteForQuantAnalysis = value; }
            get { return _isAnalyteForQuantAnalysis; }
        }

        public int? MrmTransitionId
        {
            set { _mrmTransitionId = value; }
            get { return _mrmTransitionId; }
        }

        /// <summary>
        /// 2024/1/21 
        /// </summary>
        public int? MrmExperimentId
        {
            set { _mrmExperimentId = value; }
            get { return _mrmExperimentId; }
        }

        /// <summary>
        /// 2023/12/4  for SWATH ch.No
        /// </summary>
        public int? MsChannelNo
        {
            set { _msChannelNo = value; }
            get { return _msChannelNo; }
        }

        /// <summary>
        /// 2023/12/4  for SWATH CE
        /// </summary>
        public double? MsCollisionEnergy
        {
            set { _msCollisionEnergy = value; }
            get { return _msCollisionEnergy; }
        }

        /// <summary>
        /// 2023/12/13
        /// </summary>
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        /// <summary>
        /// addded on 2024/1/5
        /// </summary>
        public string MrmCompoundIdNos
        {
            set { _mrmCompoundIdNos = value; }
            get { return _mrmCompoundIdNos; }
        }

        /// <summary>
        /// addded on 2024/1/5
        /// </summary>
        public ValueRange<double> MrmCompoundRtRange
        {
            set { _mrmCompoundRtRange = value; }
            get { return _mrmCompoundRtRange; }
        }
        
        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public VdpCompoundIdentificationTypes CompoundIdentificationType
        {
            // Setting NA removes the field from the output.
            set { _compoundIdentificationType = value; }
            get { return _compoundIdentificationType; }
        }

        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public double? CompoundIdentRelativeInt
        {
            set { _compoundIdentRelativeInt = value; }
            get { return _compoundIdentRelativeInt; }
        }

        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public double? CalibrationCompoundConcentration
        {
            set { _calibrationCompoundConcentration = value; }
            get { return _calibrationCompoundConcentration; }
        }

        // methods
        public void WriteDescription(VersatileDataFileWriter fileWriter)
        {
            // The begin symbol and the six header items after it carry no tags, so their position
            // alone identifies them. The order here is therefore part of the format and must match
            // the order in which the descriptor is read back.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionDescriptor);
            fileWriter.VDP.PackData(FunctionNumber);
            fileWriter.VDP.PackData((VdpFunctionTypeBaseType)FunctionType);
            fileWriter.VDP.PackData(TimeRange.Min);
            fileWriter.VDP.PackData(TimeRange.Max);
            fileWriter.VDP.PackData(IsScannedSpectraFunction);
            fileWriter.VDP.PackData(IsMrmQuantAnalysis);

            // From here on every field is optional and introduced by its own special symbol, so
            // absent fields take no space. For example, with only MsPolarityString set, the block
            // is: begin symbol, six header items, the MsPolarityString symbol, the string, end
            // symbol.
            if (!string.IsNullOrEmpty(MsScanTypeString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsScanTypeString);
                fileWriter.VDP.PackData(MsScanTypeString);
            }
            if (!string.IsNullOrEmpty(MsScanModeString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsScanModeString);
                fileWriter.VDP.PackData(MsScanModeString);
            }
            if (!string.IsNullOrEmpty(MsPolarityString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsPolarityString);
                fileWriter.VDP.PackData(MsPolarityString);
            }

            if (MrmTransitionQ1.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmTransitionQ1);
                fileWriter.VDP.PackData(MrmTransitionQ1.Value);
            }
            if (MrmTransitionQ3.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmTransitionQ3);
                fileWriter.VDP.PackData(MrmTransitionQ3.Value);
            }
            if (MrmTransitionStartTime.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmTransitionStartTime);
                fileWriter.VDP.PackData(MrmTransitionStartTime.Value);
            }
            if (!string.IsNullOrEmpty(MrmCompoundName))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundName);
                fileWriter.VDP.PackData(MrmCompoundName, System.Text.Encoding.UTF8);
            }
            if (!string.IsNullOrEmpty(MrmCompoundTypeString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundType);
                fileWriter.VDP.PackData(MrmCompoundTypeString, System.Text.Encoding.UTF8);
            }
            if (!string.IsNullOrEmpty(MrmCompoundIStdGroupString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundIstdGroup);
                fileWriter.VDP.PackData(MrmCompoundIStdGroupString, System.Text.Encoding.UTF8);
            }
            if (MrmCompoundRetentionTime.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundRetentionTime);
                fileWriter.VDP.PackData(MrmCompoundRetentionTime.Value);
            }
            if (!string.IsNullOrEmpty(MsSegmentString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsSegmentString);
                fileWriter.VDP.PackData(MsSegmentString);
            }
            if (!string.IsNullOrEmpty(MsEventString))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsEventString);
                fileWriter.VDP.PackData(MsEventString);
            }
            if (MsSegmentNo.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsSegmentNo);
                fileWriter.VDP.PackData((Int16)MsSegmentNo.Value);
            }
            if (MsEventNo.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsEventNo);
                fileWriter.VDP.PackData((Int16)MsEventNo.Value);
            }
            if (TimeSegmentNo.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.TimeSegmentNo);
                fileWriter.VDP.PackData((Int16)TimeSegmentNo.Value);
            }
            if (ScanSegmentNo.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.ScanSegmentNo);
                fileWriter.VDP.PackData((Int16)ScanSegmentNo.Value);
            }
            if (MsMsAcquisitionType.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsMsAcquisitionType);
                fileWriter.VDP.PackData((VdpMsMsAcquisitionTypesBaseType)MsMsAcquisitionType.Value);
            }
            if (IsAnalyteForQuantAnalysis.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.IsAnalyteForQuantAnalysis);
                fileWriter.VDP.PackData(IsAnalyteForQuantAnalysis.Value);
            }
            if (MrmTransitionId.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmTransitionId);
                fileWriter.VDP.PackData((Int16)MrmTransitionId.Value);
            }
            if (MrmExperimentId.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmExperimentId);
                fileWriter.VDP.PackData((Int16)MrmExperimentId.Value);
            }
            if (MsChannelNo.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsChannelNo);
                fileWriter.VDP.PackData((Int16)MsChannelNo.Value);
            }
            if (MsCollisionEnergy.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MsCollisionEnergy);
                fileWriter.VDP.PackData(MsCollisionEnergy.Value);
            }
            if (!string.IsNullOrEmpty(Description))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.DescriptionString);
                fileWriter.VDP.PackData(Description, System.Text.Encoding.UTF8);
            }
            if (!string.IsNullOrEmpty(MrmCompoundIdNos))
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundIdNos);
                fileWriter.VDP.PackData(MrmCompoundIdNos);
            }
            // The null-conditional gives null for a null range, and "?? false" turns that into a
            // skip, so a null range and a range whose HasValue is false both write nothing. When
            // written, this field produces two symbol-value pairs, Lo then Hi, each as a double.
            if (MrmCompoundRtRange?.HasValue ?? false)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundRtRangeLo);
                fileWriter.VDP.PackData((double)MrmCompoundRtRange.Lo);
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.MrmCompoundRtRangeHi);
                fileWriter.VDP.PackData((double)MrmCompoundRtRange.Hi);
            }
            if (CompoundIdentificationType != VdpCompoundIdentificationTypes.NA)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.CompoundIdentificationType);
                fileWriter.VDP.PackData((VdpCompoundIdentificationTypesBaseType)CompoundIdentificationType);
            }
            if (CompoundIdentRelativeInt.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.CompoundIdentRelativeInt);
                fileWriter.VDP.PackData((double)CompoundIdentRelativeInt.Value);
            }
            if (CalibrationCompoundConcentration.HasValue)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.CalibrationCompoundConcentration);
                fileWriter.VDP.PackData((double)CalibrationCompoundConcentration.Value);
            }
            // The end symbol marks where the optional tagged fields stop.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionDescriptor);

            // Function writers call this in the middle of their block, so the descriptor bytes are
            // flushed before the block's later contents are packed.
            fileWriter.WriteBufferAndClear();
        }
    }
}
