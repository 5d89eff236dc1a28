/*
 * Writes one function whose data is a chromatogram rather than a scan series. A constructor builds
 * the descriptor, marked as not a scanned-spectra function, and a chromatogram writer, either from
 * arguments or by copying a function that was read. The MRM properties forward to that descriptor.
 * WriteFunctionForChromatogram registers the block's file position in the parent measurement's
 * function index section when there is one, then writes the begin symbol, the descriptor, the
 * chromatogram marker, the chromatogram and the end symbol. When the function has a chromatogram,
 * VdpFunctionReader expects exactly this marker after the descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    public class VdpFunctionForChromatogramWriter : VdpFunctionWriter
    {
        /// <summary>
        /// isMRM becomes the descriptor's MRM-quant flag, and the scanned-spectra flag is false
        /// here. A null parent is allowed; it leaves the index section unset, so writing then adds
        /// no index entry.
        /// </summary>
        public VdpFunctionForChromatogramWriter(
            int functionNumber, VdpFunctionTypes functionType, ValueRange<double> timeRange,
            bool isMRM, IEnumerable<ChromatogramPeak> chromatoPeaks, VdpMeasurementWriter parentMeasurementWriter)
        {
            _functionDescriptor = new VdpFunctionDescriptorWriter(
                functionNumber, functionType, timeRange, false, isMRM);

            // A null or empty peak list is replaced by two zero-intensity peaks at the ends of the
            // time range, so the chromatogram writer never receives an empty list. For a range of
            // 1.5 to 4.0 the peaks are (1.5, 0) and (4.0, 0), with the times narrowed to float.
            if (chromatoPeaks == null || (chromatoPeaks.Count() == 0))
            {
                chromatoPeaks = new List<ChromatogramPeak>()
                {
                    new ChromatogramPeak((float)timeRange.Lo, 0f),
                    new ChromatogramPeak((float)timeRange.Hi, 0f)
                };
            }
            _chromatogram = new VdpChromatogramWriter(chromatoPeaks);
            _parentMeasurementWriter = parentMeasurementWriter;
            if (parentMeasurementWriter is not null) 
            { 
                _functionIndicesSection = parentMeasurementWriter.functionIndices;
            }
        }

        /// <summary>
        /// Copies the descriptor and chromatogram from a function that was already read, and throws
        /// VersatileDataPackDataException when the source has no chromatogram. Unlike the other
        /// constructor, this one reads the parent's index section directly, so the parent must not
        /// be null.
        /// </summary>
        public VdpFunctionForChromatogramWriter(VdpFunctionReader copySourceReader, VdpMeasurementWriter parentMeasurementWriter)
        {
            if (!copySourceReader.HasChromatogram)
            {
                throw new VersatileDataPackDataException("Source function doesn't have a chromatogram.");
            }
            _functionDescriptor = new VdpFunctionDescriptorWriter(
                copySourceReader.FunctionDescriptor);
            _chromatogram = new VdpChromatogramWriter(copySourceReader.Chromatogram);
            _parentMeasurementWriter = parentMeasurementWriter;
            _functionIndicesSection = parentMeasurementWriter.functionIndices;
        }

        /// <summary>
        /// Setters cast the descriptor to VdpFunctionDescriptorWriter, which both constructors
        /// create. Values take effect only if set before WriteFunctionForChromatogram writes the
        /// descriptor.
        /// </summary>
        public double? MrmTransitionQ1
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmTransitionQ1 = value; }
            get { return _functionDescriptor.MrmTransitionQ1; }
        }

        public double? MrmTransitionQ3
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmTransitionQ3 = value; }
            get { return _functionDescriptor.MrmTransitionQ3; }
        }

        public double? MrmTransitionStartTime
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmTransitionStartTime = value; }
            get { return _functionDescriptor.MrmTransitionStartTime; }
        }

        public string MrmCompoundName
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundName = value; }
            get { return _functionDescriptor.MrmCompoundName; }
        }

        public string MrmCompoundTypeString
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundTypeString = value; }
            get { return _functionDescriptor.MrmCompoundTypeString; }
        }

        public string MrmCompoundIStdGroupString
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundIStdGroupString = value; }
            get { return _functionDescriptor.MrmCompoundIStdGroupString; }
        }

        public double? MrmCompoundRetentionTime
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundRetentionTime = value; }
            get { return _functionDescriptor.MrmCompoundRetentionTime; }
        }

        public int? MrmTransitionId
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmTransitionId = value; }
            get { return _functionDescriptor.MrmTransitionId; }
        }
        public int? MrmExperimentId
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmExperimentId = value; }
            get { return _functionDescriptor.MrmExperimentId; }
        }

        /// <summary>
        /// addded on 2024/1/5
        /// </summary>
        public ValueRange<double> MrmCompoundRtRange
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundRtRange = value; }
            get { return _functionDescriptor.MrmCompoundRtRange; }
        }

        public void WriteFunctionForChromatogram(VersatileDataFileWriter fileWriter)
        {
            // The position is taken before the begin symbol is packed, so the index entry refers
            // to where this block starts.
            if(_functionIndicesSection is not null)
            {
                ((VdxFunctionIndicesSectionWriter)_functionIndicesSection).AddFunctionForChromatogram(
                    fileWriter.Position, (VdpFunctionDescriptorWriter)_functionDescriptor);
            }

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock);

            ((VdpFunctionDescriptorWriter)_functionDescriptor).WriteDescription(fileWriter);

            // The reader expects this symbol when the descriptor says a chromatogram follows, so
            // leaving it out would stop the block from being read back.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.FunctionContainsChromatogramInsteadOfScanSpectra);

            ((VdpChromatogramWriter)_chromatogram).WriteChromatogram(fileWriter);

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionBlock);

            // Flushes whatever is still buffered from this block, including both end symbols.
            fileWriter.WriteBufferAndClear();
        }
    }
}
