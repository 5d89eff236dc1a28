/*
 * Writes a scanned-spectra function in a single call from a sequence of scans supplied at
 * construction. WriteFunctionForSpectra registers the block in the parent's function index section
 * when one exists, writes the begin symbol and descriptor, and opens the scan series. It then
 * writes each scan with a VdpScanWriter numbered from 1, writes the two end symbols and flushes.
 * The sequence is enumerated only during that call, so a lazily produced sequence is consumed
 * then.
 */
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    public class VdpFunctionForSpectraWholeWriter : VdpFunctionWriter
    {
        /// <summary>
        /// Enumerated once per WriteFunctionForSpectra call; a sequence that can be enumerated only
        /// once supports a single write.
        /// </summary>
        protected IEnumerable<IScanDataProvider> scanSeriesProvider;


        public VdpFunctionForSpectraWholeWriter(
            int functionNumber, VdpFunctionTypes functionType, ValueRange<double> timeRange,
            IEnumerable<IScanDataProvider> scanSeries, VdpMeasurementWriter parentMeasurementWriter)
        {
            _functionDescriptor = new VdpFunctionDescriptorWriter(
                functionNumber, functionType, timeRange, true, false);

            scanSeriesProvider = scanSeries;

            _scanSpectra = new List<VdpScan>();

            _parentMeasurementWriter = parentMeasurementWriter;
            if (parentMeasurementWriter is not null)
            {
                _functionIndicesSection = parentMeasurementWriter.functionIndices;
            }
        }

        /// <summary>
        /// 2024/1/5 added for MrmCompound data handling.
        /// </summary>
        /// <param name="sourceFunctionDescriptor"></param>
        /// <param name="wholeScansEnumerator"></param>
        /// <param name="parentMeasurementWriter"></param>
        public VdpFunctionForSpectraWholeWriter(
            VdpFunctionDescriptor sourceFunctionDescriptor,
            IEnumerable<VdpScan> wholeScansEnumerator, VdpMeasurementWriter parentMeasurementWriter)
        {
            // Copies all descriptor values, including its flags, from the source. The
            // scanned-spectra flag is therefore whatever the source carries, not the fixed true
            // used by the other constructor.
            _functionDescriptor = new VdpFunctionDescriptorWriter(sourceFunctionDescriptor);

            // The VdpScan sequence is stored in the IScanDataProvider sequence field, so each
            // VdpScan reaches VdpScanWriter as a scan data provider.
            scanSeriesProvider = wholeScansEnumerator;

            _scanSpectra = new List<VdpScan>();

            _parentMeasurementWriter = parentMeasurementWriter;
            // This constructor reads the parent's index section without a null check, so a parent
            // is required here.
            _functionIndicesSection = parentMeasurementWriter.functionIndices;
        }

        public void WriteFunctionForSpectra(VersatileDataFileWriter fileWriter)
        {
            if(_functionIndicesSection is not null)
            {
                ((VdxFunctionIndicesSectionWriter)_functionIndicesSection).AddFunctionForScannedSpectra(
                    fileWriter.Position, (VdpFunctionDescriptorWriter)_functionDescriptor);
            }

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock);

            ((VdpFunctionDescriptorWriter)_functionDescriptor).WriteDescription(fileWriter);

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanSeriesBlock);

            // The counter is local and starts at 0 on every call, so the first scan of each write
            // is numbered 1. An empty sequence still writes an empty scan series between its begin
            // and end symbols.
            uint sn = 0;
            foreach (var scanData in scanSeriesProvider)
            {
                VdpScanWriter writer = new VdpScanWriter(scanData, ++sn);
                if (_functionIndicesSection is not null)
                {
                    writer.WriteScan(fileWriter, _functionIndicesSection.ScanIndex.TestNotNull(), _functionIndicesSection.SpectrumIndex.TestNotNull());
                }
                else
                {
                    writer.WriteScan(fileWriter, null, null);
                }
            }

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanSeriesBlock);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionBlock);

            fileWriter.WriteBufferAndClear();
        }
    }
}
