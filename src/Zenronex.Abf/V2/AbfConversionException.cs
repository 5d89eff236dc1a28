using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Thrown when an ABF file can't be converted to vtn.
    /// 
    /// </summary>
    [Obsolete("Should use Zenronex.Abf.CvtV2.AbfConversionException")]
    public class AbfConversionException : Exception
    {
        public AbfConversionException()
            : base()
        {
        }

        public AbfConversionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so the original cause of a failed
        /// conversion is not lost.
        /// </summary>
        public AbfConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

}
