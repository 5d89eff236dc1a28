using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    /// <summary>
	/// This clsss is intended to write one measurement to VDP from a List of IFunctionDataProvider.
	/// The caller instantiates List of IFunctionDataProvider and this writes all the function dats at once.
	/// </summary>
	public class VdpMeasurementWholeWriter : VdpMeasurementWriter
	{
        #region Internal fields

        // internal fields
        
        /// <summary>
        /// The list of function data providers.
        /// </summary>
		protected IEnumerable<IFunctionDataProvider> functionsProvider;

        #endregion Internal fields


        #region Constructors

        // constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="measurementNumber">Measurement number.</param>
        /// <param name="originalFileName">Original file name.</param>
        /// <param name="functionsProvider">List of IFunctionDataProvider.</param>
        /// <param name="parentAbfWriter">Parent AbfAsVdpWriter object.</param>
        public VdpMeasurementWholeWriter(int measurementNumber,
            string originalFileName, IEnumerable<IFunctionDataProvider> functionsProvider,
            AbfAsVdpWriter parentAbfWriter)
        {
			_measurementDescriptor = new VdpMeasurementDescriptorWriter(
                measurementNumber, originalFileName);
            // The providers are only enumerated inside WriteMeasurement, so a lazy sequence is
            // evaluated at write time.
            this.functionsProvider = functionsProvider;
            functionIndices = new VdxFunctionIndicesSectionWriter();
            this.parentAbfWriter = parentAbfWriter;
        }

        #endregion Constructors, Start Initialize


        #region Public Methods

        // public methods

        /// <summary>
		/// Writes measurement and function data provided by parent AbfWriter.
		/// </summary>
        /// <param name="fileWriter">The writer stream to be used to write vesatile data.</param>
        /// <returns>The function indices position structure.</returns>
		public VdxPositionValuePair WriteMeasurement(VersatileDataFileWriter fileWriter)
        {					
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfMeasurementBlock);

            ((VdpMeasurementDescriptorWriter)_measurementDescriptor).WriteDescription(fileWriter);

            // Providers that are neither chromatogram nor spectra providers are silently skipped.
            foreach (IFunctionDataProvider fFunc in functionsProvider)
            {
                if (fFunc is IFunctionOfChromatogramDataProvider)
                {
                    IFunctionOfChromatogramDataProvider cFunc = fFunc as IFunctionOfChromatogramDataProvider;

                    VdpFunctionForChromatogramWriter funcChrmWriter = new VdpFunctionForChromatogramWriter(
                        fFunc.FunctionNumber, fFunc.FunctionType, fFunc.TimeRange,
                        cFunc.IsMRM, cFunc.ChromatogramData,
                        this
                    );
                    // The general option setter runs before the chromatogram-specific one, so the
                    // specific setter can override values set by the general one.
                    if (fFunc.OptionParameterSetter != null) fFunc.OptionParameterSetter(funcChrmWriter);
                    if ((fFunc as IFunctionOfChromatogramDataProvider).OptionChromatogramParameterSetter != null)
                        (fFunc as IFunctionOfChromatogramDataProvider).OptionChromatogramParameterSetter(funcChrmWriter);

                    funcChrmWriter.WriteFunctionForChromatogram(fileWriter);
                }
                else if (fFunc is IFunctionOfSpectraDataProvider)
                {
                    // Spectra functions get only the general option setter; no spectra-specific
                    // setter is called.
                    VdpFunctionForSpectraWholeWriter funcSpecWriter = new VdpFunctionForSpectraWholeWriter(
                        fFunc.FunctionNumber, fFunc.FunctionType, fFunc.TimeRange,
                        (fFunc as IFunctionOfSpectraDataProvider).ScanSeriesProvider,
                        this);

                    if (fFunc.OptionParameterSetter != null) fFunc.OptionParameterSetter(funcSpecWriter);

                    funcSpecWriter.WriteFunctionForSpectra(fileWriter);
                }
            }

			// flushes unflushed buffers so that we can get correct Position in the next sp.
			fileWriter.WriteBufferAndClear();
			// The buffer is flushed first so that Position points to where the indices will
			// actually start; unflushed data would make the offset too small.
			long pos = fileWriter.Position;

			((VdxFunctionIndicesSectionWriter)functionIndices).WriteIndices(fileWriter);

			// The end marker follows the indices, matching the reader, which returns on
			// EndOfMeasurementBlock.
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementBlock);
			fileWriter.WriteBufferAndClear();

            return new VdxPositionValuePair(pos, _measurementDescriptor);
		}

        #endregion Public Methods

	}
}
