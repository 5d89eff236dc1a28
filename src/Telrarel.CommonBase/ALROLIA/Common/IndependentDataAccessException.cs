/*
 * An exception type whose constructors pass their arguments to Exception, one of them first
 * joining two message strings into a single message.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public class IndependentDataAccessException : Exception
    {
        public IndependentDataAccessException() { }
        public IndependentDataAccessException(string message) : base(message) { }
        /// <summary>
        /// The two strings are joined with a newline and "--- ", so "Load failed" and "timeout"
        /// give "Load failed", a newline, then "--- timeout"; no inner exception is set.
        /// </summary>
        public IndependentDataAccessException(string message, string originalErrorMessage) : base(message + Environment.NewLine + "--- " + originalErrorMessage) { }
        public IndependentDataAccessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
