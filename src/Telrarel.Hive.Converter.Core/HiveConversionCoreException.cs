/*
 * Exception type with the three standard constructors, each passing its message and inner
 * exception straight to Exception.
 */
using System;

namespace Telrarel.Hive.Converter
{
    public class HiveConversionCoreException : Exception
    {
        public HiveConversionCoreException() { }

        public HiveConversionCoreException(string message) : base(message) { }

        public HiveConversionCoreException(string message, Exception innerException) : base(message, innerException) { }
    }
}
