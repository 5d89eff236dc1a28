/*
 * Exception pairing a message with a ZstdSharp error code, fixed at construction and read back
 * through Code.
 */
using System;
using ZstdSharp.Unsafe;

namespace Telrarel.Hive.Zstd
{
    public class ZstdException : Exception
    {
        private readonly ZSTD_ErrorCode _code;

        public ZstdException(ZSTD_ErrorCode code, string message): base(message)
        {
            _code = code;
        }

        public ZSTD_ErrorCode Code => _code;
    }
}
