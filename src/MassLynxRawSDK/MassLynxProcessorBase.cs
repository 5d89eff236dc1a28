using System;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// This class acts as the base class for the different data processing classes within MassLynx
    /// </summary>
    public class MassLynxProcessorBase : IDisposable
    {
        /// <summary>
        /// A delegate to map the callback function used to report progress
        /// </summary>
        /// <param name="pObject">A pointer back to this class</param>
        /// <param name="percent">The percent progress of the current task</param>
        private delegate void CallbackDelegate(MassLynxLockMassProcessor pObject, ref int percent);
        private readonly MassLynxStringHandler mlStringHandler = new MassLynxStringHandler();
        private readonly MassLynxArrayHandler mlArrayHandler = new MassLynxArrayHandler(null);
        private readonly MassLynxCodeHandler _mlCodeHandler;

        private readonly CallbackDelegate del = processor_callback;

        /// <summary>
        /// Native processor handle, filled through ref by CreateRawProcessor in the constructor.
        /// GetProcessor exposes it to derived classes.
        /// </summary>
        private readonly IntPtr mlProcessor = IntPtr.Zero;
        private bool _processorReleased;
        /// <summary>
        /// Returns the processor
        /// </summary>
        protected IntPtr GetProcessor()
        {
            return mlProcessor;
        }
        /// <summary>
        /// Used to abstraction the provider from the class
        /// </summary>
        protected readonly IMassLynxProcessorBaseProvider _provider;
        private IMassLynxProcessorBaseProvider Provider => _provider;

        /// <summary>
        /// Default constructor
        /// </summary>
        protected MassLynxProcessorBase(MassLynxBaseType nType, IMassLynxProcessorBaseProvider massLynxProcessorBaseProvider)
        {
            // There is no fallback for a null provider here, unlike MassLynxParameters. A null
            // provider throws NullReferenceException on the next line.
            _provider = massLynxProcessorBaseProvider;
            // The last two arguments are passed as IntPtr.Zero.
            var nCode = Provider.CreateRawProcessor(ref mlProcessor, (int)nType, IntPtr.Zero, IntPtr.Zero);
            // The code provider is built from the processor handle before the create code is
            // checked. Messages for that check are therefore read through this handle.
            var chp = new MassLynxProcessorCodeProvider(mlProcessor);
            _mlCodeHandler = new MassLynxCodeHandler(chp);
            // Throwing is enabled, so a failed create surfaces from the constructor.
            _mlCodeHandler.CheckReturnCode(nCode, true);
        }

        /// <summary>
        /// Static, so one method serves every instance. It receives the instance back as pObject
        /// and forwards the percent to the virtual Progress.
        /// </summary>
        private static void processor_callback(MassLynxProcessorBase pObject, ref int percent)
        {
            pObject.Progress(percent);
        }
        /// <summary>
        /// This virtual function is called periodically during MassLynx function call
        /// </summary>
        /// <param name="percent">
        /// An integer given the percent progress towards the completion of
        /// the task in the function being called
        /// </param>
        public virtual void Progress(int percent)
		{
		}

        /// <summary>
        /// Loads MassLynx Base object with the specified Raw data path
        /// </summary>
        /// <param name="strFullPathName"></param>
        public void SetRawData(string strFullPathName)
        {
            // Throws on a failing return code, so a bad path surfaces here rather than at a later
            // processing call.
            _mlCodeHandler.CheckReturnCode(Provider.SetRawPath(GetProcessor(), strFullPathName), true);
        }

        /// <summary>
        /// Loads MassLynx Base object with the Raw data of the specified MassLynx Reader object
        /// </summary>
        /// <param name="mlRawnReader"></param>
        public void SetRawData(MassLynxRawBase mlRawnReader)
        {
            // A null mlRawnReader throws NullReferenceException before the native call. Only the
            // reader's handle is passed, not the managed object.
            _mlCodeHandler.CheckReturnCode(Provider.SetRawReader(GetProcessor(),mlRawnReader.GetReader()), true);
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

        /// <summary>
        /// Checks for a particular code indicating Masslynx hase an issue
        /// </summary>
        /// <param name="nCode"></param>
        /// <param name="bThrow"></param>
        protected bool CheckReturnCode(int nCode, bool bThrow = true)
        {
            return _mlCodeHandler.CheckReturnCode(nCode, bThrow);
        }
        /// <summary>
        /// Converts the string pointed at by pString to a System.String
        /// </summary>
        protected string ToString(ref IntPtr pString)
        {
            return mlStringHandler.ToString(ref pString);
        }
        /// <summary>
        /// Converts the array pointed at by pString to a System.float[]
        /// </summary>
        protected int ToArray(ref IntPtr pArray, ref float[] floatArray, int nSize, bool bRelease = false)
        {
            // floatArray is passed by ref here, so the handler replaces whatever array the caller
            // supplied.
            return mlArrayHandler.ToArray(ref pArray, out floatArray, nSize, bRelease);
        }

        // For the Class destructor
        private void ReleaseUnmangedResources()
        {
            var x = mlProcessor;
            if (_processorReleased)
                return;
            _processorReleased = true;
            // Both Dispose and the finalizer reach this call, which destroys the native processor
            // handle.
            Provider.DestroyRawProcessor(mlProcessor);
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
        ~MassLynxProcessorBase()
        {
            // Finalizer path: runs only if Dispose was not called.
            Dispose(false);
        }
      
        /// <summary>
        /// Releases all unmanaged resources
        /// </summary>
        public void Dispose()
        {
            // Release happens first. Suppressing finalization afterwards keeps the finalizer from
            // destroying the same handle again.
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted. Both paths release the native processor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            ReleaseUnmangedResources();
        }
    }
}
