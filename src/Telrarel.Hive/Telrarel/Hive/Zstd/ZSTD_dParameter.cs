/*
 * Int-backed enum with one named Zstandard parameter, ZSTD_d_windowLogMax, kept as is.
 */
using System.Security.Cryptography.X509Certificates;

namespace Telrarel.Hive.Zstd {
    public enum ZSTD_dParameter : int {
        /// <summary>ZSTD_d_windowLogMax</summary>
        ZSTD_d_windowLogMax = 100,
    }
}
