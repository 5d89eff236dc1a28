using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    ///   Represents a scan loaded from a Versatile Data Pack (VDP) file.
    /// </summary>
    public class VdpScanReader : VdpScan
    {
        /// <summary>
        ///   VersatileDataFileReader instance (representing the VDP file) that holds the current scan.
        /// </summary>
        protected VersatileDataFileReader fileReader;

        protected VersatileDataPack versatileDataPackReader;


        /// <summary>
        ///   Constructor.
        /// </summary>
        public VdpScanReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
        {
            this.fileReader = fileReader;

            if (versatileDataPackReader == null)
            {
                versatileDataPackReader = new VersatileDataPack(this.fileReader);
            }

            this.versatileDataPackReader = versatileDataPackReader;

            // the order of the following two instances follows the ordering of underlying scan description loading and spectrum loading
            _scanDescriptor = new VdpScanDescriptorReader(this.fileReader, this.versatileDataPackReader);
            // The spectrum reader shares the descriptor's pack, so it continues right where
            // ReadScanDescriptor stopped.
            _spectrum = new VdpSpectrumReader(this.fileReader, this.versatileDataPackReader);
        }

        /// <summary>
        /// Expects BeginOfScanDataBlock, then a full descriptor and spectrum, then
        /// EndOfScanDataBlock. Pass true when the begin symbol has already been consumed.
        /// </summary>
        /// <summary>
        /// Reads the scan from its begin symbol. withDrillingAttributes is kept for the callers; the
        /// descriptor is always read whole. With skipActualRetrievalOfSpectra the peaks are dropped,
        /// and with mzRangesForXIC only the peaks inside one of the ranges are kept.
        /// </summary>
        public void ReadScan(bool withDrillingAttributes, bool skipActualRetrievalOfSpectra = false, IList<ValueRange<double>> mzRangesForXIC = null)
        {
            ReadScan(false);
            if (skipActualRetrievalOfSpectra)
                ((VdpSpectrumReader)_spectrum).KeepPeaks(_ => false);
            else if (mzRangesForXIC != null)
                ((VdpSpectrumReader)_spectrum).KeepPeaks(p => mzRangesForXIC.Any(r => r.Lo <= p.Mz && p.Mz <= r.Hi));
        }

        public void ReadScan(bool hasAlreadyReadBeginOfScanDataBlock = false)
        {
            bool isSpecialSym = false;
            bool scanDescReaderCalled = false;
            Type dataType;
            object dataValue;

            // When the begin symbol was already read, the body is read at once and the loop below
            // only checks for the end symbol.
            if (hasAlreadyReadBeginOfScanDataBlock)
            {
                scanDescReaderCalled = true;
                ((VdpScanDescriptorReader)_scanDescriptor).ReadScanDescriptor();
                ((VdpSpectrumReader)_spectrum).ReadSpectrum();
            }

            // If the stream ends before EndOfScanDataBlock, the method returns without an error.
            while ((dataType = versatileDataPackReader.UnpackData(out dataValue)) != null)
            {
                VersatileDataPack.SpecialSymbols spSym;

                if (dataType == typeof(VersatileDataPack.SpecialSymbols))
                {
                    isSpecialSym = true;
                    spSym = (VersatileDataPack.SpecialSymbols)dataValue;
                }
                else
                {
                    isSpecialSym = false;
                    spSym = VersatileDataPack.SpecialSymbols.None;
                }

                // The first item must be the begin symbol. Descriptor and spectrum then read their
                // own items from the shared pack before this loop continues.
                if (!scanDescReaderCalled)
                {
                    if (!isSpecialSym || spSym != VersatileDataPack.SpecialSymbols.BeginOfScanDataBlock)
                    {
                        throw new VersatileDataPackDataException("Abnormal format: VDP scan must start with the BeginOfScanDataBlock symbol!");
                    }

                    scanDescReaderCalled = true;
                    ((VdpScanDescriptorReader)_scanDescriptor).ReadScanDescriptor();
                    ((VdpSpectrumReader)_spectrum).ReadSpectrum();
                }
                else if (isSpecialSym && spSym == VersatileDataPack.SpecialSymbols.EndOfScanDataBlock)
                {
                    // The only normal exit. Any item other than the end symbol after the spectrum
                    // throws.
                    return;
                }
                else
                {
                    // Any leftover item after the spectrum, whether data or another symbol, ends
                    // up here.
                    throw new VersatileDataPackDataException("Abnormal format: VDP scan must end with the EndOfScanDataBlock symbol!");
                }
            }
        }
    }
}
