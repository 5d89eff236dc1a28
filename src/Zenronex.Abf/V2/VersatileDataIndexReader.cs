/*
 * Reads one index block from a pack into position–descriptor pairs. ReadIndex runs a state machine
 * over the unpacked values. It checks the begin symbol for the index type. For a measurement index
 * it then reads whether positions are absolute or relative to a stored origin. After that it
 * alternates between an Int64 position and a descriptor until the matching end symbol. Each
 * descriptor is read by a reader for its type, which shares the same file reader and pack and so
 * moves the pack past it.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class VersatileDataIndexReader : VersatileDataIndex
    {
        protected VersatileDataFileReader fileReader;
        protected VersatileDataPack versatileDataPackReader;
        /// <summary>
        /// A pack passed in is used as is; otherwise a new one is made over fileReader.
        /// </summary>
        public VersatileDataIndexReader(VersatileDataIndexTypes indexType, VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
        {
            _indexType = indexType;
            this.fileReader = fileReader;
            if (versatileDataPackReader == null)
            {
                versatileDataPackReader = new VersatileDataPack(this.fileReader);
            }
            this.versatileDataPackReader = versatileDataPackReader;
            _positionValuePairsList = new List<VdxPositionValuePair>();
        }

        /// <summary>
        /// Returns on the expected end symbol. It also returns without error when the pack yields
        /// no more values. For function, scan and spectrum entries, originForRelativePosition is
        /// added to every position read. A measurement index may replace it with the origin stored
        /// in the file.
        /// </summary>
        public void ReadIndex(long originForRelativePosition, VersatileDataIndexTypes? alreadyReadBeginOfIndexSymbol = null)
        {
            bool hadReadSymbol = false;
            long relativePosition = 0;
            Type objectTypeRead;
            object dataRead;
            #region 初期化
            VersatileDataPack.SpecialSymbols expectedBeginSymbol = VersatileDataPack.SpecialSymbols.None, expectedEndSymbol = VersatileDataPack.SpecialSymbols.None;
            VersatileDataPack.SpecialSymbols readData = VersatileDataPack.SpecialSymbols.None;
            State state = State.BEGIN_INDEX; // ----------------------
            // A begin symbol already consumed by the caller picks the end symbol and the starting
            // state. It does not change _indexType, which still chooses the descriptor reader in
            // COLLECT_INDEX.
            if (alreadyReadBeginOfIndexSymbol != null)
            {
                switch (alreadyReadBeginOfIndexSymbol)
                {
                    // A measurement index begins with its position marker, so it starts at that
                    // state.
                    case VersatileDataIndexTypes.MeasurementIndex:
                        expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfMeasurementIndexBlock;
                        state = State.DETERMINE_RELATIVE_POSITION_ORIGIN;
                        break;
                    case VersatileDataIndexTypes.FunctionIndex:
                        expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfFunctionIndexBlock;
                        state = State.READ_RELATIVE_ADDRESS;
                        break;
                    case VersatileDataIndexTypes.ScanIndex:
                        expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfScanIndexBlock;
                        state = State.READ_RELATIVE_ADDRESS;
                        break;
                    case VersatileDataIndexTypes.SpectrumIndex:
                        expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfSpectrumIndexBlock;
                        state = State.READ_RELATIVE_ADDRESS;
                        break;
                }
            }                                       // -------------
            #endregion
            // UnpackData returns the type of the value it read; null ends the loop.
            while ((objectTypeRead = versatileDataPackReader.UnpackData(out dataRead)) != null)
            {
                if (objectTypeRead == typeof(VersatileDataPack.SpecialSymbols))
                {
                    hadReadSymbol = true;
                    readData = (VersatileDataPack.SpecialSymbols)dataRead;
                }
                else
                {
                    hadReadSymbol = false;
                    readData = VersatileDataPack.SpecialSymbols.None;
                }

                switch (state)
                {
                    #region ＠ BEGIN_INDEX
                    case State.BEGIN_INDEX:
                        switch (_indexType)
                        {
                            case VersatileDataIndexTypes.MeasurementIndex:
                                expectedBeginSymbol = VersatileDataPack.SpecialSymbols.BeginOfMeasurementIndexBlock;
                                break;
                            case VersatileDataIndexTypes.FunctionIndex:
                                expectedBeginSymbol = VersatileDataPack.SpecialSymbols.BeginOfFunctionIndexBlock;
                                break;
                            case VersatileDataIndexTypes.ScanIndex:
                                expectedBeginSymbol = VersatileDataPack.SpecialSymbols.BeginOfScanIndexBlock;
                                break;
                            case VersatileDataIndexTypes.SpectrumIndex:
                                expectedBeginSymbol = VersatileDataPack.SpecialSymbols.BeginOfSpectrumIndexBlock;
                                break;
                        }
                        // For example, a scan index must open with BeginOfScanIndexBlock. Anything
                        // else, including a value that is not a symbol, throws.
                        if (!(hadReadSymbol && readData == expectedBeginSymbol))
                        {
                            throw new VersatileDataPackDataException("Index Header is invalid.");
                        }

                        // Only a measurement index carries the absolute/relative marker; the other
                        // types go straight to reading positions.
                        state = _indexType == VersatileDataIndexTypes.MeasurementIndex ? State.DETERMINE_RELATIVE_POSITION_ORIGIN : State.READ_RELATIVE_ADDRESS;

                        switch (_indexType)
                        {
                            case VersatileDataIndexTypes.MeasurementIndex:
                                expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfMeasurementIndexBlock;
                                break;
                            case VersatileDataIndexTypes.FunctionIndex:
                                expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfFunctionIndexBlock;
                                break;
                            case VersatileDataIndexTypes.ScanIndex:
                                expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfScanIndexBlock;
                                break;
                            case VersatileDataIndexTypes.SpectrumIndex:
                                expectedEndSymbol = VersatileDataPack.SpecialSymbols.EndOfSpectrumIndexBlock;
                                break;
                        }
                        break;
                    #endregion
                    #region ＠ DETERMINE_RELATIVE_POSITION_ORIGIN
                    case State.DETERMINE_RELATIVE_POSITION_ORIGIN:
                        if (!hadReadSymbol)
                        {
                            throw new VersatileDataPackDataException("File format is invalid.");
                        }
                        switch (readData)
                        {
                            // Relative positions: the next value must be the Int64 origin.
                            case VersatileDataPack.SpecialSymbols.OriginOfRelativeAddress:
                                this.isIndexPositionAbsolute = false;
                                state = State.READ_ORIGIN_OF_RELATIVE_POSITION;
                                break;
                            case VersatileDataPack.SpecialSymbols.CurrentPositionAsRelativeOrigin:
                                throw new NotSupportedException();
                            // Absolute positions: no origin follows, and the positions read are
                            // file positions.
                            case VersatileDataPack.SpecialSymbols.AbsolutePositionIndex:
                                this.isIndexPositionAbsolute = true;
                                state = State.READ_RELATIVE_ADDRESS;
                                break;
                            default:
                                throw new VersatileDataPackDataException("File format is invalid.");
                        }
                        break;
                    #endregion
                    #region ＠ READ_ORIGIN_OF_RELATIVE_POSITION
                    case State.READ_ORIGIN_OF_RELATIVE_POSITION:
                        if (objectTypeRead != typeof(Int64))
                        {
                            throw new VersatileDataPackDataException("File format is invalid.");
                        }

                        // The stored origin replaces the argument for the rest of this call.
                        this.originOfRelativePosition = originForRelativePosition = (Int64)dataRead;
                        state = State.READ_RELATIVE_ADDRESS;
                        break;
                    #endregion
                    #region ＠ READ_RELATIVE_ADDRESS
                    case State.READ_RELATIVE_ADDRESS:
                    case State.COLLECT_MEASUREMENT_INDEX:
                    case State.COLLECT_FUNCTION_INDEX:
                    case State.COLLECT_SCAN_INDEX:
                        // An Int64 is the position of the next entry, and its descriptor follows.
                        // The end symbol finishes the index; any other symbol or value throws.
                        if (objectTypeRead == typeof(Int64))
                        {
                            relativePosition = (Int64)dataRead;
                            state = State.COLLECT_INDEX;
                        }
                        else if (hadReadSymbol)
                        {
                            if (readData == expectedEndSymbol)
                            {
                                return;
                            }
                            else
                            {
                                throw new VersatileDataPackDataException("Invalid index termination found where reading " + this._indexType.ToString());
                            }
                        }
                        else
                        {
                            throw new VersatileDataPackDataException("Invalid index termination found where reading " + this._indexType.ToString());
                        }
                        break;
                    #endregion
                    #region ＠ READ_INDEX
                    // The value unpacked in this pass, the first one after the position, has
                    // already been taken by the loop before the descriptor reader runs.
                    case State.COLLECT_INDEX:
                        switch (_indexType)
                        {
                            case VersatileDataIndexTypes.MeasurementIndex:
                                VdpMeasurementDescriptorReader measurementDescriptor = new VdpMeasurementDescriptorReader(fileReader, versatileDataPackReader);
                                measurementDescriptor.ReadMeasurementDescriptor(true);
                                // With absolute positions the value read is the file position, and
                                // the relative one is derived from the origin; with relative
                                // positions it is the reverse. For example, an origin of 1000 and
                                // a value of 200 give file position 1200 and relative position
                                // 200.
                                if (this.isIndexPositionAbsolute)
                                {
                                    _positionValuePairsList.Add(new VdxPositionValuePairForMeasurement(relativePosition, relativePosition - originForRelativePosition, measurementDescriptor));
                                }
                                else
                                {
                                    _positionValuePairsList.Add(new VdxPositionValuePairForMeasurement(relativePosition + originForRelativePosition, relativePosition, measurementDescriptor));
                                }
                                break;
                            case VersatileDataIndexTypes.FunctionIndex:
                                VdpFunctionDescriptorReader functionDescriptor = new VdpFunctionDescriptorReader(fileReader, versatileDataPackReader);
                                functionDescriptor.ReadFunctionDescriptor(true);
                                // Here the position is origin plus value, whatever the marker.
                                _positionValuePairsList.Add(new VdxPositionValuePair(relativePosition + originForRelativePosition, functionDescriptor));
                                break;
                            case VersatileDataIndexTypes.ScanIndex:
                                // In a scan index, a null Object value in place of a descriptor
                                // records an entry with no descriptor.
                                if (objectTypeRead == typeof(Object) && dataRead == null)
                                {
    #pragma warning disable CS0618
                                    _positionValuePairsList.Add(new VdxPositionValuePair(relativePosition + originForRelativePosition, null));
    #pragma warning restore CS0618
                                }
                                else
                                {
                                    VdpScanDescriptorReader scanDescriptor = new VdpScanDescriptorReader(fileReader, versatileDataPackReader);
                                    scanDescriptor.ReadScanDescriptor(true);
                                    _positionValuePairsList.Add(new VdxPositionValuePair(relativePosition + originForRelativePosition, scanDescriptor));
                                }
                                break;
                            case VersatileDataIndexTypes.SpectrumIndex:
                                VdxSpectrumIndexDescriptorReader spectrumIndexDescriptor = new VdxSpectrumIndexDescriptorReader(fileReader, versatileDataPackReader);
                                spectrumIndexDescriptor.ReadIndexDescriptor(true);
                                _positionValuePairsList.Add(new VdxPositionValuePair(relativePosition + originForRelativePosition, spectrumIndexDescriptor));
                                break;
                        }
                        // Back to waiting for the next position or the end symbol.
                        state = State.READ_RELATIVE_ADDRESS;
                        break;
                        #endregion
                }
                Int64 currentPositionAfterPosition = versatileDataPackReader.PositionInReadingFile;
            }
        }

        private enum State
        {
            BEGIN_INDEX,
            DETERMINE_RELATIVE_POSITION_ORIGIN,
            READ_ORIGIN_OF_RELATIVE_POSITION,
            READ_RELATIVE_ADDRESS,
            COLLECT_MEASUREMENT_INDEX,
            COLLECT_FUNCTION_INDEX,
            COLLECT_SCAN_INDEX,
            COLLECT_INDEX,
        }
    }
}
