/*
 * Collects function, scan and spectrum index entries while a file is written, then emits the
 * function indices section that VdxFunctionIndicesSectionReader reads. A scanned-spectra function
 * gets its own scan and spectrum index writers, which become the current ScanIndex and
 * SpectrumIndex. WriteIndices writes the section, then seeks back to fill each function's slot
 * with its block's offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
	public class VdxFunctionIndicesSectionWriter : VdxFunctionIndicesSection
	{
		protected Dictionary<int, VersatileDataIndexWriter> _scanIndicesDict;
		protected Dictionary<int, VersatileDataIndexWriter> _spectrumIndicesDict;

		public VdxFunctionIndicesSectionWriter()
		{
			_functionIndex = new VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex);
			_scanIndex = null;
			_spectrumIndex = null;

			_scanIndicesDict = new Dictionary<int, VersatileDataIndexWriter>();
			_spectrumIndicesDict = new Dictionary<int, VersatileDataIndexWriter>();
		}

		/// <summary>
		/// Chromatogram functions get no scan block, and the current scan and spectrum indices are
		/// cleared.
		/// </summary>
		public void AddFunctionForChromatogram(Int64 positionToStartFunction, VdpFunctionDescriptor functionDescriptor)
		{
			((VersatileDataIndexWriter)_functionIndex).AddDescriptorIndexEntry(positionToStartFunction, functionDescriptor);

			_scanIndex = null;
			_spectrumIndex = null;
		}

		/// <summary>
		/// The function entry gets position 0, and the real start position goes into the new scan
		/// index's first entry. Entries added later through ScanIndex and SpectrumIndex land in the
		/// writers stored under this function number; a repeated number makes Dictionary.Add throw.
		/// </summary>
		public void AddFunctionForScannedSpectra(Int64 positionToStartFunction, VdpFunctionDescriptor functionDescriptor)
		{
			((VersatileDataIndexWriter)_functionIndex).AddDescriptorIndexEntry(0, functionDescriptor);

			_scanIndex = new VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes.ScanIndex);
			_spectrumIndex = new VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex);

			_scanIndicesDict.Add(functionDescriptor.FunctionNumber, (VersatileDataIndexWriter)_scanIndex);
			_spectrumIndicesDict.Add(functionDescriptor.FunctionNumber, (VersatileDataIndexWriter)_spectrumIndex);

			((VersatileDataIndexWriter)_scanIndex).AddDescriptorIndexEntry(positionToStartFunction, null);
		}

		public void WriteIndices(VersatileDataFileWriter fileWriter)
		{
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionIndicesSection);
			fileWriter.WriteBufferAndClear();

			// The flush above puts Position just past the section marker, and that is the origin
			// for all relative positions. The reader is given it or recovers it from the marker's
			// location or from the Int64 after OriginOfRelativeAddress.
			Int64 functionIndicesOrigin = fileWriter.Position;
			if (VersatileDataIndex.UseNewIndexOrignMarkers)
			{
				fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.CurrentPositionAsRelativeOrigin);
			}
			else
			{
				fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.OriginOfRelativeAddress);
				fileWriter.VDP.PackData(functionIndicesOrigin);
			}

			((VersatileDataIndexWriter)_functionIndex).WriteIndex(fileWriter, functionIndicesOrigin);

			Dictionary<int, Int64> functionIndicesOffsetsDict = new Dictionary<int, Int64>();
			if (0 < _scanIndicesDict.Count)
			{
				// Blocks go out in ascending function number. Each offset is measured after a
				// flush, relative to the origin; for example, origin 1000 and a block starting at
				// 1240 give 240.
				foreach (int functionNumber in _scanIndicesDict.Keys.OrderBy(k => k))
				{
					fileWriter.WriteBufferAndClear();

					functionIndicesOffsetsDict.Add(functionNumber, fileWriter.Position - functionIndicesOrigin);

					fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanFunctionIndicesBlock);
					fileWriter.VDP.PackData(functionNumber);
					_scanIndicesDict[functionNumber].WriteIndex(fileWriter, functionIndicesOrigin);
					_spectrumIndicesDict[functionNumber].WriteIndex(fileWriter, functionIndicesOrigin);
					fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanFunctionIndicesBlock);
				}
			}

			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionIndicesSection);
			fileWriter.WriteBufferAndClear();

			Int64 positionOfCurrent = fileWriter.Position;
			// Each slot recorded by the function index is overwritten in place with its function's
			// block offset, then the position is restored. A slot whose function has no block
			// makes the dictionary indexer throw KeyNotFoundException.
			foreach (var positionKvp in ((VersatileDataIndexWriter)_functionIndex).functionPositionSlots)
			{
				int targetFunctionNumber = positionKvp.Key;

				fileWriter.Position = positionKvp.Value;
				fileWriter.VDP.PackData(functionIndicesOffsetsDict[targetFunctionNumber]);
				fileWriter.WriteBufferAndClear();
			}
			fileWriter.Position = positionOfCurrent;
		}
	}
}
