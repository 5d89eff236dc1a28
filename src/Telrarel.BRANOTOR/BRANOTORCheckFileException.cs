/*
 * Defines an exception that carries a CONVERTER_STATUS_RETVAL along with the usual message and
 * inner exception, so code that catches it can read the converter status from RetVal.
 */
using System;

namespace Telrarel.BRANOTOR
{
    public class BRANOTORCheckFileException : Exception
    {
        /// <summary>
        /// Stays at the enum's default value when a constructor without a retVal argument is used.
        /// </summary>
        private CONVERTER_STATUS_RETVAL retval;
        public BRANOTORCheckFileException() { }
        public BRANOTORCheckFileException(string message) : base(message) { }
        public BRANOTORCheckFileException(string message, Exception innerException) : base(message, innerException) { }
        public BRANOTORCheckFileException(CONVERTER_STATUS_RETVAL retVal, string message, Exception innerException) : base(message, innerException) { RetVal = retVal; }
        public BRANOTORCheckFileException(CONVERTER_STATUS_RETVAL retVal, string message ) : base(message) { RetVal = retVal; }
        public BRANOTORCheckFileException(CONVERTER_STATUS_RETVAL retVal) { RetVal = retVal; }
        public CONVERTER_STATUS_RETVAL RetVal
        {
            get { return retval; }
            set { retval = value; }
        }
    }
}
