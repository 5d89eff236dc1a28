/*
 * Builds chromatogram data from one chunk of an acquisition file, either by reading a stored
 * chromatogram block or by reducing each scan in a scan index to one chromatogram point. The
 * constructor seeks the shared reader to the chunk and uses the chunk's extended flag to choose
 * between two paths: loading a ScanIndex from the data offset, or parsing function blocks that may
 * hold a ready-made point collection. The extraction methods walk the scan index, seek the reader
 * to each entry's offset, decode the spectrum according to the reader's major format version, and
 * reduce it to a point per scan. Every such call moves the shared reader's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Exceptions;

internal sealed class ChromatogramBuilder
{
	/// <summary>
	/// Shared with the caller; every read and seek below moves its position.
	/// </summary>
	private DataReader reader;
	private ChunkInfo chunk;
	/// <summary>
	/// Built only on the extended path by InitializeScans; it stays null otherwise, and the
	/// extraction methods enumerate it directly.
	/// </summary>
	private ScanIndex scanIndex;
	private bool flagged;
	private long dataOffset;
	/// <summary>
	/// Filled only on the non-extended path when the function block holds a stored chromatogram, or
	/// directly in format 3.
	/// </summary>
	private ChromatogramPointCollection pointCollection;
	private List<AcquisitionCondition> conditionList;

	#region コンストラクタ

	/// <summary>
	/// The reader must be positioned at the chunk before either branch reads, hence the seek first;
	/// dataOffset is stored before InitializeScans because that method reads it back through
	/// GetDataOffset.
	/// </summary>
	internal ChromatogramBuilder(DataReader reader, ChunkInfo chunk, long dataOffset)
	{
		this.reader = reader;
		this.chunk = chunk;
		reader.Seek(chunk.GetOffset(), 0);
		if (chunk.GetInfo().GetIsExtended())
		{
			SetDataOffset(dataOffset);
			InitializeScans();
			return;
		}
		ParseFunctionBlocks();
	}
	#endregion

	#region プロパティ

	internal FunctionDescriptorReader GetRunContext()
	{
		return chunk.GetInfo();
	}

	internal bool IsFlagged()
	{
		return flagged;
	}

	internal void SetFlagged(bool value)
	{
		flagged = value;
	}

	internal long GetDataOffset()
	{
		return dataOffset;
	}

	internal void SetDataOffset(long value)
	{
		dataOffset = value;
	}

	internal ChromatogramPointCollection GetPointCollection()
	{
		return pointCollection;
	}

	internal void SetPointCollection(ChromatogramPointCollection value)
	{
		pointCollection = value;
	}

	internal List<AcquisitionCondition> GetConditionList()
	{
		return conditionList;
	}

	internal void SetConditionList(List<AcquisitionCondition> value)
	{
		conditionList = value;
	}

	internal ScanIndex GetScanIndex()
	{
		return scanIndex;
	}

	#endregion

	#region メソッド
	/// <summary>
	/// Replaces any previous index; the base offset comes from dataOffset and is set before
	/// ReadIndex consumes the reader.
	/// </summary>
	internal void InitializeScans()
	{
		scanIndex = new ScanIndex();
		scanIndex.SetBaseOffset(GetDataOffset());
		scanIndex.ReadIndex(reader);
	}

	/// <summary>
	/// Format 2 walks a function descriptor and then an optional chromatogram block; format 3 reads
	/// the chromatogram straight away; any other major version leaves the point collection
	/// untouched.
	/// </summary>
	internal void ParseFunctionBlocks()
	{
		if (reader.GetFormatVersion().Major == 2)
		{
			#region FileFormat == 2

			uint version;

			double beginX = 0;
			double endX = 0;
			double mrmPrecursorMin = 0;
			double mrmPrecursorMax = 0;

			reader.ExpectMarker(BlockMarker.BeginOfFunctionBlock);
			reader.ExpectMarker(BlockMarker.BeginOfFunctionDescriptor);
			// The seven skipped bytes precede the two precursor bounds, which are kept for the CID
			// check further down.
			reader.SkipBytes(7);
			mrmPrecursorMin = reader.ReadDouble();
			mrmPrecursorMax = reader.ReadDouble();
			reader.ReadBool();
			reader.ReadBool();
			// Reads tagged descriptor fields until the next byte is no longer a positive fixint.
			// Known tags are read with their fixed type and discarded; any other tag, including
			// 17, is consumed generically by ReadTypedValue so the stream stays aligned.
			while (reader.IsPositiveFixInt())
			{
				version = reader.ReadUInt();
				if (version == 1u) { reader.ReadString(); }
				else if (version == 2u) { reader.ReadString(); }
				else if (version == 3u) { reader.ReadString(); }
				else if (version == 4u) { reader.ReadDouble(); }
				else if (version == 5u) { reader.ReadDouble(); }
				else if (version == 6u) { reader.ReadDouble(); }
				else if (version == 7u) { reader.ReadString(); }
				else if (version == 8u) { reader.ReadString(); }
				else if (version == 9u) { reader.ReadString(); }
				else if (version == 10u) { reader.ReadDouble(); }
				else if (version == 11u) { reader.ReadString(); }
				else if (version == 12u) { reader.ReadString(); }
				else if (version == 13u) { reader.ReadInt16(); }
				else if (version == 14u) { reader.ReadInt16(); }
				else if (version == 15u) { reader.ReadInt16(); }
				else if (version == 16u) { reader.ReadInt16(); }
				else if (version == 18u) { reader.ReadBool(); }
				else if (version == 19u) { reader.ReadInt16(); }
				else if (version == 20u) { reader.ReadInt16(); }
				else if (version == 21u) { reader.ReadInt16(); }
				else if (version == 22u) { reader.ReadDouble(); }
				else if (version == 23u) { reader.ReadString(); }
				else if (version == 24u) { reader.ReadString(); }
				else if (version == 25u) { reader.ReadDouble(); }
				else if (version == 26u) { reader.ReadDouble(); }
				else if (version == 27u) { reader.ReadUInt(); }
				else if (version == 28u) { reader.ReadDouble().ToString(); }
				else
				{
					object _;
					reader.ReadTypedValue(out _);
				}
			}
			reader.ExpectMarker(BlockMarker.EndOfFunctionDescriptor);

			// 実験条件データが格納されたプロパティ値を精査。CIDスキャンならトランジションを変更するため。
			string exCond;
			// If the key is absent, or its value does not parse as a boolean, isCidScan stays
			// false because TryParse writes false on failure.
			var hasExCondKey = GetRunContext().GetDescription().GetExtraParameters().TryGetValue(StringTable.GetString(-591047206), out exCond);
			var isCidScan = false;
			// 実験条件データが格納されたプロパティ値が指定したキーで見つかったら
			if (hasExCondKey)
			{
				// プロパティ値をブール型と解釈できたら、解釈した値を尊重する
				Boolean.TryParse(exCond, out isCidScan);
			}

			// A scan series here is rejected; if the marker is neither a scan series nor a
			// chromatogram, the method returns without setting a point collection.
			var nextBlockIdentifier = reader.ReadMarker();
			if (nextBlockIdentifier == BlockMarker.BeginOfScanSeriesBlock) { throw new HiveException(StringTable.GetString(-591045321)); }

			if (nextBlockIdentifier == BlockMarker.FunctionContainsChromatogramInsteadOfScanSpectra)
			{
				// directory structure for a function + chromatogram datablock
				reader.ExpectMarker(BlockMarker.BeginOfChromatogram);
				//count
				reader.ExpectMarker(BlockMarker.BlockDescriptorOfCounts);
				// The count is read only to advance past it.
				reader.ReadUInt32();
				//x-range
				reader.ExpectMarker(BlockMarker.BlockDescriptorForXRange);
				beginX = reader.ReadDouble();
				endX = reader.ReadDouble();
				// For a CID scan with a non-zero x-range, each precursor bound that differs from
				// the matching x-range end is added to the description's extra parameters as a
				// string.
				if (isCidScan)
				{
					// CIDスキャンなら

					// CIDスキャンならmrmPrecursorMinが0で、mrmPrecursorMaxが良い感じの値になってるはず
					// そのため0だったらトランジションを記録しない
					if (beginX != 0 || endX != 0)
					{
						// 記録済みのトランジションと追加するトランジションが違ったら追加する
						if (mrmPrecursorMin != beginX) { GetRunContext().GetDescription().GetExtraParameters().Add(StringTable.GetString(-591045353), mrmPrecursorMin.ToString()); } // 漠然と親イオン開始m/zという意味
						if (mrmPrecursorMax != endX) { GetRunContext().GetDescription().GetExtraParameters().Add(StringTable.GetString(-591045369), mrmPrecursorMax.ToString()); } // 漠然と親イオン終端m/zという意味
					}
				}
				//y-range
				reader.ExpectMarker(BlockMarker.BlockDescriptorForYRange);
				// The y-range values overwrite beginX and endX and are not used afterwards; they
				// are read so the chromatogram that follows starts at the right position.
				beginX = reader.ReadDouble();
				endX = reader.ReadDouble();
				SetPointCollection((ChromatogramPointCollection)reader.ReadChromatogram());
				reader.ExpectMarker(BlockMarker.EndOfChromatogram);
				return;
			}
			#endregion
		}
		else if (reader.GetFormatVersion().Major == 3)
		{
			SetPointCollection((ChromatogramPointCollection)reader.ReadChromatogram());
		}
	}

	/// <summary>
	/// Returns the number of spectra.
	/// </summary>
	public int GetScanCount()
	{
		// Returns 0 rather than failing when the chunk took the non-extended path and no index
		// exists.
		return scanIndex != null ? scanIndex.CountEntries() : 0;
	}

	internal ScanSpectrum CreateScanSpectrum(int index)
	{
		// Only major versions 2 and 3 are handled; any other version throws with the requested
		// index embedded in the message.
		if (reader.GetFormatVersion().Major == 2 || reader.GetFormatVersion().Major == 3)
		{
			return new ScanSpectrum(scanIndex[index], reader);
		}
		else
		{
			throw new HiveException($"{StringTable.GetString(-591045129)}{index}{StringTable.GetString(-591047281)}");
		}
	}

	internal int GetScanPointCount(int index)
	{
		if (reader.GetFormatVersion().Major == 2 || reader.GetFormatVersion().Major == 3)
		{
			// Returns the entry metadata's GetMsLevel value for the given index.
			return scanIndex[index].GetMetadata().GetMsLevel();
		}
		else
		{
			throw new HiveException($"{StringTable.GetString(-591045129)}{index}{StringTable.GetString(-591047281)}");
		}
	}

	internal ScanSpectrum CreateScanSpectrumWithSettings(int index)
	{
		if (reader.GetFormatVersion().Major == 2 || reader.GetFormatVersion().Major == 3)
		{
			// Same as CreateScanSpectrum but also passes the coefficients from the chunk's
			// extended description to the spectrum.
			return new ScanSpectrum(scanIndex[index], reader, chunk.GetInfo().GetExtendedDescription().GetCoefficients());
		}
		else
		{
			throw new HiveException($"{StringTable.GetString(-591045129)}{index}{StringTable.GetString(-591047281)}");
		}
	}

	/// <summary>
	/// Builds one point per index entry whose acquisition mode equals the condition and whose
	/// GetMinimumMz has a value; mzRange is passed to MatchesCondition, which tests it against that
	/// GetMinimumMz value. Each point carries the spectrum index, the GetMinimumMz value, the total
	/// ion current and the base-peak intensity.
	/// </summary>
	public SpectrumBasedChromatogramPointCollection GetMatchingChromatogramPoints(AcquisitionCondition acquisitionCondition, ValueRange<double> mzRange)
	{
		if (acquisitionCondition == null) { throw new ArgumentNullException(StringTable.GetString(-591045174)); }
		return (SpectrumBasedChromatogramPointCollection)scanIndex
			.Where(
				delegate (IndexEntry entry)
				{
					return MatchesCondition(entry.GetMetadata(), acquisitionCondition, mzRange) && entry.GetMetadata().GetMinimumMz().HasValue;
				}
			)
			.Select(
				child => new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, child.GetMetadata().GetTotalIonCurrent(), child.GetMetadata().GetBasePeakIntensity())
			)
			.ToArray();
	}

	/// <summary>
	/// Uses the same filter as GetMatchingChromatogramPoints but places the base-peak m/z in the
	/// third slot instead of the total ion current.
	/// </summary>
	public SpectrumBasedChromatogramPointCollection GetFilteredChromatogramPoints(AcquisitionCondition acquisitionCondition, ValueRange<double> mzRange)
	{
		var cond = acquisitionCondition;
		var mzRng = mzRange;
		if (cond == null) { throw new ArgumentNullException(StringTable.GetString(-591045187)); }

		return (SpectrumBasedChromatogramPointCollection)scanIndex
			.Where(
				// スペクトルの条件を制御する
				delegate (IndexEntry entry)
				{
					return MatchesCondition(entry.GetMetadata(), cond, mzRng) && entry.GetMetadata().GetMinimumMz().HasValue;
				}
			)
			.Select(
				child => new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, child.GetMetadata().GetBasePeakMz(), child.GetMetadata().GetBasePeakIntensity())
			)
			.ToArray();

	}

	/// <summary>
	/// Produces one chromatogram per filter option in a single pass over the scans, so each
	/// spectrum is decoded once however many options share it. Every option must be non-null and
	/// carry an extraction range and an acquisition condition, otherwise the method throws before
	/// reading anything.
	/// </summary>
	public SpectrumBasedChromatogramPointCollection[] GetChromatogramsByOptions(ChromatogramFilterOption[] filterOptions)
	{
		if (filterOptions == null || filterOptions.Length == 0) { throw new ArgumentException(StringTable.GetString(-591045200)); }
		foreach (var o in filterOptions)
		{
			if (o == null) { throw new ArgumentNullException(StringTable.GetString(-591045247)); }
			if (o.ExtractMzRange == null) { throw new ArgumentNullException(StringTable.GetString(-591052204)); }
			if (o.AcquisitionCondition == null) { throw new ArgumentNullException(StringTable.GetString(-591052223)); }
		}

		var acqcs = filterOptions.Select(op => op.AcquisitionCondition).Distinct().ToArray(); // スペクトルの取得条件。フィルタオプションにもスペクトルの取得条件が入ってる。
		// The retention-time prefilter is used only when every option has a range; it spans the
		// lowest Min to the highest Max, so ranges [1,3] and [2,5] give [1,5]. If any option has
		// no range, no time prefilter is applied.
		var addRetRng = filterOptions.Any(op => op.RetentionTimeRange == null);
		ValueRange<double> orderedRange = null;
		if (!addRetRng)
		{
			orderedRange = new ValueRange<double>(filterOptions.Min(op => op.RetentionTimeRange.Min), filterOptions.Max(op => op.RetentionTimeRange.Max));
		}

		// filterOptionsの数だけの繰り返し。
		var chromatograms = new List<SpectrumBasedChromatogramPoint>[filterOptions.Length];
		// Each list is sized for the worst case of one point per index entry.
		for (int i = 0; i < chromatograms.Length; i++) { chromatograms[i] = new List<SpectrumBasedChromatogramPoint>(scanIndex.CountEntries()); }

		foreach (var child in scanIndex.Where(
			bh => bh.GetMetadata().GetMinimumMz().HasValue && MatchesAnyCondition(bh.GetMetadata(), acqcs, orderedRange)
			))
		{
			// Each matching entry is read from its own offset, so the reader position left by
			// earlier calls does not matter.
			reader.Seek(child.GetOffset(), 0);
			SpectrumPoint[] points;

			if (reader.GetFormatVersion().Major == 2)
			{
				points = ScanSpectrum.ReadVersion2Points(reader);
			}
			else if (reader.GetFormatVersion().Major == 3)
			{
				uint bw, bin;
				// When the format 3 header decodes, the keys and values are integers scaled by
				// powers of ten, and the extraction bounds are scaled to match instead of decoding
				// each value. For example, with bw 2 a range of 500.0 to 500.5 becomes 50000 to
				// 50050.
				if (reader.TryReadSpectrumHeader(out bw, out bin, out int[] bd3NoiseMasterKeyEncoded, out int[] bd3NoiseMasterValueEncoded)) // ver.3.
				{
					var pw = Math.Pow(10, bw); //bwの10のべき乗
					var pi = Math.Pow(10, bin); //binの10のべき乗

					for (int i = 0; i < filterOptions.Length; i++) // filterOptionsの数だけループを回す。
					{
						var option = filterOptions[i];
						// The prefilter only checked that some option matches, so each option
						// re-checks its own condition and time range here.
						if (option.AcquisitionCondition != child.GetMetadata().GetAcquisitionMode()) { continue; }
						if (option.RetentionTimeRange != null)
						{
							if (!option.RetentionTimeRange.ContainsValue(child.GetMetadata().GetMinimumMz().Value))
							{
								continue;
							}
						}
						var peakIntensity = int.MinValue;
						var peakMz = 0;
						var sumIntensity = 0;
						var pmin = option.ExtractMzRange.Min * pw;
						var pmax = option.ExtractMzRange.Max * pw;
						// The break on a key above pmax assumes the keys ascend; the loop keeps
						// the most intense key and sums all values in range.
						for (int q = 0; q < bd3NoiseMasterKeyEncoded.Length; q++)
						{
							if (bd3NoiseMasterKeyEncoded[q] < pmin) { continue; } // ループを読み飛ばす。
							else if (bd3NoiseMasterKeyEncoded[q] > pmax) { break; } // ループから抜ける。
							{
								if (peakIntensity < bd3NoiseMasterValueEncoded[q])
								{
									peakIntensity = bd3NoiseMasterValueEncoded[q];
									peakMz = bd3NoiseMasterKeyEncoded[q];
								}
								sumIntensity += bd3NoiseMasterValueEncoded[q];
							}
						}

						// The summed intensity is divided by 10^bin and the peak key by 10^bw to
						// return to real units; with no key in range both are 0.
						chromatograms[i].Add(
							new SpectrumBasedChromatogramPoint(
								child.GetMetadata().GetSpectrumIndex(),
								child.GetMetadata().GetMinimumMz().Value,//時間	time
								sumIntensity / pi, //強度 intensity
								peakMz / pw
							)
						);
					}
					// Points for this scan are already added, so the shared point loop below is
					// skipped.
					continue;
				}
				else
				{
					// If the format 3 header does not decode, the spectrum is read as plain points
					// and handled like format 2.
					points = reader.ReadSpectrum();
				}


			}
			else { throw new HiveException(StringTable.GetString(-591052252)); }

			// EN:Add the spectra by a difference of the extraction m/z range.
			for (int i = 0; i < filterOptions.Length; i++)
			{
				var option = filterOptions[i];
				if (option.AcquisitionCondition != child.GetMetadata().GetAcquisitionMode()) { continue; }
				if (option.RetentionTimeRange != null)
				{
					if (!option.RetentionTimeRange.ContainsValue(child.GetMetadata().GetMinimumMz().Value))
					{
						continue;
					}
				}

				var extractMzMaxIntensity = Double.MinValue;
				double extractMz = 0;

				var extractMzSumIntensity = (double)0;

				// Points are assumed sorted by X; the loop stops at the first point past the
				// range. With no point in range the sum is 0 and the m/z is 0.
				foreach (var point in points)
				{
					if (point.X < option.ExtractMzRange.Min) { continue; }
					else if (point.X > option.ExtractMzRange.Max) { break; }
					{
						if (extractMzMaxIntensity < point.Intensity)
						{
							extractMzMaxIntensity = point.Intensity;
							extractMz = point.X;
						}
						extractMzSumIntensity += point.Intensity;
					}
				}

				chromatograms[i].Add(
					new SpectrumBasedChromatogramPoint(
						 child.GetMetadata().GetSpectrumIndex(),
						 child.GetMetadata().GetMinimumMz().Value,
						 extractMzSumIntensity,
						 extractMz
						 )
				);
			}
		}
		// Each list is converted to a collection in the same order as filterOptions.
		return chromatograms.Select(child => (SpectrumBasedChromatogramPointCollection)child).ToArray();
	}

	/// <summary>
	/// Linear interpolation.
	/// </summary>
	public SpectrumBasedChromatogramPointCollection GetPeakChromatogramPoints(ValueRange<double> extractMzRange, float[] masses)
	{
		// XIC functions are refused before any scan is read.
		if (GetRunContext().GetExtendedDescription().GetFunctionType() == AnalysisKind.Xic)
		{
			throw new InvalidOperationException(StringTable.GetString(-591052274));
		}

		var chromatogram = new List<SpectrumBasedChromatogramPoint>(scanIndex.CountEntries());

		foreach (var child in scanIndex)
		{
			if (!child.GetMetadata().GetMinimumMz().HasValue) { continue; }

			reader.Seek(child.GetOffset(), 0);
			SpectrumPoint[] points;
			// When masses is given, the reader pairs those m/z values with the stored intensities
			// instead of decoding them.
			if (masses == null)
			{
				if (reader.GetFormatVersion().Major == 2) { points = ScanSpectrum.ReadVersion2Points(reader); }
				else { points = reader.ReadSpectrum(); }

			}
			else { points = reader.ZipWithIntensities(masses); }

			var fg = false;
			var sum = (double)0;
			var idxIntensityMax = (double)-1;
			var intensityMax = Double.MinValue;
			var extractMin = extractMzRange.Min;
			var extractMax = extractMzRange.Max;
			// An empty spectrum, or a range lying fully outside the point span, gives intensity 0
			// at x -1.
			if (points.Length == 0 || extractMax < points[0].X || extractMin > points[points.Length - 1].X)
			{
				// arrayの個数が0個か、解析対象のm/z rangeがデータ点の範囲から外れていたら
				chromatogram.Add(new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, sum, idxIntensityMax));
				continue;
			}
			// Integrates the points over the extraction range with the trapezoid rule, using
			// interpolated values at the range ends, then divides by the covered width to get a
			// mean intensity; idxIntensityMax tracks the x of the highest value. For points
			// (1,10),(2,20),(3,30) and range 1.5 to 2.5, the result is (8.75 + 11.25) / 1 = 20,
			// with the maximum 25 at 2.5.
			for (var i = 0; i < points.Length; i++)
			{
				// Reaching the last point means the range end lies beyond the data, so the sum is
				// divided by the span actually covered; a single point uses its intensity as is.
				if (i == points.Length - 1)
				{
					if (fg) { sum = sum / (points[i].X - extractMin); }
					else if (i == 0)
					{
						sum = points[i].Intensity;
					}
					else
					{
						sum = sum / (points[i].X - points[0].X);
					}
					if (points[i].Intensity > intensityMax)
					{
						intensityMax = points[i].Intensity;
						idxIntensityMax = points[i].X;
					}
					break;
				}
				if (points[i + 1].X < extractMin) { continue; }
				else if (points[i].X < extractMin && extractMin <= points[i + 1].X)
				{
					// When both range ends fall inside one interval, the result is the
					// interpolated value for a zero-width range, or otherwise the average of the
					// two end values at their midpoint.
					if (extractMax < points[i + 1].X)
					{
						if (extractMax == extractMin)
						{
							sum = InterpolateIntensity(points[i].X, points[i + 1].X, points[i].Intensity, points[i + 1].Intensity, extractMin);
							idxIntensityMax = extractMin;
							break;
						}
						else
						{
							var y0 = InterpolateIntensity(points[i].X, points[i + 1].X, points[i].Intensity, points[i + 1].Intensity, extractMin); //始点データの時間から始点の時間まで
							var y1 = InterpolateIntensity(points[i].X, points[i + 1].X, points[i].Intensity, points[i + 1].Intensity, extractMax); //始データ点の時間から最大値の時間まで
							sum = (y0 + y1) / 2;
							idxIntensityMax = (extractMax + extractMin) / 2;
							break;
						}
					}
					else
					{
						var y0 = InterpolateIntensity(points[i].X, points[i + 1].X, points[i].Intensity, points[i + 1].Intensity, extractMin);
						sum = (y0 + points[i + 1].Intensity) / 2 * (points[i + 1].X - extractMin);
						// fg records that the integration started at extractMin rather than at the
						// first point, which decides the divisor used later.
						fg = true;
						intensityMax = y0;
						idxIntensityMax = extractMin;
					}
				}
				else
				{
					if (points[i].Intensity > intensityMax)
					{
						intensityMax = points[i].Intensity;
						idxIntensityMax = points[i].X;
					}
					// Closes the integral with the partial trapezoid up to extractMax and
					// normalizes by the covered width.
					if (points[i].X < extractMax && extractMax <= points[i + 1].X)
					{
						var y1 = InterpolateIntensity(points[i].X, points[i + 1].X, points[i].Intensity, points[i + 1].Intensity, extractMax); //最大値から最終データ点のデータの時間まで
						sum = sum + (y1 + points[i].Intensity) / 2 * (extractMax - points[i].X);
						if (fg)
						{
							sum = sum / (extractMax - extractMin);
						}
						else
						{
							sum = sum / (extractMax - points[0].X);
						}
						if (y1 > intensityMax)
						{
							intensityMax = y1;
							idxIntensityMax = extractMax;
						}
						break;
					}
					else
					{
						sum = sum + (points[i].Intensity + points[i + 1].Intensity) / 2 * (points[i + 1].X - points[i].X);
					}
				}
			}
			chromatogram.Add(new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, sum, idxIntensityMax));
		}
		return (SpectrumBasedChromatogramPointCollection)chromatogram;
	}

	/// <summary>
	/// Straight line through (x1,y1) and (x2,y2) evaluated at x; for (1,10),(2,20) at x 1.5 it
	/// gives 15. Equal x1 and x2 divide by zero.
	/// </summary>
	public static double InterpolateIntensity(double x1, double x2, double y1, double y2, double x)
	{
		// 内挿法
		//EN:Linear interpolation
		return y1 + (y2 - y1) / (x2 - x1) * (x - x1);
	}

	/// <summary>
	/// Peak-top
	/// </summary>
	public SpectrumBasedChromatogramPointCollection GetAveragedChromatogramPoints(ValueRange<double> extractMzRange, double tolerance, float[] masses)
	{
		if (extractMzRange == null) { throw new ArgumentNullException(StringTable.GetString(-591052059)); }
		// A zero or negative tolerance is refused because the averaging window would be empty or
		// inverted.
		if (tolerance <= 0) { throw new ArgumentException(StringTable.GetString(-591052072)); }

		var chromatogram = new List<SpectrumBasedChromatogramPoint>(scanIndex.CountEntries());

		foreach (var child in scanIndex)
		{
			if (!child.GetMetadata().GetMinimumMz().HasValue) { continue; }

			reader.Seek(child.GetOffset(), 0);
			SpectrumPoint[] points;
			if (masses == null)
			{
				if (reader.GetFormatVersion().Major == 2) { points = ScanSpectrum.ReadVersion2Points(reader); }
				else { points = reader.ReadSpectrum(); }
			}
			else { points = reader.ZipWithIntensities(masses); }

			if (points.Length == 0)
			{
				chromatogram.Add(new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, 0, -1));
				continue;
			}

			// First pass: finds the most intense point inside the extraction range, relying on
			// ascending X to stop early.
			var max = Double.MinValue;
			var mz = Double.MinValue;
			foreach (var point in points)
			{
				if (point.X < extractMzRange.Min) { continue; }
				else if (point.X > extractMzRange.Max) { break; }
				{
					if (max < point.Intensity)
					{
						max = point.Intensity;
						mz = point.X;
					}
				}
			}

			// No point in range leaves max unchanged, and the scan gets intensity 0 at x -1, as
			// for an empty spectrum.
			if (max == Double.MinValue)
			{
				chromatogram.Add(new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, 0, -1));
			}
			else
			{
				double sum = (double)0;
				var cnt = 0;

				// Second pass averages every point within tolerance of the peak m/z; with
				// tolerance 0.1 and a peak at 500.2, it averages points from 500.1 to 500.3. The
				// peak point itself lies in that window.
				foreach (var point in points)
				{
					if (point.X < mz - tolerance) { continue; }
					else if (point.X > mz + tolerance) { break; }
					{
						sum += point.Intensity;
						cnt++;
					}
				}
				var val = (cnt > 0) ? sum / cnt : (double)0;
				chromatogram.Add(new SpectrumBasedChromatogramPoint(child.GetMetadata().GetSpectrumIndex(), child.GetMetadata().GetMinimumMz().Value, val, mz));
			}
		}
		return (SpectrumBasedChromatogramPointCollection)chromatogram;
	}

	/// <summary>
	/// A null rtRange disables the time check, so only the acquisition mode has to match.
	/// </summary>
	internal bool MatchesCondition(SpectrumDescription description, AcquisitionCondition acqCond, ValueRange<double> rtRange)
	{
		if (description.GetAcquisitionMode() != acqCond) { return false; }

		// 保持時間のフィルタを切る
		if (rtRange != null)
		{
			if (!description.GetMinimumMz().HasValue) { return false; }
			if (!rtRange.ContainsValue(description.GetMinimumMz().Value)) { return false; }
		}
		return true;
	}

	/// <summary>
	/// Same as MatchesCondition but accepts an entry whose mode is any one of the given conditions.
	/// </summary>
	internal bool MatchesAnyCondition(SpectrumDescription description, AcquisitionCondition[] acqCond, ValueRange<double> rtRange)
	{
		if (!acqCond.Contains(description.GetAcquisitionMode())) { return false; }

		// 保持時間のフィルタを切る
		if (rtRange != null)
		{
			if (!description.GetMinimumMz().HasValue) { return false; }
			if (!rtRange.ContainsValue(description.GetMinimumMz().Value)) { return false; }
		}
		return true;
	}

	/// <summary>
	/// Linear search for the entry whose GetMinimumMz value is closest to retentionTime; a null
	/// condition matches every mode. On a tie the first entry wins because the comparison is
	/// strict, and the spectrum index is returned rather than the list position.
	/// </summary>
	public int FindNearestScanNumber(double retentionTime, AcquisitionCondition acquisitionCondition)
	{
		var tolerance = Double.MaxValue;
		var nearestIndex = -1;

		foreach (var child in scanIndex)
		{
			if (acquisitionCondition != null && child.GetMetadata().GetAcquisitionMode() != acquisitionCondition) { continue; }
			if (!child.GetMetadata().GetMinimumMz().HasValue) { continue; }

			var diff = Math.Abs(child.GetMetadata().GetMinimumMz().Value - retentionTime);
			if (diff < tolerance)
			{
				tolerance = diff;
				nearestIndex = child.GetMetadata().GetSpectrumIndex();
			}
		}

		// Thrown when no entry qualified, including an empty index.
		if (nearestIndex < 0) { throw new HiveException(StringTable.GetString(-591052111)); }
		return nearestIndex;
	}
	#endregion
}
