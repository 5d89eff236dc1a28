using System.Collections.Generic;

using Zenronex.Files;
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR {
	/// <summary>
	/// Manages a measurement in a BRANOTOR instance
	/// </summary>
	public partial class BRANOTOR_Measurement {
		/// <summary>
		///  Get an enumerator for the whole collection of PROCESSINGs in the measurement.
		/// </summary>
		/// <returns>An enumerator for the whole collection of PROCESSINGs</returns>
		public IEnumerable<BRANOTOR_PDS_RETVAL> RetrunValueBlocks {
			get {
				// Each enumeration rewinds the PDS block, so repeated loops start from its first
				// entry.
				foreach (var rdamfile in this.branotor.PDS.GetRETVALs()) {
					yield return rdamfile;
				}
				yield break;
			}
		}
	}
}
