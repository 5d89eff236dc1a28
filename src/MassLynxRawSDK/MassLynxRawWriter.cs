using System;
using MassLynxRawSDK.Interfaces;
using MassLynxRawSDK.Handlers;
using MassLynxRawSDK.Providers;

namespace MassLynxRawSDK
{
    /// <summary>
    /// Writes out new Masslynx raw data.
    /// Inherits <see cref="IDisposable"/>  thereby needing to be disposed of.
    /// Wrap within <code>using(){}</code>
    /// </summary>
    public class MassLynxRawWriter : IDisposable
    {
        #region Attributes(data)

        /// <summary>
        /// Set once in the constructor; every native call below goes through this provider with the
        /// handle it created.
        /// </summary>
        protected readonly IMassLynxRawWriterProvider _provider;

        /// <summary>
        /// A reference to the unmanaged Masslynx writer.
        /// </summary>
        private readonly IntPtr mlRawWriter = IntPtr.Zero;

        /// <summary>
        /// True once the native writer has been released.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Internal object that handles the health status
        /// of the MassLynxRawReader or MassLynxRawWriter.
        /// </summary>
        private readonly MassLynxCodeHandler mlCodeHandler = new MassLynxCodeHandler(new MassLynxReaderCodeProvider());

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for <see cref="MassLynxRawWriter"/> object.
        /// </summary>
        /// <param name="path">File path to an existing Masslynx raw data.</param>
        /// <exception cref="System.IO.DirectoryNotFoundException"/>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="System.ObjectDisposedException"/>
        public MassLynxRawWriter(string path)
        {
            // The provider must exist before the next line, which uses it to create the native
            // writer.
            _provider = new MassLynxRawWriterProvider();

            // The native call fills the handle through ref. A readonly field can only be passed by
            // ref inside a constructor, so creation has to stay here.
            mlCodeHandler.CheckReturnCode(_provider.CreateRawWriter(ref mlRawWriter, path));
        }

        #endregion

        #region Methods(protected)

        /// <summary>
        /// Checks the returned int code for a Success or Failure code.
        /// </summary>
        /// <param name="nCode">Input return code.</param>
        /// <param name="bThrow">To throw a MassLynxSDKException.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        protected bool CheckReturnCode(int nCode, bool bThrow = true) => mlCodeHandler.CheckReturnCode(nCode, bThrow);

        /// <summary>
        /// Retrieve the native pointer to the Raw writer.
        /// </summary>
        /// <returns>The native raw writer pointer.</returns>
        /// <exception cref="ObjectDisposedException"/>
        protected IntPtr GetRawWriter()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
            return mlRawWriter;
        }

        #endregion

        #region Methods(public)

        /// <summary>
        /// Appends new Acquisition function parameters to the raw writer.
        /// </summary>
        /// <param name="mlParams">Valid raw parameters for a function.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool AppendFunction(MassLynxParameters mlParams)
        {
            // Perform the function with the function parameters.
            return mlCodeHandler.CheckReturnCode(_provider.AppendRawFunction(GetRawWriter(), mlParams.GetParameters()));
        }

        /// <summary>
        /// Appends new acquisition function parameters and the statistics that need to be calculated.
        /// </summary>
        /// <param name="mlParams"></param>
        /// <param name="whichItems"></param>
        /// <returns></returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool AppendFunction(MassLynxParameters mlParams, MassLynxScanItem[] whichItems)
        {
            // The number of scan items.
            int iCount = whichItems.Length;

            // Convert from MassLynxScanItem[] to int[].
            int[] iItems = Array.ConvertAll(whichItems, new Converter<MassLynxScanItem, int>((s) => (int)s));

            // Perform the function with the function and statistics parameters.
            return mlCodeHandler.CheckReturnCode(_provider.AppendRawFunctionWithStats(GetRawWriter(), mlParams.GetParameters(), iItems, iCount));
        }

        /// <summary>
        /// Appends new raw scan data (mass and intensity arrays).
        /// </summary>
        /// <param name="masses">Array of mz values.</param>
        /// <param name="intensities">Array of intensities, this array must have the same number of elements as the mass array.</param>
        /// <param name="fRT">Scan retention time in minutes.</param>
        /// <returns>A boolean indicating failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool AppendScan(float[] masses, float[] intensities, float fRT)
        {
            // Only masses.Length is passed as the point count, so intensities must be the same
            // length: 250 masses need 250 intensities. A null masses array throws before the
            // native call.
            return mlCodeHandler.CheckReturnCode(_provider.AppendRawScan(GetRawWriter(), masses, intensities, masses.Length, fRT));
        }

