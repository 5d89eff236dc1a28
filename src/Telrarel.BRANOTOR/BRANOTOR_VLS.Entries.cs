using System.Collections.Generic;
using System.Runtime.InteropServices;

using Zenronex.Files;


using GCHandle = System.Runtime.InteropServices.GCHandle;
using GCHandleType = System.Runtime.InteropServices.GCHandleType;

namespace Telrarel.BRANOTOR {
	/// <summary>
	///  Manage the whole contents of VLS (VariouLS list) block in BRANOTOR.
	/// </summary>
	public partial class BRANOTOR_VLS: ALROLIAMfileDataBlock {
        /// <summary>
        ///  Get an enumerator for all entries.
        /// </summary>
        /// <returns></returns>
		public IEnumerable<VLS_Ent> GetEntries() {
			// Entries are yielded one by one instead of returning m_entries, so callers cannot
			// cast the result back to the stored collection.
			foreach (var ent in list) {
				yield return ent;
			}
            yield break;
		}
	}
}
