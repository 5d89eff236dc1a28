
/*
 * Writes a scanned-spectra function in three calls, so scans can be written one at a time. Start
 * registers the block in the index section, writes the begin symbol and descriptor, and opens the
 * scan series; Each writes one scan per call; Complete closes the series and the function block.
 * The calls must come in that order. Descriptor properties must be set before Start, because that
 * is where the descriptor is written.
 */
namespace Zenronex.Abf.V2
{
    public class VdpFunctionForSpectraSeparateWriter : VdpFunctionWriter
    {
        public VdpFunctionForSpectraSeparateWriter(
            int functionNumber, VdpFunctionTypes functionType, ValueRange<double> timeRange,
            VdpMeasurementWriter parentMeasurementWriter)
        {
            _functionDescriptor = new VdpFunctionDescriptorWriter(
                functionNumber, functionType, timeRange, true, false);

            _scanSpectra = new System.Collections.Generic.List<VdpScan>();

            _parentMeasurementWriter = parentMeasurementWriter;
            if (parentMeasurementWriter is not null)
            {
                _functionIndicesSection = parentMeasurementWriter.functionIndices;
            }
        }

        /// <summary>
        /// This method is added to support a function which has huge scan number.
        /// Scan spectra should be written to a file one by one.
        /// </summary>
        /// <param name="fileWriter"></param>

        public void WriteFuctionForSpectraStart(VersatileDataFileWriter fileWriter)
        {

            if (_functionIndicesSection is not null)
            {
                ((VdxFunctionIndicesSectionWriter)_functionIndicesSection).AddFunctionForScannedSpectra(
                    fileWriter.Position, (VdpFunctionDescriptorWriter)_functionDescriptor);
            }

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock);

            ((VdpFunctionDescriptorWriter)_functionDescriptor).WriteDescription(fileWriter);

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanSeriesBlock);

            // Resetting here makes scan numbers start at 1 in each block, even if the same writer
            // is started again.
            _scanNumber = 0; // 2023/11/30
        }

        private uint _scanNumber;

        /// <summary>
        /// Writes one scan with the next scan number.
        /// <see cref="WriteFuctionForSpectraStart(VersatileDataFileWriter)"/> must have been called before.
        /// </summary>
        /// <param name="fileWriter"></param>
        /// <param name="scanDataProvider"></param>
        public void WriteFunctionForSpectraEach(
            VersatileDataFileWriter fileWriter,
            IScanDataProvider scanDataProvider)
        {
            var inputScanDataProvider = scanDataProvider;
            // Pre-increment means the first scan after Start gets number 1, the second gets 2, and
            // so on.
            var scanWriter = new VdpScanWriter(inputScanDataProvider, ++_scanNumber);
            if(_functionIndicesSection is not null)
            {
                // With an index section, its scan and spectrum indices are passed to WriteScan.
                // Without one, as when the parent was null at construction, nulls are passed
                // instead.
                scanWriter.WriteScan(fileWriter, _functionIndicesSection.ScanIndex.TestNotNull(), _functionIndicesSection.SpectrumIndex.TestNotNull());
            }
            else
            {
                scanWriter.WriteScan(fileWriter, null, null);
            }            
        }

        public void WriteFunctionForSpectraComplete(VersatileDataFileWriter fileWriter)
        {
            // Both end symbols are needed: the first ends the scan series the reader loops over,
            // and the second is the function-block end the reader expects after that loop.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanSeriesBlock);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionBlock);
            fileWriter.WriteBufferAndClear();
        }
    }
}
