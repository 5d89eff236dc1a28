/*
 * Reads a file's function indices section through a shared VersatileDataPack: section marker,
 * origin for relative positions, function index, then one block per function holding its scan and
 * spectrum indices. One token-driven loop serves three modes: reading everything into dictionaries
 * keyed by function number, reading only up to the first function block, or reading one block into
 * ScanIndex and SpectrumIndex. The two public non-obsolete modes need an origin given to the
 * constructor, and the pack must stand at the token each mode expects first.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
	public class VdxFunctionIndicesSectionReader : VdxFunctionIndicesSection
	{
		protected VersatileDataFileReader fileReader;
		protected VersatileDataPack versatileDataPackReader;

		protected Int64 functionIndicesOrigin;
		protected bool isFunctionIndicesOriginExplicitlySet;

		protected Dictionary<int, VersatileDataIndexReader> scanIndicesDict;
		protected Dictionary<int, VersatileDataIndexReader> spectrumIndicesDict;

		/// <summary>
		/// A negative functionIndicesOrigin, such as the default -1, leaves the origin unset, and
		/// ReadFunctionIndices and ReadScanFunctionIndex then throw. A value of 0 or more marks it
		/// as explicitly set.
		/// </summary>
		public VdxFunctionIndicesSectionReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null, Int64 functionIndicesOrigin = -1)
		{
			this.fileReader = fileReader;

			if (versatileDataPackReader == null)
			{
				versatileDataPackReader = new VersatileDataPack(this.fileReader);
			}
			this.versatileDataPackReader = versatileDataPackReader;

			_functionIndex = new VersatileDataIndexReader(VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex, this.fileReader, this.versatileDataPackReader);
			_scanIndex = null;
			_spectrumIndex = null;

			scanIndicesDict = new Dictionary<int, VersatileDataIndexReader>();
			spectrumIndicesDict = new Dictionary<int, VersatileDataIndexReader>();

			if (0 <= functionIndicesOrigin)
			{
				this.functionIndicesOrigin = functionIndicesOrigin;
				isFunctionIndicesOriginExplicitlySet = true;
			}
		}

		public long FunctionIndicesOrigin
		{
			get { return functionIndicesOrigin; }
		}

		/// <summary>
		/// Runs without the constructor's origin. The origin comes from the stream: either the
		/// Int64 after OriginOfRelativeAddress or the position of the
		/// CurrentPositionAsRelativeOrigin marker.
		/// </summary>
		[Obsolete]
		public void ReadWholeFunctionsIndicesWithScanSpectraIndices(bool hasAlreadyReadBeginOfIndicesSection = false)
		{
			CoreReadFunctionsIndicesWithScanSpectraIndices(ReadingModes.ReadWholeFunctionsWithScanSpectraIndices, hasAlreadyReadBeginOfIndicesSection, -1, false);
		}

		/// <summary>
		/// Reads the section start, origin and function index, then returns just after the first
		/// BeginOfScanFunctionIndicesBlock or at the section's end marker. The first case leaves
		/// the pack where ReadScanFunctionIndex with hasAlreadyReadBeginOfScanFunctionIndices true
		/// continues.
		/// </summary>
		public void ReadFunctionIndices(bool hasAlreadyReadBeginOfIndicesSection = false)
		{
			if (!isFunctionIndicesOriginExplicitlySet)
			{
				throw new VersatileDataPackDataException("The origin of index section is needed.");
			}

			CoreReadFunctionsIndicesWithScanSpectraIndices(ReadingModes.ReadFunctionIndices, hasAlreadyReadBeginOfIndicesSection, -1, true);
		}

		/// <summary>
		/// Reads one block into ScanIndex and SpectrumIndex and returns after its end marker. The
		/// block read is the next one in the stream, and its number comes from the data.
		/// </summary>
		public void ReadScanFunctionIndex(int functionNumber, bool hasAlreadyReadBeginOfScanFunctionIndices = false)
		{
			if (!isFunctionIndicesOriginExplicitlySet)
			{
				throw new VersatileDataPackDataException("The origin of index section is needed.");
			}

			CoreReadFunctionsIndicesWithScanSpectraIndices(ReadingModes.ReadScanFunctionIndex, hasAlreadyReadBeginOfScanFunctionIndices, functionNumber, true);
		}

		private void CoreReadFunctionsIndicesWithScanSpectraIndices(ReadingModes readingController, bool hasAlreadyReadBeginOfIndicesSection, int functionNumber, bool useOrigin)
		{
			bool isSpecialSymbol = false;
			VersatileDataPack.SpecialSymbols specialSymbol;
			Type type;
			object value;

			// With useOrigin, the constructor's origin is the base for every position. Otherwise
			// positions start from 0 and the origin is learned from the stream.
			long relativePositionOrigin = (useOrigin ? functionIndicesOrigin : 0);
			long positionOrigin = relativePositionOrigin;

			int targetFunctionNumber = -1;
			Int64 funcIndicesOrigin = relativePositionOrigin;
			VersatileDataIndexReader scanIndex;
			VersatileDataIndexReader spectrumIndex;

			// The starting state depends on the mode and on whether the caller already consumed
			// the opening marker.
			SequentialState state;
			if (readingController == ReadingModes.ReadScanFunctionIndex)
			{
				state = (hasAlreadyReadBeginOfIndicesSection ? SequentialState.DescriminateFunctionNumber : SequentialState.DescriminateIndexOfFunction);
			}
			else
			{
				state = (hasAlreadyReadBeginOfIndicesSection ? SequentialState.DescriminateFunctionIndicesOrigin : SequentialState.DescriminateStartOfFunctionSection);
			}
			while ((type = versatileDataPackReader.UnpackData(out value)) != null)
			{
				if (type == typeof(VersatileDataPack.SpecialSymbols))
				{
					isSpecialSymbol = true;
					specialSymbol = (VersatileDataPack.SpecialSymbols)value;
				}
				else
				{
					isSpecialSymbol = false;
					specialSymbol = VersatileDataPack.SpecialSymbols.None;
				}

				switch (state)
				{
					case SequentialState.DescriminateStartOfFunctionSection:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BeginOfFunctionIndicesSection)
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}

							state = SequentialState.DescriminateFunctionIndicesOrigin;
						}
						break;

					case SequentialState.DescriminateFunctionIndicesOrigin:
						{
							if (isSpecialSymbol == false)
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}

							switch (specialSymbol)
							{
								case VersatileDataPack.SpecialSymbols.OriginOfRelativeAddress:
									{
										state = SequentialState.ReadIndicesOfFunctionSection;
									}
									break;

								// positionOrigin holds the pack position after the previous token,
								// which is where this marker begins and is the origin WriteIndices
								// records before writing it. When the marker is the first token
								// read, positionOrigin still holds its starting value.
								case VersatileDataPack.SpecialSymbols.CurrentPositionAsRelativeOrigin:
									{
										if (useOrigin)
										{
											funcIndicesOrigin = functionIndicesOrigin;
										}
										else
										{
											funcIndicesOrigin = functionIndicesOrigin = positionOrigin;
										}

										((VersatileDataIndexReader)_functionIndex).ReadIndex(funcIndicesOrigin);

										state = SequentialState.DescriminateIndexOfFunction;
									}
									break;

								case VersatileDataPack.SpecialSymbols.AbsolutePositionIndex:
									{
										throw new NotSupportedException("The absolute position index code is not supported any more.");
									}

								default:
									{
										throw new VersatileDataPackDataException("Data is not function indices section.");
									}
							}
						}
						break;

					// Old layout: the absolute origin follows as an Int64 and overwrites
					// functionIndicesOrigin, even one given to the constructor.
					case SequentialState.ReadIndicesOfFunctionSection:
						{
							if (type != typeof(Int64))
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}

							funcIndicesOrigin = functionIndicesOrigin = (Int64)value;

							((VersatileDataIndexReader)_functionIndex).ReadIndex(funcIndicesOrigin);

							state = SequentialState.DescriminateIndexOfFunction;
						}
						break;

					// After the function index, or after a block's end marker, only the section
					// end or another block start may follow.
					case SequentialState.DescriminateIndexOfFunction:
					case SequentialState.DescriminateNextScanFunctionIndicesBlock:
						{
							if (isSpecialSymbol)
							{
								if (specialSymbol == VersatileDataPack.SpecialSymbols.EndOfFunctionIndicesSection)
								{
									state = SequentialState.ReachedEndOfFunctionSection;
									return;
								}
								else if (specialSymbol == VersatileDataPack.SpecialSymbols.BeginOfScanFunctionIndicesBlock)
								{
									state = SequentialState.DescriminateFunctionNumber;

									targetFunctionNumber = -1;

									if (readingController == ReadingModes.ReadFunctionIndices)
									{
										return;
									}
								}
								else
								{
									throw new VersatileDataPackDataException("Data is not function indices section.");
								}
							}
							else
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}
						}
						break;

					case SequentialState.DescriminateFunctionNumber:
						{
							if (type != typeof(Int32))
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}

							targetFunctionNumber = (Int32)value;

							state = SequentialState.ReadIndicesOfScanFunction;
						}
						break;

					// Both index readers read on from the shared pack, scan index first and then
					// spectrum index, the order WriteIndices writes them. Both resolve positions
					// against funcIndicesOrigin.
					case SequentialState.ReadIndicesOfScanFunction:
						{
							scanIndex = new VersatileDataIndexReader(VersatileDataIndex.VersatileDataIndexTypes.ScanIndex, fileReader, versatileDataPackReader);
							spectrumIndex = new VersatileDataIndexReader(VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex, fileReader, versatileDataPackReader);

							scanIndex.ReadIndex(funcIndicesOrigin, VersatileDataIndex.VersatileDataIndexTypes.ScanIndex);
							spectrumIndex.ReadIndex(funcIndicesOrigin);

							if (readingController == ReadingModes.ReadScanFunctionIndex)
							{
								_scanIndex = scanIndex;
								_spectrumIndex = spectrumIndex;
							}
							else
							{
								// Dictionary.Add throws ArgumentException if a function number
								// appears in two blocks.
								scanIndicesDict.Add(targetFunctionNumber, scanIndex);
								spectrumIndicesDict.Add(targetFunctionNumber, spectrumIndex);
							}

							state = SequentialState.DescriminateEndOfScanFunctionIndicesBlock;
						}
						break;

					case SequentialState.DescriminateEndOfScanFunctionIndicesBlock:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.EndOfScanFunctionIndicesBlock)
							{
								throw new VersatileDataPackDataException("Data is not function indices section.");
							}

							state = SequentialState.DescriminateNextScanFunctionIndicesBlock;

							// Only the single-block mode stops after one block. The others
							// continue until EndOfFunctionIndicesSection, or until UnpackData
							// returns null, which ends the loop without an exception.
							if (readingController == ReadingModes.ReadScanFunctionIndex)
							{
								return;
							}
						}
						break;
				}

				// Updated after every token so the CurrentPositionAsRelativeOrigin case sees where
				// its marker started.
				positionOrigin = versatileDataPackReader.PositionInReadingFile;
			}
		}

		protected enum ReadingModes : int
		{
			ReadWholeFunctionsWithScanSpectraIndices = 0,
			ReadFunctionIndices,
			ReadScanFunctionIndex,
		}

		/// <summary>
		/// The loop assigns every successor by name, so member order carries no meaning;
		/// ReachedEndOfFunctionSection is set just before returning.
		/// </summary>
		protected enum SequentialState : int
		{
			DescriminateStartOfFunctionSection = 0,
			DescriminateFunctionIndicesOrigin,
			ReachedEndOfFunctionSection,
			ReadIndicesOfFunctionSection,
			DescriminateIndexOfFunction,
			DescriminateFunctionNumber,
			ReadIndicesOfScanFunction,
			DescriminateEndOfScanFunctionIndicesBlock,
			DescriminateNextScanFunctionIndicesBlock,
		}
	}
}
