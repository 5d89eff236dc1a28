/*
 * Builds a spectrum index descriptor whose m/z range opens with the lowest m/z and is later closed
 * by CompleteMzRange. It then writes begin marker, serial number, float range bounds and end
 * marker, flushing at once.
 */
using System;

namespace Zenronex.Abf.V2
{
	public class VdxSpectrumIndexDescriptorWriter : VdxSpectrumIndexDescriptor
	{
		public VdxSpectrumIndexDescriptorWriter(uint scanSerialNumber, float mzRangeStartValue)
		{
			_scanSerialNumber = scanSerialNumber;
			_mzRange = new ValueRange<double>((float)mzRangeStartValue);
		}

		internal void CompleteMzRange(Double maxMz)
		{
			_mzRange.Update(maxMz);
		}

		public void WriteIndexDescriptor(VersatileDataFileWriter fileWriter)
		{
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfSpectrumIndexDescriptor);
			fileWriter.VDP.PackData(ScanSerialNumber);
			fileWriter.VDP.PackData((float)MzRange.Lo);
			fileWriter.VDP.PackData((float)MzRange.Hi);
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfSpectrumIndexDescriptor);
			fileWriter.WriteBufferAndClear();
		}
	}
}