        /// <summary>
        /// Appends new raw scan data (mass and intensity arrays).
        /// The parameter object will contain all of the statistics required.
        /// </summary>
        /// <param name="masses">Array of mz values.</param>
        /// <param name="intensities">Array of intensities, this array must have the same number of elements as the mass array.</param>
        /// <param name="mlStats">Required stats for scan.</param>
        /// <param name="fRT">Scan retention time in minutes.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool AppendScan(float[] masses, float[] intensities, MassLynxParameters mlStats, float fRT)
        {
            // The point count comes from masses alone, as in the overload above. mlStats carries
            // the per-scan statistics to store with this scan.
            return mlCodeHandler.CheckReturnCode(_provider.AppendRawScanWithStats(GetRawWriter(), masses, intensities, masses.Length, fRT, mlStats.GetParameters()));
        }

        /// <summary>
        /// Sets data header key value pairs.
        /// </summary>
        /// <param name="headerItems"></param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool SetHeader(MassLynxParameters headerItems)
        {
            // Header items are sent as one parameter set from headerItems.
            return mlCodeHandler.CheckReturnCode(_provider.SetRawHeaderItems(GetRawWriter(), headerItems.GetParameters()));
        }

        /// <summary>
        /// Add a new chromatogram (trace), consisting of a time and an intensity array.
        /// </summary>
        /// <param name="traceDefinition">Trace definition for the new trace, an existing ACQUSITION function must be defined as this trace is added to it.</param>
        /// <param name="times">The trace times.</param>
        /// <param name="intensities">The trace intensities, this array must have the same number of elements as the times array</param>
        /// <exception cref="ObjectDisposedException"/>
        public bool AddTrace(MassLynxParameters traceDefinition, float[] times, float[] intensities)
        {
            // times.Length is the point count, so intensities must match it. An acquisition
            // function must already have been appended, so call AppendFunction before this.
            return mlCodeHandler.CheckReturnCode(_provider.AppendRawTrace(GetRawWriter(), traceDefinition.GetParameters(), times, intensities, times.Length));
        }

        /// <summary>
        /// Retrieves the last message from the status message or the readers code handler.
        /// </summary>
        /// <returns>A string containing the last status.</returns>
        /// <exception cref="ObjectDisposedException"/>
        public string GetLastMessage() => mlCodeHandler.GetLastMessage();

        /// <summary>
        /// The last return code from the reader object.
        /// This function allows for debugging.
        /// </summary>
        /// <returns>The last return code from the reader object.</returns>
        /// <exception cref="ObjectDisposedException"/>
        public int GetLastCode() => mlCodeHandler.GetLastCode();

        /// <summary>
        /// Closes the data file, this function MUST be called, so that files required to view acquired data are saved out to disk.
        /// The object can no longer be used once this function is called.
        /// </summary>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        /// <exception cref="ObjectDisposedException"/>
        public bool Close()
        {
            // Files needed to view the data are written only when this runs. Call it before
            // Dispose, and do not use the writer afterwards.
            return mlCodeHandler.CheckReturnCode(_provider.CloseRawWriter(GetRawWriter()));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Alias for <see cref="CheckReturnCode(int)"/>
        /// </summary>
        /// <param name="nCode">Code to check from the native MassLynx call.</param>
        /// <returns>A boolean to indicate failure or success.</returns>
        /// <exception cref="MassLynxSDKException"/>
        private bool CheckReturnCode(int nCode) => mlCodeHandler.CheckReturnCode(nCode, false);

        private void ReleaseManagedResources()
        {
            // dispose of any managed objects here. We do not hold onto any and therefore
            // do not need to handle this memory saving practice.
        }

        /// <summary>
        /// Handles the freeing of the unmanaged c++ code objects.
        /// Specifically the data writer.
        /// </summary>
        private void ReleaseUnmangedResources()
        {
            // Runs from both Dispose(true) and the finalizer.
            if (mlRawWriter != null)
            {
                // This releases the native writer. Saving acquired data is the job of Close, which
                // has to run before this.
                _provider.DestroyRawWriter(mlRawWriter);
            }
        }

        #endregion

        #region Disposers

        /// <summary>
        /// Central clean up for IDisposably interface.
        /// Raw Writer must be made unusable once close is called.
        /// Ensures proper clean up of any managed resources.
        /// Allows the library to know the resource can be recalimed.
        /// </summary>
        public void Dispose()
        {
            // Manual disposal, so managed cleanup is allowed as well as native cleanup.
            Dispose(true);
            // Without this, the finalizer would later call Dispose(false) and destroy the native
            // writer a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// To provide default disposer behaviour.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Managed members are touched only on the Dispose path. During finalization they may
            // already have been collected.
            if (disposing)
            {
                ReleaseManagedResources();
            }

            // Native release happens on both paths, so the writer is freed even if Dispose is
            // never called.
            ReleaseUnmangedResources();
            disposed = true;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Fallback for when Dispose is not called. It never calls Close, so the acquired data is
        /// not saved by this path.
        /// </summary>
        ~MassLynxRawWriter()
        {
            Dispose(false);
        }

        #endregion
    }
}
