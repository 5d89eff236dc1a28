using System;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// This class is the base class from which all RAW and MassLynx reader classes are derived
    /// </summary>
    public class MassLynxRawBase : IDisposable
    {
        /// <summary>
        /// Native reader handle, filled through ref by whichever constructor runs. GetReader hands
        /// it to processors and to derived reader constructors.
        /// </summary>
        private readonly IntPtr _reader = IntPtr.Zero;
        /// <summary>
        /// Returns the pointer to the reader object
        /// </summary>
        internal IntPtr GetReader() { return _reader; }

        /// <summary>
        /// The path constructor uses this handler. The reader-copy constructor replaces it with a
        /// new one of the same kind.
        /// </summary>
        private readonly MassLynxCodeHandler _mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());
        private readonly MassLynxStringHandler _mlStringHandler = new MassLynxStringHandler();
        private readonly MassLynxArrayHandler _mlArrayHandler = new MassLynxArrayHandler(null);

        protected readonly IMassLynxRawBaseProvider _massLynxRawBaseProvider;

        protected MassLynxRawBase(string path, MassLynxBaseType nType, IMassLynxRawBaseProvider massLynxRawBaseProvider)
        {
            // There is no fallback for a null provider here, unlike the reader-copy constructor. A
            // null provider throws NullReferenceException on the next line.
            _massLynxRawBaseProvider = massLynxRawBaseProvider;
            // nType tells the native layer which kind of reader to open for the path.
            var nCode = _massLynxRawBaseProvider.CreateRawReaderFromPath(path, ref _reader, (int)nType);
            // Throwing is enabled, so a bad path or unreadable file fails the constructor.
            _mlCodeHandler.CheckReturnCode(nCode, true);
        }

        protected MassLynxRawBase(MassLynxRawBase mlReader, MassLynxBaseType nType, IMassLynxRawBaseProvider massLynxRawBaseProvider)
        {
            // A null provider falls back to the default provider.
            _massLynxRawBaseProvider = massLynxRawBaseProvider ?? new MassLynxRawBaseProvider();
            // A new native reader is created from the source's handle. Each object destroys only
            // its own _reader, so the source must still be disposed separately.
            var nCode = _massLynxRawBaseProvider.CreateRawReaderFromReader(mlReader.GetReader(), ref _reader, (int) nType);
            var chp = new MassLynxReaderCodeProvider();
            // A readonly field may be reassigned inside a constructor. This replaces the handler
            // from the field initializer.
            _mlCodeHandler = new MassLynxCodeHandler(chp);
            _mlCodeHandler.CheckReturnCode(nCode, true);
        }
       
        /// <summary>
        /// Converts the string pointed at by pString to a System.String
        /// </summary>
        protected string ToString(ref IntPtr pString)
        {
            return _mlStringHandler.ToString(ref pString);
        }
        /// <summary>
        /// Converts the array pointed at by pString to a System.float[]
        /// </summary>
        protected int ToArray(ref IntPtr pArray, out float[] floatArray, int nSize, bool bRelease = false)
        {
            return _mlArrayHandler.ToArray(ref pArray, out floatArray, nSize, bRelease);
        }
        /// <summary>
        /// Converts the array pointed at by pString to a System.Integer[]
        /// </summary>
        protected int ToArray(ref IntPtr pArray, out int[] intArray, int nSize, bool bRelease = false)
        {
            return _mlArrayHandler.ToArray(ref pArray, out intArray, nSize, bRelease);
        }
        /// <summary>
        /// Converts the array pointed at by pString to a System.byte[]
        /// </summary>
        protected int ToArray(ref IntPtr pArray, out byte[] byteArray, int nSize, bool bRelease = false)
        {
            return _mlArrayHandler.ToArray(ref pArray, out byteArray, nSize, bRelease);
        }
        /// <summary>
        /// Checks for a particular code indicating Masslynx has an issue
        /// </summary>
        public bool CheckReturnCode(int nCode, bool bThrow = true)
        {
            return _mlCodeHandler.CheckReturnCode(nCode, bThrow);
        }
        /// <summary>
        /// Returns a string that describes the last code returned from a MassLynx function call
        /// </summary>
        /// <returns></returns>
        public string GetLastMessage()
        {
            return _mlCodeHandler.GetLastMessage();
        }

        /// <summary>
        /// Returns the last code returned from a MassLynx function call
        /// </summary>
        /// <returns></returns>
        public int GetLastCode()
        {
            return _mlCodeHandler.GetLastCode();
        }

      
        private void ReleaseManagedResources()
        {
        }

        // For the Class destructor
        private void ReleaseUnmangedResources()
        {
            var x = _reader;
            // Both Dispose and the finalizer reach this call, which destroys the native reader
            // handle.
            _massLynxRawBaseProvider.DestroyRawReader(_reader);
        }


        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.

        // Executes in two distinct scenarios.
        // 1. If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // 2. If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.

        // Use interop to call the method necessary   
        // to clean up the unmanaged resource.
        ~MassLynxRawBase()
        {
            // Finalizer path: only unmanaged cleanup is wanted here, so disposing is false.
            Dispose(false);
        }
        /// <summary>
        /// To be used when disposing the MassLynxRawReader or MassLynxReader instance
        /// </summary>
        public void Dispose()
        {
            // Release happens first. Suppressing finalization afterwards keeps the finalizer from
            // destroying the same reader again.
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        /// <summary>
        /// Managed release runs only when disposing is true. The native reader is released on both
        /// paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if (disposing)
            {
                // Dispose managed resources.
                ReleaseManagedResources();
            }
            // Call the appropriate methods to clean up 
            // unmanaged resources here.
            // If disposing is false, 
            // only the following code is executed.
            ReleaseUnmangedResources();
        }
    }
}
