using MassLynxRawSDK;

namespace Telrarel.ALROLIA.WatersMassLynxReader
{
	public partial class WatersSDKFunction
	{
		/// <summary>
		/// One scan of this function: retention time, MS level (2 for MS2 and daughter functions,
		/// else 1) and, as start, end and step values, the lowest and highest mass of the scan and
		/// the mean spacing of its points. The arrays are kept only when withArrays is false, as
		/// the PDA path reads them from the record.
		/// </summary>
		internal ScanData GetScanData(int scanIndex, bool withoutArrays)
		{
			float retentionTime = this.infoReader.GetRetentionTime(this.CurrentFunctionNumber, scanIndex);
			this.massLynxRawScanReader.ReadScan(this.CurrentFunctionNumber, scanIndex, out float[] masses, out float[] intensities);
			int msLevel = this.MassLynxFunctionType == MassLynxFunctionType.MS2 || this.MassLynxFunctionType == MassLynxFunctionType.TOFD ? 2 : 1;
			float start = masses.Length > 0 ? masses[0] : 0f;
			float end = masses.Length > 0 ? masses[masses.Length - 1] : 0f;
			float step = masses.Length > 1 ? (end - start) / (masses.Length - 1) : 0f;
			var scan = new ScanData(scanIndex, retentionTime, msLevel, start, end, step);
			if (!withoutArrays)
			{
				scan.SetArrays(masses, intensities);
			}
			return scan;
		}
	}
}
