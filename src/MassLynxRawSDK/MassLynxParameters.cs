using System;
using System.Globalization;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// A class to expose the MassLynx Parameters Class
    /// </summary>
    public class MassLynxParameters : IDisposable
    {

        private readonly IMassLynxParametersProvider _massLynxParametersProvider;
        private readonly MassLynxCodeHandler _mlCodeHandler;
        private readonly MassLynxStringHandler _mlStringHandler = new MassLynxStringHandler();
        private readonly MassLynxArrayHandler _mlArrayHandler = new MassLynxArrayHandler(null);
        /// <summary>
        /// Native handle, filled through ref by the constructor's create call. Every Get and Set
        /// call addresses this handle.
        /// </summary>
        private readonly IntPtr _parameters = IntPtr.Zero;
        private bool _disposed;

        /// <summary>
        /// Creates an instance of a MassLynxParameters class
        /// </summary>
        /// <param name="massLynxParametersProvider"></param>
        public MassLynxParameters(IMassLynxParametersProvider massLynxParametersProvider = null)
        {
            // A null provider falls back to the default provider. Passing one in lets another
            // implementation stand in for the native calls.
            _massLynxParametersProvider = massLynxParametersProvider ?? new MassLynxParametersProvider();
            // The create code is held until the handler exists, then checked with throwing
            // enabled.
            var nCode = _massLynxParametersProvider.CreateParameters(ref _parameters);
            _mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());
            _mlCodeHandler.CheckReturnCode(nCode, true);
        }

        /// <summary>
        /// Creates an instance of a MassLynxParameters class
        /// based on the values in mlSourceParams
        /// </summary>
        public MassLynxParameters(MassLynxParameters mlSourceParams, IMassLynxParametersProvider massLynxParametersProvider = null)
        {
            _massLynxParametersProvider = massLynxParametersProvider ?? new MassLynxParametersProvider();
            // A null mlSourceParams throws NullReferenceException before any native call. The
            // source keeps its own handle, and each object disposes only its own.
            var nCode = _massLynxParametersProvider.CreateParametersFromParameters(mlSourceParams.GetParameters(), ref _parameters);
            _mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());
            _mlCodeHandler.CheckReturnCode(nCode, true);
        }
        /// <summary>
        /// Returns the raw handle without handing over ownership. The handle is destroyed when this
        /// object is disposed or finalized, so callers must not use it after that.
        /// </summary>
        public IntPtr GetParameters() 
        { 
            return _parameters;
        }

        /// <summary>
        /// Sets the specified parameter to the value given
        /// Note in the case of a lockmass parameter value of 0.0 means use the
        /// value in the IDB file
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(LockMassParameter item, T value)
        {
            // Values travel as strings via ToString, with formattable values using the invariant
            // culture. For example, 0.5 becomes "0.5" under any culture. A null
            // reference value throws NullReferenceException.
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified parameter to the value given
        /// Note in the case of a lockmass parameter value of 0.0 means use the
        /// value in the IDB file
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(LockMassParameter item, bool value)
        {
            // For a bool argument, this non-generic overload is chosen over Set<T>. It writes "1"
            // or "0" rather than bool.ToString's "True" or "False".
            return Set((int)item, value);
        }

        /// <summary>
        /// Sets the specified samplelist parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(MassLynxSampleListItem item, T value)
        {
            // Unlike the other Set<T> overloads, a null value is skipped here. The set is left
            // unchanged and no exception is raised.
            if (value != null) _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified samplelist parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(MassLynxSampleListItem item, bool value)
        {
            return Set((int)item, value);
        }

        /// <summary>
        /// Sets the specified scan parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(MassLynxScanItem item, T value)
        {
            // As in the lock-mass Set<T>, numbers are formatted with the invariant culture; null
            // throws.
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified Scan parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(MassLynxScanItem item, bool value)
        {
            return Set((int)item, value);
        }

        /// <summary>
        /// Sets the specified header parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(MassLynxHeaderItem item, T value)
        {
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified header parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(MassLynxHeaderItem item, bool value)
        {
            return Set((int)item, value);
        }
        /// <summary>
        /// Sets the specified function definition parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(FunctionDefinition item, MassLynxIonMode value)
        {
            // The int cast routes to Set<T> with T as int. This writes the enum's numeric value,
            // e.g. "2", not its member name, which enum ToString would produce.
            return Set(item, (int)value);
        }
        /// <summary>
        /// Sets the specified function definition parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(FunctionDefinition item, MassLynxFunctionType value)
        {
            // The cast writes the numeric value of MassLynxFunctionType, not its name.
            return Set(item, (int)value);
        }
        /// <summary>
        /// Sets the specified function definition parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(FunctionDefinition item, T value)
        {
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified function definition parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(FunctionDefinition item, bool value)
        {
            return Set((int)item, value);
        }
        /// <summary>
        /// Sets the specified analog parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(AnalogParameter item, T value)
        {
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }
        /// <summary>
        /// Sets the specified analog parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(AnalogParameter item, AnalogTraceType value)
        {
            // The cast writes the numeric value of AnalogTraceType, not its name.
            return Set(item, (int)value);
        }
        /// <summary>
        /// Sets the specified analog parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(AnalogParameter item, bool value)
        {
            return Set((int)item, value);
        }

        /// <summary>
        /// Sets the specified centroid parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set<T>(CentroidParameter item, T value)
        {
            _massLynxParametersProvider.SetParameterValue(_parameters, (int)item, ToText(value));
            return this;
        }

        /// <summary>
        /// Sets the specified smooth parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(SmoothParameter item, int value)
        {
            // Goes to the private int overload, which keys the native set by the raw enum number.
            return Set((int)item, value);
        }
        /// <summary>
        /// Sets the specified smooth parameter to the value given
        /// Returns a reference to itself
        /// </summary>
        public MassLynxParameters Set(SmoothParameter item, SmoothType value)
        {
            // Both the key and the SmoothType value are passed as numbers. The value is stored as
            // its decimal string.
            return Set((int)item, (int)value);
        }

        /// <summary>
        /// Returns the specified header parameter value
        /// </summary>
        public string Get(MassLynxHeaderItem key)
        {
            // Every Get overload funnels into Get(int) with only the numeric key. Keys from
            // different enums with the same number therefore reach the same native entry.
            return Get((int)key);
        }

        /// <summary>
        /// Returns the specified scan parameter value
        /// </summary>
        public string Get(MassLynxScanItem key)
        {
            return Get((int)key);
        }

        /// <summary>
        /// Returns the specified centroid parameter value
        /// </summary>
        public string Get(CentroidParameter key)
        {
            return Get((int)key);
        }

        /// <summary>
        /// Returns the specified autolynx parameter value
        /// </summary>
        public string Get(AutoLynxSettings key)
        {
            return Get((int)key);
        }

        /// <summary>
        /// Returns the specified smooting parameter value
        /// </summary>
        public string Get(SmoothParameter key)
        {
            return Get((int)key);
        }

        /// <summary>
        /// Returns the specified samplelist parameter value
        /// </summary>
        public string Get(MassLynxSampleListItem key)
        {
            return Get((int)key);
        }
        /// <summary>
        /// Returns the specified batch item parameter value
        /// </summary>
        public string Get(MassLynxBatchItem key)
        {
            return Get((int)key);
        }
        /// <summary>
        /// Reads a lock-mass parameter through the same numeric-key path as the other Get
        /// overloads.
        /// </summary>
        public string Get(LockMassParameter key)
        {
            return Get((int)key);
        }
        /// <summary>
        /// Returns an array of master keys in the object
        /// </summary>
        public int[] GetKeys()
        {
            var pKeys = IntPtr.Zero;
            var nKeys = 0;
            // The native call fills both the array pointer and its length.
            _massLynxParametersProvider.GetParameterKeys(_parameters, ref pKeys, ref nKeys);

            // The release flag is passed as false. With nKeys at 0, the handler is asked for an
            // empty conversion.
            _mlArrayHandler.ToArray(ref pKeys, out int[] keys, nKeys, false);
            return keys;
        }

        private string Get(int key)
        {
            var pValue = IntPtr.Zero;
            // The native call fills pValue with a pointer to the value string.
            _massLynxParametersProvider.GetParameterValue(_parameters, key, ref pValue);
            // Converts the native string at pValue into a managed string.
            return _mlStringHandler.ToString(ref pValue);
        }
        /// <summary>
        /// Checks a return code has indicated no error, you may decide to raise an exception
        /// </summary>
        public bool CheckReturnCode(int nCode, bool bThrow = true)
        {
            return _mlCodeHandler.CheckReturnCode(nCode, bThrow);
        }

        /// <summary>
        /// Shared by the typed Set overloads once the key is cast to int. The value is written as
        /// its decimal string, e.g. 5 becomes "5".
        /// </summary>
        private MassLynxParameters Set(int item, int value)
        {
            _massLynxParametersProvider.SetParameterValue(_parameters, item, value.ToString());
            return this;
        }
        private MassLynxParameters Set(int item, bool value)
        {
            // Booleans are stored as "1" and "0", never as "True" or "False".
            _massLynxParametersProvider.SetParameterValue(_parameters, item, value ? "1" : "0");
            return this;
        }
        private static string ToText<T>(T value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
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
        ~MassLynxParameters()
        {
            // Finalizer path: only unmanaged cleanup is wanted here, so disposing is false.
            Dispose(false);
        }

        private void ReleaseManagedResources()
        {
        }

        private void ReleaseUnmangedResources()
        {
            var x = _parameters;
            // Destroys the native parameter set. After this, handles obtained from GetParameters
            // no longer refer to it.
            _massLynxParametersProvider.DestroyParameters(_parameters);
        }

        /// <summary>
        /// This method releases the unmanaged and managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed release runs only when disposing is true. The native handle is released on both
        /// paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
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
