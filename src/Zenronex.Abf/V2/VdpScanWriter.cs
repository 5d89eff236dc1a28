/*
 * Builds a scan for output, either from explicit values and a peak sequence or by copying another
 * scan data provider, and writes it as one data block. WriteScan packs the begin symbol and lets
 * the descriptor writer emit its items. It then computes total-ion and base-peak values from the
 * spectrum, lets the spectrum writer emit the peaks with the scan's serial number, and closes with
 * the end symbol. When a scan index list is passed, it collects the file position of each scan;
 * the spectrum index list is handed on to the spectrum writer.
 */
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    /// <summary>
    ///   Represents a scan to be saved into a Versatile Data Pack (VDP) file.
    /// </summary>
    public class VdpScanWriter : VdpScan
    {
        public VdpScanWriter(uint originalScanNumber, uint scanSerialNumber, float retentionTime, bool isRetentionTimeInMinutes, IEnumerable<SpectrumPeak> spectrumData)
        {
            _scanDescriptor = new VdpScanDescriptorWriter(originalScanNumber, scanSerialNumber, retentionTime, isRetentionTimeInMinutes);
            _spectrum = new VdpSpectrumWriter(spectrumData);
        }

        /// <summary>
        /// The provider's ScanNumber becomes the original number here, while scanSerialNumber
        /// supplies the new serial number. Its retention time is converted to minutes when needed.
        /// Only non-null optional fields are copied, and the range only when both ends exist.
        /// </summary>
        public VdpScanWriter(IScanDataProvider scanData, uint scanSerialNumber)
        {
            _scanDescriptor = new VdpScanDescriptorWriter(scanData.ScanNumber, scanSerialNumber, scanData.RetentionTime, scanData.IsRetentionTimeInMinutes);

            if (scanData.MsLevel != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).MsLevel = scanData.MsLevel;
            }

            if (scanData.Polarity != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).Polarity = scanData.Polarity;
            }

            if (scanData.PrecursorMz != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).PrecursorMz = scanData.PrecursorMz;
            }

            if (scanData.MsMsAcquisitionType != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).MsMsAcquisitionType = scanData.MsMsAcquisitionType;
            }

            if (scanData.PrecursorMzRangeLo != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).PrecursorMzRangeLo = scanData.PrecursorMzRangeLo;
            }

            if (scanData.PrecursorMzRangeHi != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).PrecursorMzRangeHi = scanData.PrecursorMzRangeHi;
            }

            if (scanData.CollisionEnergy != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).CollisionEnergy = scanData.CollisionEnergy;
            }

            if (scanData.ParentScanNumber != null)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).ParentScanNumber = scanData.ParentScanNumber;
            }

            if (scanData.HasDefinedSpectrumMzRange)
            {
                ((VdpScanDescriptorWriter)_scanDescriptor).DefinedSpectrumMzRange = scanData.DefinedSpectrumMzRange;
            }

            _spectrum = new VdpSpectrumWriter(scanData.SpectrumPeaksCollection);
        }

        public void WriteScan(VersatileDataFileWriter fileWriter, List<VdxPositionValuePair> scanIndex = null, List<VdxPositionValuePair> spectrumIndex = null)
        {
            // The buffer is flushed first, so fileWriter.Position is taken after any pending data,
            // where this scan's begin symbol will start. The index keeps a reference to the
            // descriptor, so values set on it later in this method are visible through the index
            // entry.
            if (scanIndex != null)
            {
                fileWriter.WriteBufferAndClear();

                var iitem = new VdxPositionValuePair(fileWriter.Position, _scanDescriptor);
                scanIndex.Add(iitem);
            }

            // The descriptor is written with the default argument, so its total-ion block is not
            // emitted. The totals computed from the spectrum afterwards, with IntensityRange.Min
            // used as the minimum intensity, are stored only on the descriptor object.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanDataBlock);

            ((VdpScanDescriptorWriter)_scanDescriptor).WriteDescription(fileWriter);

            ((VdpScanDescriptorWriter)_scanDescriptor).SetTotalIonBasePeak((float)_spectrum.TotalIonCurrent, (float)_spectrum.BasePeakIntensity, (float)_spectrum.BasePeakMz, (float)_spectrum.IntensityRange.Min);

            ((VdpSpectrumWriter)_spectrum).WriteSpectrum(fileWriter, spectrumIndex, _scanDescriptor.ScanSerialNumber);

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanDataBlock);

            fileWriter.WriteBufferAndClear();
        }
    }
}
