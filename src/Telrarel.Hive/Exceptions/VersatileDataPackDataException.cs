/*
 * Exception for versatile data pack data errors that can also carry a flag, read through
 * IsAbfNotVdpFormat, which marks the Abf-not-Vdp format case.
 */
using System;

namespace Telrarel.Hive.Exceptions
{
    public class VersatileDataPackDataException : Exception
    {
        /// <summary>
        /// Stays false unless one of the two bool-taking constructors sets it; being protected,
        /// derived exceptions may set it too.
        /// </summary>
        protected bool _isAbfNotVdpFormat;

        public VersatileDataPackDataException()
        { }

        public VersatileDataPackDataException(string message)
            : base(message)
        { }

        public VersatileDataPackDataException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public VersatileDataPackDataException(bool isNotVDP, string message)
            : base(message)
        {
            _isAbfNotVdpFormat = isNotVDP;
        }

        public VersatileDataPackDataException(bool isNotVDP, string message, Exception innerException)
            : base(message, innerException)
        {
            _isAbfNotVdpFormat = isNotVDP;
        }

        public bool IsAbfNotVdpFormat { get { return _isAbfNotVdpFormat; } }
    }
}
