using System;
using System.Linq;
using System.Collections.Generic;

using Zenronex.Files;
using System.Runtime.Serialization;
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR {
	/// <summary>
	///  This class manage a spectrum (peak list) of processed peaks.
	/// </summary>
	public partial class BRANOTOR_SpectrumProcSD: BRANOTOR_SpectrumProc {
		/// <summary>
		/// Returns a collection of data images which represents all peaks:<br/>
		/// [UInt32]   Total number of peaks<br/>
		/// followed by one data image for each peak.<br/>
		/// <br/>
		/// Inner structure of peak info :<br/>
		/// [Int64]     [Spot ID]<br/>
		/// [Single]   [Integration Start Time]<br/>
		/// [Single]   [Integration M/Z ]<br/>
		/// [Single]   [Integration Signal Intensity]<br/>
		/// [Single]   [Top            Start Time]<br/>
		/// [Single]   [Top            M/Z ]<br/>
		/// [Single]   [Top            Signal Intensity]<br/>
		/// [Single]   [Range           Start Time]<br/>
		/// [Single]   [Range           End Time]<br/>
		/// [Single]   [Range            M/Z Low ]<br/>
		/// [Single]   [Range            M/Z High ]<br/>
		/// [UInt32] [Number of Peaks used in Gaussian conversion]<br/>
		/// [Int32] [Scan number of associated MS2]<br/>
		/// [Single] [Precursor M/Z]<br/>
		/// [Byte]  [Peak Type] <br/>
		/// </summary>
		[DataMember]
		public override IEnumerable<VL_Data> Dat {
			// The first image holds the peak count (4 bytes). Each peak image is 8 + 10 × 4 + 4 +
			// 4 + 4 + 1 = 61 bytes, so the pack order must match the documented layout.
			get {
				// Make a data image which contains the number of peaks:
				var DAT_Hd = new VL_Data(4); // For writing
				DAT_Hd.PackData(NumPeaks);
				yield return DAT_Hd;
				// Images are built lazily, one per peak, as the caller iterates.
				foreach (var DAT in Peaks.Select(p => {
					VL_Data leDAT = new VL_Data(61);
					leDAT.PackData(p.SpotID);
					// range
					leDAT.PackData(p.integRT);
					leDAT.PackData(p.integMZ);
					leDAT.PackData(p.integSigInt);
					// top
					leDAT.PackData(p.topRT);
					leDAT.PackData(p.topMZ);
					leDAT.PackData(p.topSigInt);
					leDAT.PackData(p.rngRTlo);
					leDAT.PackData(p.rngRThi);
					leDAT.PackData(p.rngMZlo);
					leDAT.PackData(p.rngMZhi);
					leDAT.PackData(p.numPeaks);
					leDAT.PackData(p.linkedMS2scan);
					leDAT.PackData(p.precMZ);
					leDAT.PackData((byte)p.Type);
					return leDAT;
				})) {
					yield return DAT;
				}
			}
		}
	}
}
