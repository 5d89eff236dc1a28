/*
 * Builds a spectrum from supplied peaks, computes its summary values and serializes it as the
 * token sequence VdpSpectrumReader parses. The constructor fixes the peak list and statistics.
 * WriteSpectrum then packs the header, the peaks and the end marker, optionally recording index
 * entries that point into the written record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
	public class VdpSpectrumWriter : VdpSpectrum
	{
		public VdpSpectrumWriter(IEnumerable<SpectrumPeak> spectrumData)
		{
			if (spectrumData == null)
			{
				throw new ArgumentNullException();
			}

			bool hasData = false;

			_peaksList = new List<SpectrumPeak>();
			_mzRange = new ValueRange<double>();
			_intensityRange = new ValueRange<double>();
			_totalIonCurrent = 0;
			_basePeakIntensity = _basePeakMz = 0;

			foreach (SpectrumPeak peak in spectrumData)
			{
				_peaksList.Add(peak);

				_mzRange.Update(peak.Mz);
				_intensityRange.Update(peak.Intensity);
				_totalIonCurrent += peak.Intensity;

				// The strict comparison keeps the first of equally intense peaks. For example,
				// intensities 5, 9, 9 at m/z 100, 200, 300 give a total ion current of 23 and a
				// base peak of 9 at m/z 200. If no intensity exceeds 0, the base peak stays 0.
				if (_basePeakIntensity < peak.Intensity)
				{
					_basePeakIntensity = peak.Intensity;
					_basePeakMz = peak.Mz;
				}

				hasData = true;
			}

			// With no peaks, 0 is fed into both ranges so they still carry a value when written.
			if (hasData == false)
			{
				_mzRange.Update(0);
				_intensityRange.Update(0);
			}
		}

		public void WriteSpectrum(VersatileDataFileWriter fileWriter, List<VdxPositionValuePair> recordPositionsList = null, uint scanSerialNumberToRecord = 0U)
		{
			VdxSpectrumIndexDescriptorWriter sidWriter = null;

			// The callback creates a descriptor from the position and m/z it receives and appends
			// it to recordPositionsList; it is removed again at the end.
			if (recordPositionsList != null)
			{
				fileWriter.SetRecordXValueLocation(
														(Int64 position, Single minMz) =>
														{
															sidWriter = new VdxSpectrumIndexDescriptorWriter(scanSerialNumberToRecord, minMz);
															VdxPositionValuePair pair = new VdxPositionValuePair(position, sidWriter);
															recordPositionsList.Add(pair);
														}
													);
			}

			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfSpectrum);
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BlockDescriptorOfCounts);
			fileWriter.VDP.PackData((uint)CountPeaks);
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BlockDescriptorForXRange);
			fileWriter.VDP.PackData((double)MzRange.Min);
			fileWriter.VDP.PackData((double)MzRange.Max);
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BlockDescriptorForTotalAndBasePeak);
			fileWriter.VDP.PackData((double)TotalIonCurrent);
			fileWriter.VDP.PackData((double)BasePeakIntensity);
			fileWriter.VDP.PackData((double)BasePeakMz);
			fileWriter.VDP.PackData((double)IntensityRange.Min);
			// Flushing the header first makes fileWriter.Position the start of the peak
			// collection, which the entry added below records.
			fileWriter.WriteBufferAndClear();

			if (recordPositionsList != null)
			{
				sidWriter = new VdxSpectrumIndexDescriptorWriter(scanSerialNumberToRecord, (float)MzRange.Min);
				VdxPositionValuePair pair = new VdxPositionValuePair(fileWriter.Position, sidWriter);
				recordPositionsList.Add(pair);
			}

			// Peaks are narrowed to float pairs here, so the written m/z and intensity lose
			// precision compared with the stored doubles.
			fileWriter.VDP.PackData(_peaksList.Select(p => new XYSinglePrecisionValue((float)p.Mz, (float)p.Intensity)).ToList());
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfSpectrum);
			fileWriter.WriteBufferAndClear();

			if (recordPositionsList != null)
			{
				// sidWriter is captured by the callback, so this completes the range of whichever
				// descriptor was created last.
				if (sidWriter != null)
				{
					sidWriter.CompleteMzRange((float)MzRange.Max);
				}
				fileWriter.SetRecordXValueLocation(null);
			}
		}
	}
}
