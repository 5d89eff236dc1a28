namespace Zenronex.Abf.V2
{
    /// <summary>
    /// This clsss is intended to write ONE measurement to VDP.
    /// You need to write your own code to write multiple functions.
    /// </summary>
	public class VdpMeasurementSeparateWriter : VdpMeasurementWriter
	{
        #region Constructors

        // constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="measurementNumber">Measurement number.</param>
        /// <param name="originalFileName">Original file name.</param>
        /// <param name="parentAbfWriter">The AbfAsVdpWriter object.</param>
        public VdpMeasurementSeparateWriter(int measurementNumber,
            string originalFileName, AbfAsVdpWriter parentAbfWriter)
        {
			// This writer never writes function data itself. The caller writes the functions
			// between WriteMeasurementStart and WriteMeasurementComplete.
			_measurementDescriptor = new VdpMeasurementDescriptorWriter(
                measurementNumber, originalFileName);
            functionIndices = new VdxFunctionIndicesSectionWriter();
            this.parentAbfWriter = parentAbfWriter;
        }

        #endregion Constructors, Start Initialize


        #region Public Methods

        // public methods

        /// <summary>
        /// Writes the beginning of this measurement.
        /// </summary>
        /// <param name="fileWriter">The writer stream to be used to write vesatile data.</param>
		public void WriteMeasurementStart(VersatileDataFileWriter fileWriter)
        {
			// Order matters: the block marker comes first and the descriptor right after it, which
			// is the sequence VdpMeasurementReader expects.
			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfMeasurementBlock);

            ((VdpMeasurementDescriptorWriter)_measurementDescriptor).WriteDescription(fileWriter);
        }

        /// <summary>
        /// Writes the end of this measurement.
        /// </summary>
        /// <param name="fileWriter">The writer stream to be used to write vesatile data.</param>
        /// <returns>The function indices position structure.</returns>
		public VdxPositionValuePair WriteMeasurementComplete(VersatileDataFileWriter fileWriter)
        {
			// flushes unflushed buffers so that we can get correct Position in the next sp.
			fileWriter.WriteBufferAndClear();
			// pos is taken after the flush, so it is the real file offset where the function
			// indices begin. It is returned so the caller can locate them later.
			long pos = fileWriter.Position;

			((VdxFunctionIndicesSectionWriter)functionIndices).WriteIndices(fileWriter);

			fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementBlock);
			fileWriter.WriteBufferAndClear();

            // The pair ties the index offset to this measurement's descriptor for the parent
            // writer's bookkeeping.
            return new VdxPositionValuePair(pos, _measurementDescriptor);
        }

        #endregion Public Methods

	}
}
