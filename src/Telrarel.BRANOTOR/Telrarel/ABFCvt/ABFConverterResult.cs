/*
 * Collects the outcome of a conversion: a flag status, a message buffer and an optional exception.
 * AddWarning, AddParameterError and AddRuntimeError each OR their bit into Status and append one
 * message line, so bits and lines accumulate across calls. The client-facing names near the end
 * forward to those methods. IsOK, IsWarning and IsError only test the bits. A new result starts as
 * Ok with an empty message and no exception.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

namespace Telrarel.ABFCvt
{
    public class ABFConverterResult
    {
        /// <summary>
        /// Values combine as bits in one byte; for example, a warning plus a runtime error is 0x05.
        /// </summary>
        [FlagsAttribute]
        public enum STATUS : byte
        {
            Ok = 0,
            Warning = 0x01,
            ParameterError = 0x02,
            RuntimeError   = 0x04,
        }
        //============================
        STATUS _Status ;
        StringBuilder _Msg = new StringBuilder() ;
        Exception _innerException ;
        //============================
        public ABFConverterResult() { SetStatus( STATUS.Ok ) ; SetInnerException( null ) ;}
        //============================
        public STATUS Status { get { return _Status ; } }
        internal void SetStatus( STATUS a ) { _Status = a ; }
        //============================
        public string Message { get { return _Msg.ToString() ; } }
        //============================
        public Exception innerException
        {
            get { return _innerException ; }
        }
        internal void SetInnerException( Exception a ) { _innerException = a ; }
        //============================
        public bool IsError 
        {
            // Either error bit is enough. A result that holds only the Warning bit is not an
            // error.
            get { if ((Status & STATUS.ParameterError) == STATUS.ParameterError || (Status & STATUS.RuntimeError) == STATUS.RuntimeError ) return true ; else return false ; }
        }
        public bool IsWarning
        {
            get { return (Status & STATUS.Warning) == STATUS.Warning ; }
        }
        public bool IsOK
        {
            // True only when no bit at all is set, so a warning-only result is neither OK nor an
            // error.
            get { return (Status == STATUS.Ok) ; }
        }
        //============================
        internal void AddWarning( string a )
        {
            // Example: AddWarning then AddRuntimeError leaves Status 0x05, with IsWarning and
            // IsError true, IsOK false and Message holding two lines.
            SetStatus( Status | STATUS.Warning ) ;
            _Msg.AppendLine( a ) ;
        }
        internal void AddParameterError( string a )
        {
            SetStatus( Status | STATUS.ParameterError ) ;
            _Msg.AppendLine( a ) ;
        }
        internal void AddRuntimeError( string a )
        {
            SetStatus( Status | STATUS.RuntimeError ) ;
            _Msg.AppendLine( a ) ;
        }
        // The names the client calls, on the members above.
        internal void SetAsError( string a ) { AddParameterError( a ) ; }
        internal void SetAsAborted( string a ) { AddRuntimeError( a ) ; }
        internal void AddAsWarning( string a ) { AddWarning( a ) ; }
        /// <summary>
        /// Status is not changed here. A null argument clears the stored exception and appends
        /// nothing, while a non-null one is stored and its Message is appended as a line.
        /// </summary>
        internal void SetExceptionToMessage( Exception a ) { SetInnerException( a ) ; if ( a != null ) _Msg.AppendLine( a.Message ) ; }
    }
}
