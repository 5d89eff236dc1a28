/*
 * Wraps Read in a lazy sequence of records that stops at the first null.
 */
using System;
using System.IO;

namespace Telrarel.BRANOTOR {
    public partial class VLdata_File : FileStream, IDisposable {
        public System.Collections.Generic.IEnumerable<VL_Data> GetData2() {
            VL_Data r;
            // Nothing is read until enumeration starts, with one Read call per item.
            while ((r = Read()) != null) {
                yield return r;
            }
        }
    }
}
