/*
 * Lazily walks one function block of the shared versatileDataPackReader stream with a small state
 * machine and yields a VdpScanReader for each scan it finds. The block has to open with
 * BeginOfFunctionBlock, after which the function descriptor is read. Next comes either a scan
 * series (BeginOfScanSeriesBlock, any number of BeginOfScanDataBlock scans, then
 * EndOfScanSeriesBlock) or a chromatogram marker, and EndOfFunctionBlock ends the enumeration. An
 * item that the current state does not expect throws VersatileDataPackDataException. The scan
 * readers share this same stream, so each one moves the position that this loop reads from next.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Abf.V2 {
    public partial class VdpFunctionReader : VdpFunction {
        private enum StateMachineOfRead
        {
            AtBoundaryOfFunction,
            PassingFunctionDescriptor,
            AfterRead,
            AtBoundaryOfScan,
            AtBoundaryOfScanSeries,
            ReadingChromatogram
        }

        public IEnumerable<VdpScan> Scans
        {
            get
            {
                VdpFunctionReader functionReader = this;
                // The state is local to each enumeration, so enumerating again starts over at
                // AtBoundaryOfFunction from wherever the stream currently stands.
                StateMachineOfRead state = StateMachineOfRead.AtBoundaryOfFunction;
                // With readFunctionDescOnly set, the descriptor is read before any item is
                // unpacked and the BeginOfFunctionBlock check is skipped. The first item must then
                // already be a scan series marker or a chromatogram marker.
                if (readFunctionDescOnly) {
                    ((VdpFunctionDescriptorReader)functionReader._functionDescriptor).ReadFunctionDescriptor( false );
                    state = StateMachineOfRead.PassingFunctionDescriptor;
                }
                Type type;
                // A null type ends the loop quietly in whatever state it has reached, so a stream
                // that stops early yields the scans read so far and raises no error.
                while ((type = versatileDataPackReader.UnpackData( out object res )) != null) {
                    VersatileDataPack.SpecialSymbols symbol;
                    bool isSpecialSymbol;
                    // Items that are not symbols get the symbol None, so each state below can test
                    // isSpecialSymbol and symbol together.
                    if (type == typeof(VersatileDataPack.SpecialSymbols)) {
                        isSpecialSymbol = true;
                        symbol = (VersatileDataPack.SpecialSymbols)res;
                    }
                    else {
                        isSpecialSymbol = false;
                        symbol = VersatileDataPack.SpecialSymbols.None;
                    }

                    switch (state) {
                        case StateMachineOfRead.AtBoundaryOfFunction: {
                            // find function descriptor
                            if (!isSpecialSymbol || symbol != VersatileDataPack.SpecialSymbols.BeginOfFunctionBlock)
                                throw new VersatileDataPackDataException( "Unable to read the beginning of Function Block" );
                            ((VdpFunctionDescriptorReader)functionReader._functionDescriptor).ReadFunctionDescriptor( false );
                            state = StateMachineOfRead.PassingFunctionDescriptor;
                            break;
                        }
                        case StateMachineOfRead.PassingFunctionDescriptor: {
                            if (isSpecialSymbol) {
                                switch (symbol) {
                                    // The first scan of a series is read here with
                                    // ReadScan(false); each later scan comes after
                                    // BeginOfScanDataBlock and is read with ReadScan(true).
                                    case VersatileDataPack.SpecialSymbols.BeginOfScanSeriesBlock: {
                                        _scanSpectra = new List<VdpScan>();
                                        VdpScanReader scanReader = new VdpScanReader(fileReader, versatileDataPackReader);
                                        scanReader.ReadScan( false );
                                        // Execution pauses here until the consumer asks for the
                                        // next scan, so the stream is not unpacked further until
                                        // then.
                                        yield return scanReader;
                                        state = StateMachineOfRead.AtBoundaryOfScan;
                                        break;
                                    }
                                    // A chromatogram function yields no scans: the chromatogram is
                                    // read into _chromatogram, and after that only
                                    // EndOfFunctionBlock is accepted.
                                    case VersatileDataPack.SpecialSymbols.FunctionContainsChromatogramInsteadOfScanSpectra: {
                                        _chromatogram = new VdpChromatogramReader( this.fileReader, this.versatileDataPackReader );
                                        ((VdpChromatogramReader)_chromatogram).ReadChromatogram();
                                        state = StateMachineOfRead.ReadingChromatogram;
                                        break;
                                    }
                                    default: throw new VersatileDataPackDataException( "Unable to start Retention Time Search Block" );
                                }
                            }
                            else
                                throw new VersatileDataPackDataException( "Unable to start Retention Time Search Block" );
                            break;
                        }
                        case StateMachineOfRead.AtBoundaryOfScan: {
                            if (isSpecialSymbol) {
                                switch (symbol) {
                                    case VersatileDataPack.SpecialSymbols.BeginOfScanDataBlock: {
                                        VdpScanReader scanReader = new VdpScanReader(fileReader, versatileDataPackReader);
                                        scanReader.ReadScan( true );
                                        yield return scanReader;
                                        state = StateMachineOfRead.AtBoundaryOfScan;
                                        break;
                                    }
                                    // Closing the series moves to a state where the only item
                                    // accepted is the end of the function.
                                    case VersatileDataPack.SpecialSymbols.EndOfScanSeriesBlock: {
                                        state = StateMachineOfRead.AtBoundaryOfScanSeries;
                                        break;
                                    }
                                    default: throw new VersatileDataPackDataException( "Unable to start Retention Time Search Block" );
                                }
                            }
                            else
                                throw new VersatileDataPackDataException( "Unable to start Retention Time Search Block" );
                            break;
                        }
                        // After a scan series or a chromatogram the only item accepted is
                        // EndOfFunctionBlock, and it ends the enumeration.
                        case StateMachineOfRead.AtBoundaryOfScanSeries:
                        case StateMachineOfRead.ReadingChromatogram: {
                            if (isSpecialSymbol && symbol == VersatileDataPack.SpecialSymbols.EndOfFunctionBlock) {
                                state = StateMachineOfRead.AfterRead;
                                yield break;
                            }
                            else
                                throw new VersatileDataPackDataException( "Unable to start Retention Time Search Block" );

                        }
                    }

                }
                yield break;
            }
        }

    }
}
