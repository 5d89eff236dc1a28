namespace Telrarel.BRANOTOR {
    public partial class RawFileTypeDict {
        /// <summary>
        /// Lazy iterator: vt is indexed only as the caller advances, and entries come back in array
        /// order.
        /// </summary>
        private System.Collections.Generic.IEnumerable<k> EnumerateTypes(bool includeAll) {
            for (int index = 0; index < vt.Length; index++) {
                k entry = vt[index];
                // With includeAll false, entries whose cu is false are skipped.
                if (!includeAll && !entry.cu) continue;
                yield return entry;
            }
        }

        private System.Collections.Generic.IEnumerable<k> EnumerateFlaggedTypes() {
            foreach (k entry in EnumerateTypes(false)) {
                yield return entry;
            }
        }
    }
}
