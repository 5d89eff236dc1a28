using System;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Thrown by MassLynxCodeHandler for a non-zero native return code.
    /// </summary>
    public class MassLynxException : Exception
    {
        public MassLynxException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
