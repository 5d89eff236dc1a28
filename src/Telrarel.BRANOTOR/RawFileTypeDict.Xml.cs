namespace Telrarel.BRANOTOR {
    public partial class RawFileTypeDict {
        /// <summary>
        /// Lazy iterator: entries is indexed only as the caller advances, and entries come back in array
        /// order.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RawFileTypeEntry> EnumerateTypes(bool includeAll) {
            for (int index = 0; index < entries.Length; index++) {
                RawFileTypeEntry entry = entries[index];
                // With includeAll false, entries whose listed is false are skipped.
                if (!includeAll && !entry.listed) continue;
                yield return entry;
            }
        }

        private System.Collections.Generic.IEnumerable<RawFileTypeEntry> EnumerateFlaggedTypes() {
            foreach (RawFileTypeEntry entry in EnumerateTypes(false)) {
                yield return entry;
            }
        }
    }
}
