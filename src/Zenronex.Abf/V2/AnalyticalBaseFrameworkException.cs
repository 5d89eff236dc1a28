/*
 * Declares an exception type derived from System.Exception, with three constructors that hand
 * their arguments unchanged to the matching base constructors.
 */
using System;

namespace Zenronex.Abf.V2
{
    public class AnalyticalBaseFrameworkException : Exception
    {
        public AnalyticalBaseFrameworkException()
        {
        }

        public AnalyticalBaseFrameworkException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps an underlying failure, which stays reachable through InnerException.
        /// </summary>
        public AnalyticalBaseFrameworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
