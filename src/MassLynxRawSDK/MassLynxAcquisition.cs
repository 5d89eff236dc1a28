using System;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    // In accordance with use of UnintPtr we 
    // have not chosen to follow all standard
    // rules for implementation of the IDisposable
    // interface and the destructor
    /// <summary>
    /// A class to expose the MassLynx Acquisition Class
    /// </summary>
    public class MassLynxAcquisition : IDisposable
    {
        /// <summary>
        /// A delegate to map the callback function used when monitoring
        /// </summary>
        /// <param name="pObject">A pointer back to this class</param>
        /// <param name="code">A code passed back by the callback</param>
        public delegate void CallbackDelegate(MassLynxAcquisition pObject, ref int code);
        private readonly IMassLynxAcquisitionProvider _massLynxAcquisitionProvider;
        private readonly MassLynxCodeHandler _mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());
        /// <summary>
        /// Starts as IntPtr.Zero and is filled by CreateAcquisition through ref in the public
        /// constructor. A readonly field can only be passed by ref inside a constructor.
        /// </summary>
        private readonly IntPtr _acquisition = IntPtr.Zero;

        /// <summary>
        /// Creates an instance of a MassLynxAcquisition class
        /// </summary>
        public MassLynxAcquisition()
        {
            // The provider must be assigned first, because the native create call below goes
            // through it.
            _massLynxAcquisitionProvider = new MassLynxAcquisitionProvider();
            // This class's CheckReturnCode passes false as the handler's second argument. The
            // parameter and reader constructors pass true for the same kind of check.
            CheckReturnCode(_massLynxAcquisitionProvider.CreateAcquisition(ref _acquisition));
        }
        internal MassLynxAcquisition(IMassLynxAcquisitionProvider massLynxAcquisitionProvider)
        {
        }

        /// <summary>
        /// Static, so one method serves every instance. The native side hands the instance back as
        /// pObject, and the code value is not used.
        /// </summary>
        private static void acquisition_callback(MassLynxAcquisition pObject, ref int code)
        {
            // Derived classes override CurrentSampleUpdate to react. The base version does
            // nothing.
            pObject.CurrentSampleUpdate();
        }

        /// <summary>
        /// A virtual function which is called whenever a new sample
        /// state becomes available - this occurs when the instrument
        /// starts a sample and when all scan data for a sample have
        /// been processed and put in the result file.
        /// </summary>
        public virtual void CurrentSampleUpdate()
        {
        }

        /// <summary>
        /// Returns the specified samplelist state parameter value
        /// </summary>
        public AutoLynxStatus GetSampleListStatus(string name)
        {
            int status = 0;
            // The native layer reports the status as a plain int.
            CheckReturnCode(_massLynxAcquisitionProvider.GetSampleListStatus(_acquisition, name, ref status));
            // An int with no matching AutoLynxStatus member still casts without error. Callers may
            // see an undefined enum value.
            return (AutoLynxStatus)status;
        }

        /// <summary>
        /// Obtains the current samplelist and returns the parameter set
        /// </summary>
        public MassLynxParameters AutoLynxSettings()
        {
            // The caller owns the returned set and should dispose it to free its native handle.
            // The native call fills it in place through that handle.
            var parameters = new MassLynxParameters();
            CheckReturnCode(
                _massLynxAcquisitionProvider.GetAutoLynxSettings(_acquisition, parameters.GetParameters()));
            return parameters;
        }

        /// <summary>
        /// Obtain a parameter set from the state of the current sample
        /// </summary>
        public MassLynxParameters ReadCurrentSample()
        {
            var parameters = new MassLynxParameters();
            // As in AutoLynxSettings, the caller owns the returned set and should dispose it.
            CheckReturnCode(_massLynxAcquisitionProvider.ReadCurrentSample(_acquisition, parameters.GetParameters()));
            return parameters;
        }

        /// <summary>
        /// Enables updates to be sent to the user interface
        /// should be called during an acquisition
        /// </summary>
        public void Monitor()
        {
            // Passing this lets the native side return the instance to acquisition_callback, which
            // then dispatches to the virtual CurrentSampleUpdate.
            CheckReturnCode(_massLynxAcquisitionProvider.MonitorCurrentSample(_acquisition, acquisition_callback, this));
        }

        /// <summary>
        /// Disables updates to be sent to the user interface
        /// Need only be called if Monitor() has previously been called.
        /// </summary>
        /// 
        public void StopMonitor()
        {
            // Uses the same native call as Monitor. A null callback and null object are what
            // switch updates off.
            CheckReturnCode(_massLynxAcquisitionProvider.MonitorCurrentSample(_acquisition, null, null));
        }

        /// <summary>
        /// Checks a return code has indicated no error, also fills return code history
        /// </summary>
        public bool CheckReturnCode(int nCode)
        {
            return _mlCodeHandler.CheckReturnCode(nCode, false);
        }

        // For the Class destructor
        private void ReleaseUnmangedResources()
        {
            var x = _acquisition;
            // Both Dispose and the finalizer reach this call, which destroys the native
            // acquisition handle.
            _massLynxAcquisitionProvider.DestroyAcquisition(_acquisition);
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
        ~MassLynxAcquisition()
        {
            // Finalizer path: runs only if Dispose was not called, because Dispose suppresses
            // finalization.
            Dispose(false);
        }
      
        /// <summary>
        /// This method releases the unmanaged and managed resources
        /// </summary>
        public void Dispose()
        {
            // Release happens first. Suppressing finalization afterwards keeps the finalizer from
            // destroying the same handle a second time.
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted. Both the Dispose and finalizer paths release the
        /// native handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            ReleaseUnmangedResources();
        }

        private bool _disposed;
    }
}
