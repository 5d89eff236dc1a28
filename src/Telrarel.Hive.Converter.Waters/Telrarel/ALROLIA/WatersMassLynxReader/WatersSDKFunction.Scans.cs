using System.Globalization;
using MassLynxRawSDK;

namespace Telrarel.ALROLIA.WatersMassLynxReader
{
	public partial class WatersSDKFunction
	{
		/// <summary>
		/// One scan of this function: retention time, MS level (2 for MS2 and daughter functions,
		/// else 1), and as start, end and step values the scan's collision energy, its set
		/// (precursor) mass, 0 when none, and the mean spacing of its points. The reader groups MSE
		/// levels by the start value and takes a positive end value as MS2. The arrays are kept
		/// only when withoutArrays is false.
		/// </summary>
		internal ScanData GetScanData(int scanIndex, bool withoutArrays)
		{
			float retentionTime = this.infoReader.GetRetentionTime(this.CurrentFunctionNumber, scanIndex);
			float collisionEnergy, setMass;
			using (var items = this.infoReader.GetScanItemValue(this.CurrentFunctionNumber, scanIndex, new[] { MassLynxScanItem.COLLISION_ENERGY, MassLynxScanItem.SET_MASS }))
			{
				float.TryParse(items.Get(MassLynxScanItem.COLLISION_ENERGY), NumberStyles.Float, CultureInfo.InvariantCulture, out collisionEnergy);
				float.TryParse(items.Get(MassLynxScanItem.SET_MASS), NumberStyles.Float, CultureInfo.InvariantCulture, out setMass);
			}
			this.massLynxRawScanReader.ReadScan(this.CurrentFunctionNumber, scanIndex, out float[] masses, out float[] intensities);
			int msLevel = this.MassLynxFunctionType == MassLynxFunctionType.MS2 || this.MassLynxFunctionType == MassLynxFunctionType.TOFD ? 2 : 1;
			float step = masses.Length > 1 ? (masses[masses.Length - 1] - masses[0]) / (masses.Length - 1) : 0f;
			var scan = new ScanData(scanIndex, retentionTime, msLevel, collisionEnergy, setMass, step);
			if (!withoutArrays)
			{
				scan.SetArrays(masses, intensities);
			}
			return scan;
		}
	}
}
