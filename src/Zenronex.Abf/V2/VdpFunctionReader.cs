/*
 * Reads one function block: the descriptor, then either a chromatogram or a series of scans.
 * ReadFunctionToGetScanEnumerator is an iterator, so nothing is read from the file until the
 * caller starts enumerating it, and each scan is read only as the caller advances. ReadFunction
 * drives that iterator to the end and keeps every scan in _scanSpectra. The descriptor reader and
 * the chromatogram and scan readers created here all share this object's pack reader.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// This class manages to read in a common block for functions.
    /// </summary>

    public partial class VdpFunctionReader : VdpFunction
    {
        // members

        protected VersatileDataFileReader fileReader;
        protected VersatileDataPack versatileDataPackReader;

        // constructors

        public VdpFunctionReader(VersatileDataFileReader fileReader,
            VersatileDataPack versatileDataPackReader = null)
        {
            this.fileReader = fileReader;

            // When the caller passes no pack reader, one is made over the same file reader.
            if (versatileDataPackReader is null)
            {
                versatileDataPackReader = new VersatileDataPack(this.fileReader);
            }
            this.versatileDataPackReader = versatileDataPackReader;

            _functionDescriptor = new VdpFunctionDescriptorReader(this.fileReader, this.versatileDataPackReader);
        }

        // methods

        public void ReadFunction(bool hasAlreadyReadBeginOfFunctionBlock = false)
        {
            foreach (var scanSpecData in ReadFunctionToGetScanEnumerator(hasAlreadyReadBeginOfFunctionBlock))
            {
                _scanSpectra.Add(scanSpecData);
            }
        }

        public IEnumerable<VdpScan> ReadFunctionToGetScanEnumerator(bool hasAlreadyReadBeginOfFunctionBlock = false)
        {
            // Callers that have already consumed the begin symbol pass true, so the symbol is not
            // expected a second time.
            if (!hasAlreadyReadBeginOfFunctionBlock)
            {
                fileReader.VdpReader.ReadExpectedSymbol(
                   VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock);
            }

            ((VdpFunctionDescriptorReader)_functionDescriptor).ReadFunctionDescriptor(false);
            if (HasChromatogram)
            {
                _chromatogram = new VdpChromatogramReader(fileReader, versatileDataPackReader);
                fileReader.VdpReader.ReadExpectedSymbol(
                    VersatileDataPack.SpecialSymbols.FunctionContainsChromatogramInsteadOfScanSpectra);
                ((VdpChromatogramReader)_chromatogram).ReadChromatogram();
                ((VdpChromatogramReader)_chromatogram).VerifyEndOfFunctionBlock();
            }
            else if (_functionDescriptor.IsScannedSpectraFunction)
            {
                ((VdpChromatogramReader)_chromatogram)?.VerifyEndOfFunctionBlock();
                fileReader.VdpReader.ReadExpectedSymbol(
                    VersatileDataPack.SpecialSymbols.BeginOfScanSeriesBlock);
                // The loop runs while TryReadNextSymbol returns false; each pass expects a scan's
                // begin symbol and then reads that scan. Once TryReadNextSymbol returns true, the
                // function block's end symbol must follow.
                while (!fileReader.VdpReader.TryReadNextSymbol(out VersatileDataPack.SpecialSymbols symbol))
                {
                    fileReader.VdpReader.ReadExpectedSymbol(
                        VersatileDataPack.SpecialSymbols.BeginOfScanDataBlock);
                    var scan = new VdpScanReader(fileReader, versatileDataPackReader);
                    scan.ReadScan(true);
                    // Each scan is handed out as soon as it is read, so a caller that does not go
                    // through ReadFunction need not hold every scan at once.
                    yield return scan;
                }
                fileReader.VdpReader.ReadExpectedSymbol(VersatileDataPack.SpecialSymbols.EndOfFunctionBlock);
            }
        }

    }
}
