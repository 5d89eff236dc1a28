/*
 * Second exception type, built the same way: three constructors forwarding message and inner
 * exception unchanged to Exception.
 */
using System;

namespace Telrarel.Hive.Converter
{
    public class HiveLicenseCoreException : Exception
    {
        public HiveLicenseCoreException() { }

        public HiveLicenseCoreException(string message) : base(message) { }

        public HiveLicenseCoreException(string message, Exception innerException) : base(message, innerException) { }
    }
}
