using System.Collections.Generic;
using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// This is intended to read the info stored in a VDP measurement with VersatileDataFileReader.
    /// This wrapper is to assist you to access values inside quickly.
    /// </summary>
	public class VdpMeasurementReader : VdpMeasurement
    {
        #region Internal fields

        // internal fields

        /// <summary>
        /// The file reader.
        /// </summary>
        protected VersatileDataFileReader fileReader;

        /// <summary>
        /// The versatile data pack reader.
        /// </summary>
        protected VersatileDataPack versatileDataPackReader;

        /// <summary>
        /// The list of functions read from the file.
        /// </summary>
        protected List<VdpFunction> _wholeFunctions;

        #endregion Internal fields


        #region Constructors, Start Initialize

        // constructors, start initialize

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileReader">VersatileDataFileReader object.</param>
        /// <param name="versatileDataPackReader">VersatileDataPack object.</param>
		public VdpMeasurementReader(VersatileDataFileReader fileReader,
            VersatileDataPack versatileDataPackReader = null)
        {
			// The reader and pack reader are shared by the descriptor, function, and index readers
			// created below, so all of them consume the same stream in order.
			this.fileReader = fileReader;

            // When no pack reader is supplied, one is built on this file reader. Callers that
            // already hold one pass it in so that read positions stay consistent.
            if (versatileDataPackReader == null) versatileDataPackReader = new VersatileDataPack(this.fileReader);
			this.versatileDataPackReader = versatileDataPackReader;

            _measurementDescriptor = new VdpMeasurementDescriptorReader(
                this.fileReader, this.versatileDataPackReader);
			// The index section reader is created up front with -1 and is only filled in if an
			// index section turns up while reading.
			functionIndices = new VdxFunctionIndicesSectionReader(
                this.fileReader,
				this.versatileDataPackReader, -1);
        }

        #endregion Constructors, Start Initialize


        #region Public Properties

        // public properties

        /// <summary>
        /// Gets the list of functions read from the file.
        /// </summary>
		public List<VdpFunction> WholeFunctions { get { return _wholeFunctions; } }
        
        /// <summary>
        /// Gets the count of functions read from the file.
        /// </summary>
        public int CountWholeFunctions { get { return _wholeFunctions.Count; } }

        /// <summary>
        /// Reads whole function / function indices contained in the specified measurement.
        /// hasceed Begin of measurement block mark.
        /// </summary>
        /// <param name="hasAlreadyReadBeginOfMeasurementBlock">
        /// True if VdpMeasurement has already read and asceeded Begin of measurement block.
        /// Otherwise set to false.
        /// </param>
        [Obsolete]
        public void ReadMeasurementWhole(bool hasAlreadyReadBeginOfMeasurementBlock = false)
        {
            VersatileDataPack.SpecialSymbols ss;
            object objUnpacked;
            Type unpackedType;
            bool isSpecialSymbol = false;
            bool hasAlreadyReadFirstFunctionBlock = false;
            // Each call starts a new list, so functions from an earlier read are discarded.
            _wholeFunctions = new List<VdpFunction>();

            // When the caller has already consumed the begin-of-measurement marker, the descriptor
            // and first function are read straight away, and the loop then skips the marker check.
            if (hasAlreadyReadBeginOfMeasurementBlock)
            {
                hasAlreadyReadFirstFunctionBlock = true;

                ((VdpMeasurementDescriptorReader)_measurementDescriptor).ReadMeasurementDescriptor(false);

                VdpFunctionReader funcReader = new VdpFunctionReader(fileReader, versatileDataPackReader);
                // The first function is read with false, while later ones read after a
                // BeginOfFunctionBlock symbol use true. This suggests the flag tells whether that
                // marker has already been consumed.
                funcReader.ReadFunction(false);

                _wholeFunctions.Add(funcReader);
            }

            // The loop runs until UnpackData returns null (no more data) or until
            // EndOfMeasurementBlock returns from the method.
            while ((unpackedType = versatileDataPackReader.UnpackData(out objUnpacked)) != null)
            {
                if (unpackedType == typeof(VersatileDataPack.SpecialSymbols))
                {
                    isSpecialSymbol = true;
                    ss = (VersatileDataPack.SpecialSymbols)objUnpacked;
                }
                else
                {
                    isSpecialSymbol = false;
                    ss = VersatileDataPack.SpecialSymbols.None;
                }

                // The first unpacked item must be BeginOfMeasurementBlock. Anything else means the
                // stream is not at the start of a measurement.
                if (!hasAlreadyReadFirstFunctionBlock)
                {
                    // first sp must be Begin of measurement block
                    if (!isSpecialSymbol || ss != VersatileDataPack.SpecialSymbols.BeginOfMeasurementBlock)
                    {
                        throw new VersatileDataPackDataException("Illegal File Format2.");
                    }

                    hasAlreadyReadFirstFunctionBlock = true;
                    ((VdpMeasurementDescriptorReader)_measurementDescriptor).ReadMeasurementDescriptor(false);

                    VdpFunctionReader funcReader = new VdpFunctionReader(fileReader, versatileDataPackReader);
                    funcReader.ReadFunction(false);

                    _wholeFunctions.Add(funcReader);
                }
                else
                {
                    if (isSpecialSymbol)
                    {
                        switch (ss)
                        {
                            // Reaching the end marker is the normal exit; any symbols after it are
                            // left for the caller.
                            case VersatileDataPack.SpecialSymbols.EndOfMeasurementBlock:

                                return;

                            case VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock:

                                VdpFunctionReader funcReader = new VdpFunctionReader(fileReader, versatileDataPackReader);
                                funcReader.ReadFunction(true);

                                _wholeFunctions.Add(funcReader);
                                break;

                            // The index section can appear between function blocks and is read in
                            // full, including the scan spectra indices.
                            case VersatileDataPack.SpecialSymbols.BeginOfFunctionIndicesSection:
                                ((VdxFunctionIndicesSectionReader)functionIndices).ReadWholeFunctionsIndicesWithScanSpectraIndices(true);

                                break;

                            // Unknown symbols and plain values at block level are treated as a
                            // malformed file rather than being skipped.
                            default:
                                throw new VersatileDataPackDataException("Illegal File Format2.");
                        }
                    }
                    else
                    {
                        throw new VersatileDataPackDataException("Illegal File Format2.");
                    }
                }
            }

        }

        #endregion Public Properties


    }
}
