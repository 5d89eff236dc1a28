using System;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Opens Masslynx sample list files (.spl, createsample.xls, ect.).
    /// </summary>
    public class MassLynxSampleList : IDisposable
    {
        #region Attributes (Readonly)

        /// <summary>
        /// The contract implementation for retrieving unmanaged code from the nuget package
        /// </summary>
        private readonly IMassLynxSampleListProvider _massLynxSampleListProvider;

        /// <summary>
        /// Internal object that handles the health status of the <see cref="MassLynxRawSDK.MassLynxSampleList"/>
        /// </summary>
        private readonly MassLynxCodeHandler _mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());

        /// <summary>
        /// String handling object to make unmanaged c++ strings managed c# strings.
        /// This object is better held onto as it will provide storage of previously managed strings in one place.
        /// </summary>
        private readonly MassLynxStringHandler _mlStringHandler = new MassLynxStringHandler();

        /// <summary>
        /// Pointer to the unmanaged object in unmanaged memmory.
        /// </summary>
        private readonly IntPtr _mlSampleList = IntPtr.Zero;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for a <see cref="MassLynxSampleList"/> object.
        /// </summary>
        public MassLynxSampleList(IMassLynxSampleListProvider massLynxSampleListProvider = null)
        {
            // A null argument selects the default native provider. Passing one in lets another
            // implementation stand in for it.
            _massLynxSampleListProvider = massLynxSampleListProvider ?? new MassLynxSampleListProvider();
            // The native call fills the handle through ref, which a readonly field allows only
            // inside a constructor. The alias does not throw, so on failure the object is still
            // built; check GetLastCode.
            CheckReturnCode(_massLynxSampleListProvider.CreateSampleList(ref _mlSampleList));
        }

        #endregion

        #region Methods (public)

        /// <summary>
        /// Retrieves the last message from the status message or the reader status code.
        /// </summary>
        /// <returns>A string containing the last message from MassLynx.</returns>
        public string GetLastMessage() => _mlCodeHandler.GetLastMessage();

        /// <summary>
        /// The last status code from the reader object.
        /// </summary>
        /// <returns>The last return code from the reader object.</returns>
        public int GetLastCode() => _mlCodeHandler.GetLastCode();

        /// <summary>
        /// Adds a new row to the <see cref="MassLynxSampleList"/> with the data provided.
        /// </summary>
        /// <param name="row">New row of data.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        public bool AddRow(MassLynxParameters row)
        {
            // A failed add returns false rather than throwing. The reason is available from
            // GetLastMessage.
            return CheckReturnCode(_massLynxSampleListProvider.AddSampleListRow(_mlSampleList, row.GetParameters()));
        }

        /// <summary>
        /// Overrides the ToString() for <see cref="MassLynxSampleList"/>.
        /// </summary>
        /// <returns>The space seperated text representing the sample list.</returns>
        public override string ToString()
        {
            // Starts at zero and is filled in by the native call.
            IntPtr szText = IntPtr.Zero;
            // The return code is recorded but never thrown, so the conversion below runs even when
            // this call fails.
            CheckReturnCode(_massLynxSampleListProvider.SampleListToString(_mlSampleList, ref szText));
            // Converts the native text into a managed string. It is passed by ref so the handler
            // can work on the pointer itself.
            return _mlStringHandler.ToString(ref szText);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Alias for <see cref="CheckReturnCode(int)"/>
        /// </summary>
        /// <param name="nCode">Code to check from the native MassLynx call.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        private bool CheckReturnCode(int nCode) => _mlCodeHandler.CheckReturnCode(nCode, false);

        /// <summary>
        /// Handles the freeing of the managed resources.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // dispose of any managed objects here. We do not hold onto any and therefore
            // do not need to handle this memory saving practice.
        }

        /// <summary>
        /// Handles the freeing of the unmanaged c++ code objects.
        /// </summary>
        private void ReleaseUnmangedResources()
        {
            // Runs from both Dispose(true) and the finalizer.
            if (_mlSampleList != null)
            {
                // Frees the native sample list created in the constructor.
                _massLynxSampleListProvider.DestroySampleList(_mlSampleList);
            }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Set once the resources have been released.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Central clean up for IDisposably interface.
        /// Ensures proper clean up of any managed resources.
        /// Allows the library to know the resource can be recalimed.
        /// </summary>
        public void Dispose()
        {
            // Manual disposal, so managed cleanup runs too.
            Dispose(true);
            GC.SuppressFinalize(this); // we had to dispose as a created item.
        }

        /// <summary>
        /// To provide default disposer behaviour.
        /// </summary>
        /// <param name="disposing">True if released manually, false by gc finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            // Managed members are touched only when called from Dispose, never from the finalizer.
            if (disposing)
            {
                ReleaseManagedResources();
            }

            // Native release runs on both paths.
            ReleaseUnmangedResources();
        }

        #endregion

        #region Destructor

        /// <summary>
        /// To ensure freeing of unmanaged resource in instance
        /// the garbage collecter was not able to smoothly handle.
        /// </summary>
        ~MassLynxSampleList()
        {
            // Passing false skips managed cleanup, because other managed objects may already be
            // collected when this runs.
            Dispose(false);
        }

        #endregion
    }
}
