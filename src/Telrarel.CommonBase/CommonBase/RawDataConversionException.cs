/*
 * Base exception for raw data conversion failures; its three constructors pass message and inner
 * exception straight to Exception.
 */
using System;

namespace Telrarel.CommonBase {


  public class RawDataConversionException : Exception
  {
    public RawDataConversionException()
    { }
    public RawDataConversionException(string message) : base(message)
    { }
    public RawDataConversionException(string message, System.Exception innerException) : base(message, innerException)
    { }
  }
}
