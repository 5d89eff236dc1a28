/*
 * Parses one spectrum record from a versatile data pack stream, either into the peak list and
 * summary fields inherited from VdpSpectrum or as a lazily filtered sequence of peaks.
 * ReadSpectrum and SpectrumPeaksReadEnumerator run the same token-by-token state machine over the
 * shared VersatileDataPack: begin marker, peak count, m/z range, total ion current with base peak,
 * lowest intensity, peak collection and end marker. That is the order
 * VdpSpectrumWriter.WriteSpectrum emits. A token of the wrong kind or type throws
 * VersatileDataPackDataException, so the pack must stand at the spectrum's begin marker.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
	public partial class VdpSpectrumReader : VdpSpectrum
	{
		/// <summary>
		/// Used only to build a pack when none is passed in; the parsing itself reads only through
		/// versatileDataPackReader.
		/// </summary>
		protected VersatileDataFileReader fileReader;
		protected VersatileDataPack versatileDataPackReader;
		/// <summary>Limits that the Peaks enumerator applies.</summary>
		protected float? minimumMz, maximumMz, minimumIntensity;

		/// <summary>
		/// When no pack is given, a new VersatileDataPack is built over fileReader. Passing an
		/// existing one makes this reader share its read position with other readers holding the
		/// same pack.
		/// </summary>
		public VdpSpectrumReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
		{
			this.fileReader = fileReader;

			if (versatileDataPackReader == null)
			{
				versatileDataPackReader = new VersatileDataPack(this.fileReader);
			}
			this.versatileDataPackReader = versatileDataPackReader;
		}

		/// <summary>
		/// Removes in place every peak the predicate rejects. _peaksList exists only after
		/// ReadSpectrum, so calling this first throws NullReferenceException.
		/// </summary>
		internal void KeepPeaks(Predicate<SpectrumPeak> match)
		{
			_peaksList.RemoveAll(p => !match(p));
		}

		/// <summary>
		/// Reads the whole record, replaces _peaksList with a new list and sets the summary fields.
		/// If UnpackData returns null before the end marker, the loop ends without an exception and
		/// the method simply returns.
		/// </summary>
		public void ReadSpectrum()
		{
			const VersatileDataPack.SpecialSymbols accessTokenForSpectrum = VersatileDataPack.SpecialSymbols.BeginOfSpectrum;
			const VersatileDataPack.SpecialSymbols endTokenForSpectrum = VersatileDataPack.SpecialSymbols.EndOfSpectrum;

			bool isSpecialSymbol;
			VersatileDataPack.SpecialSymbols specialSymbol;
			Type type;
			object value;

			// Header values are held in locals and copied to the fields only once the peak
			// collection is reached, so a record that fails earlier leaves the summary fields as
			// they were.
			uint countPeaks = 0U;
			double mzBegin = 0.0;
			double mzEnd = 0.0;
			double totalIonCurrent = 0.0;
			double basePeakIntensity = 0.0;
			double basePeakMz = 0.0;
			double intensityBegin = 0.0;

			// The list is replaced before any token is read, so a failed or truncated read leaves
			// an empty or partly filled list rather than the previous peaks.
			_peaksList = new List<SpectrumPeak>();

			// Each iteration consumes exactly one token and checks it against the single state
			// expected next. Every state names its successor explicitly, so the State member order
			// is not relied on here.
			State state = State.DescriminateStartToken;
			while ((type = versatileDataPackReader.UnpackData(out value)) != null)
			{
				// Classifies the token once so each state can test for a marker without repeating
				// the type check; non-markers get SpecialSymbols.None.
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
					case State.DescriminateStartToken:
						{
							// The first token must be the BeginOfSpectrum marker, so the pack has
							// to stand at the record's start.
							if (isSpecialSymbol == false || specialSymbol != accessTokenForSpectrum)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateBlockDescriptorOfCounts;
						}
						break;

					case State.DescriminateBlockDescriptorOfCounts:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorOfCounts)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateCountPeaks;
						}
						break;

					case State.DescriminateCountPeaks:
						{
							if (type != typeof(uint))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							// Kept to compare with the number of peaks actually unpacked further
							// down.
							countPeaks = (uint)value;

							state = State.DescriminateBlockDescriptorOfMzRange;
						}
						break;

					case State.DescriminateBlockDescriptorOfMzRange:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorForXRange)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateMzBegin;
						}
						break;

					case State.DescriminateMzBegin:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							mzBegin = (double)value;

							state = State.DescriminateMzEnd;
						}
						break;

					case State.DescriminateMzEnd:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							mzEnd = (double)value;

							state = State.DescriminateBlockDescriptorOfTotalAndBasePeak;
						}
						break;

					case State.DescriminateBlockDescriptorOfTotalAndBasePeak:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorForTotalAndBasePeak)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateTotalIonCurrent;
						}
						break;

					case State.DescriminateTotalIonCurrent:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							totalIonCurrent = (double)value;

							state = State.DescriminateBasePeakIntensity;
						}
						break;

					case State.DescriminateBasePeakIntensity:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							basePeakIntensity = (double)value;

							state = State.DescriminateBasePeakMz;
						}
						break;

					case State.DescriminateBasePeakMz:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							basePeakMz = (double)value;

							state = State.DescriminateIntensityRange;
						}
						break;

					case State.DescriminateIntensityRange:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							// The stored value is the lowest intensity. The range's upper end
							// comes from the base peak intensity, not from a separate value.
							intensityBegin = (double)value;

							state = State.DescriminateCollectionOfPeakPointValue;
						}
						break;

					case State.DescriminateCollectionOfPeakPointValue:
						{
							// The whole peak collection arrives as a single token whose value is
							// an enumerable of X/Y float pairs.
							if (type != typeof(IEnumerable<XYSinglePrecisionValue>))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							_mzRange = new ValueRange<double>(mzBegin, mzEnd);
							_intensityRange = new ValueRange<double>(intensityBegin, basePeakIntensity);
							_totalIonCurrent = totalIonCurrent;
							_basePeakIntensity = basePeakIntensity;
							_basePeakMz = basePeakMz;

							// X becomes the peak's m/z and Y its intensity.
							foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
							{
								_peaksList.Add(new SpectrumPeak(p.X, p.Y));
							}

							// The header count must equal the number of peaks unpacked. For
							// example, a header of 3 with 2 pairs throws, after the list already
							// holds those 2.
							if (CountPeaks != countPeaks)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateEndToken;
						}
						break;

					case State.DescriminateEndToken:
						{
							if (isSpecialSymbol == false || specialSymbol != endTokenForSpectrum)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							// Returns right after consuming the end marker, so the next UnpackData
							// call reads whatever follows the record.
							state = State.Completed;
						}
						return;
				}
			}
		}

		/// <summary>
		/// Lazy counterpart of ReadSpectrum: nothing is read until the sequence is enumerated.
		/// Header values are type-checked but discarded, and peaks are streamed out without
		/// touching _peaksList or the summary fields. Every limit is inclusive.
		/// </summary>
		public IEnumerable<SpectrumPeak> SpectrumPeaksReadEnumerator(float? mzLowerLimit = null, float? mzUpperLimit = null, float? intensityCutoff = null)
		{
			const VersatileDataPack.SpecialSymbols accessTokenForSpectrum = VersatileDataPack.SpecialSymbols.BeginOfSpectrum;
			const VersatileDataPack.SpecialSymbols endTokenForSpectrum = VersatileDataPack.SpecialSymbols.EndOfSpectrum;

			bool isSpecialSymbol;
			VersatileDataPack.SpecialSymbols specialSymbol;
			Type type;
			object value;

			// A limit counts only if it has a value that is not NaN and is greater than 0, so
			// null, NaN, 0 or a negative value all mean no limit. For example, mzLowerLimit 0 and
			// mzUpperLimit 500 keep every peak with m/z up to and including 500.
			bool mzLowerLimitIsSpecified = (mzLowerLimit.HasValue && float.IsNaN(mzLowerLimit.Value) == false && 0 < mzLowerLimit.Value);
			bool mzUpperLimitIsSpecified = (mzUpperLimit.HasValue && float.IsNaN(mzUpperLimit.Value) == false && 0 < mzUpperLimit.Value);
			bool intensityCutoffIsSpecified = (intensityCutoff.HasValue && float.IsNaN(intensityCutoff.Value) == false && 0 < intensityCutoff.Value);

			State state = State.DescriminateStartToken;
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
					case State.DescriminateStartToken:
						{
							if (isSpecialSymbol == false || specialSymbol != accessTokenForSpectrum)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateBlockDescriptorOfCounts;
						}
						break;

					case State.DescriminateBlockDescriptorOfCounts:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorOfCounts)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateCountPeaks;
						}
						break;

					case State.DescriminateCountPeaks:
						{
							if (type != typeof(uint))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							// Unlike ReadSpectrum, the count is not kept, so the number of
							// streamed peaks is never compared with it.
							state = State.DescriminateBlockDescriptorOfMzRange;
						}
						break;

					case State.DescriminateBlockDescriptorOfMzRange:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorForXRange)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateMzBegin;
						}
						break;

					case State.DescriminateMzBegin:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateMzEnd;
						}
						break;

					case State.DescriminateMzEnd:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateBlockDescriptorOfTotalAndBasePeak;
						}
						break;

					case State.DescriminateBlockDescriptorOfTotalAndBasePeak:
						{
							if (isSpecialSymbol == false || specialSymbol != VersatileDataPack.SpecialSymbols.BlockDescriptorForTotalAndBasePeak)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateTotalIonCurrent;
						}
						break;

					case State.DescriminateTotalIonCurrent:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateBasePeakIntensity;
						}
						break;

					case State.DescriminateBasePeakIntensity:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateBasePeakMz;
						}
						break;

					case State.DescriminateBasePeakMz:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateIntensityRange;
						}
						break;

					case State.DescriminateIntensityRange:
						{
							if (type != typeof(double))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							state = State.DescriminateCollectionOfPeakPointValue;
						}
						break;

					case State.DescriminateCollectionOfPeakPointValue:
						{
							if (type != typeof(IEnumerable<XYSinglePrecisionValue>))
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}

							// The eight branches cover every combination of the three limits, so
							// each peak is tested only against the limits in force. For example,
							// cutoff 10 with only a lower m/z limit of 100 yields a peak at (100,
							// 10) but not one at (99.9, 50).
							if (intensityCutoffIsSpecified)
							{
								if (mzLowerLimitIsSpecified)
								{
									if (mzUpperLimitIsSpecified)
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (mzLowerLimit.Value <= p.X && p.X <= mzUpperLimit.Value && intensityCutoff.Value <= p.Y)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
									else
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (mzLowerLimit.Value <= p.X && intensityCutoff.Value <= p.Y)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
								}
								else
								{
									if (mzUpperLimitIsSpecified)
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (p.X <= mzUpperLimit.Value && intensityCutoff.Value <= p.Y)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
									else
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (intensityCutoff.Value <= p.Y)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
								}
							}
							else
							{
								if (mzLowerLimitIsSpecified)
								{
									if (mzUpperLimitIsSpecified)
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (mzLowerLimit.Value <= p.X && p.X <= mzUpperLimit.Value)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
									else
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (mzLowerLimit.Value <= p.X)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
								}
								else
								{
									if (mzUpperLimitIsSpecified)
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											if (p.X <= mzUpperLimit.Value)
											{
												yield return new SpectrumPeak(p.X, p.Y);
											}
										}
									}
									else
									{
										foreach (var p in versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>((IEnumerable<XYSinglePrecisionValue>)value))
										{
											// With no limits in force, every pair is yielded.
											yield return new SpectrumPeak(p.X, p.Y);
										}
									}
								}
							}

							// Reached only after the consumer has enumerated the whole collection;
							// stopping the enumeration earlier never reaches the end-marker check.
							state = State.DescriminateEndToken;
						}
						break;

					case State.DescriminateEndToken:
						{
							if (isSpecialSymbol == false || specialSymbol != endTokenForSpectrum)
							{
								throw new VersatileDataPackDataException("Data sequence is unrecognized as a spectrum data.");
							}
						}
						// Ends the sequence after the end marker; a stream that runs out first
						// also ends it, without an exception.
						yield break;
				}
			}
		}

		/// <summary>
		/// Both parsers assign every successor by name, so member order carries no meaning here;
		/// Completed is set only at the end of ReadSpectrum.
		/// </summary>
		private enum State
		{
			DescriminateStartToken = 0,
			DescriminateBlockDescriptorOfCounts,
			Completed,
			DescriminateCountPeaks,
			DescriminateBlockDescriptorOfMzRange,
			DescriminateMzBegin,
			DescriminateMzEnd,
			DescriminateBlockDescriptorOfTotalAndBasePeak,
			DescriminateTotalIonCurrent,
			DescriminateBasePeakIntensity,
			DescriminateBasePeakMz,
			DescriminateIntensityRange,
			DescriminateCollectionOfPeakPointValue,
			DescriminateEndToken,
		}
	}
}
