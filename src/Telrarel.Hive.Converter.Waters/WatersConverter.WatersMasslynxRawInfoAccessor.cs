/*
 * Moves spectrum readings and label values into writer sessions. DictionaryHelpers adds typed
 * labels to a label holder and takes typed values back out of a name-keyed dictionary, optionally
 * removing them. SpectrumInfo is filled through its setters and labels. ApplyCalibration then
 * appends one Session to the writer's list for the spectrum and writes its arrays.
 * SetCalibrationData and ConfigureSegments later find that session again at position ChannelId()-1
 * and write more data into it. Precursor-level-to-track mappings live on the shared
 * AnalysisSession, so each SpectrumInfo sees what earlier spectra recorded there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

internal static class DictionaryHelpers
{
	/// <summary>
	/// Adds the value unconditionally, so zero and default values are stored as labels too.
	/// </summary>
	internal static void SetParameter<T>(ILabelHolder ms, string keyword, T value) where T : struct
	{
		ms.Labels(new LabeledValue<T>(keyword, value, null));
	}

	/// <summary>
	/// A null or empty string adds nothing, so later lookups by this keyword find no label.
	/// </summary>
	internal static void SetParameter(ILabelHolder ms, string keyword, string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			ms.Labels(new LabeledValue<string>(keyword, value, null));
		}
	}

	internal static void SetParameter<T>(ILabelHolder ms, string keyword, T[] value) where T : struct
	{
		ms.Labels(new LabeledValue<T[]>(keyword, value, null));
	}

	/// <summary>
	/// A nullable without a value adds nothing. Otherwise the unwrapped value is stored as a
	/// LabeledValue of T, not of the nullable type, which is the shape TakeValue and
	/// TakeNullableValue test for.
	/// </summary>
	internal static void SetParameter<T>(ILabelHolder ms, string keyword, T? value) where T : struct
	{
		if (value.HasValue)
		{
			ms.Labels(new LabeledValue<T>(keyword, value.Value, null));
		}
	}

	/// <summary>
	/// Matches on DisplayName only, with ordinal string equality, and scans the whole label list on
	/// each call.
	/// </summary>
	internal static bool ContainsKey(this ILabelHolder ms, string keyword)
	{
		string key = keyword;
		return ms.Labels().Any((INamed arg) => arg.DisplayName() == key);
	}

	/// <summary>
	/// Returns the text form of any entry under the keyword, whatever its type, or null when it is
	/// absent. With doRemove the entry is removed only when it is found.
	/// </summary>
	internal static string TakeNullableValue(Dictionary<string, INamed> valueDict, string keyword, bool doRemove)
	{
		if (valueDict.TryGetValue(keyword, out var value))
		{
			if (doRemove)
			{
				valueDict.Remove(keyword);
			}
			return value.ValueText();
		}
		return null;
	}

	/// <summary>
	/// Returns default(T) both when the keyword is missing and when the entry is not an
	/// INamedValue&lt;T&gt;, so a stored 0 and a missing key look alike. A type mismatch also
	/// leaves the entry in place even with doRemove.
	/// </summary>
	internal static T TakeValue<T>(Dictionary<string, INamed> valueDict, string keyword, bool doRemove)
	{
		if (valueDict.TryGetValue(keyword, out var value) && value is INamedValue<T> namedValue)
		{
			if (doRemove)
			{
				valueDict.Remove(keyword);
			}
			return namedValue.Value();
		}
		return default(T);
	}

	/// <summary>
	/// Like TakeValue, but a null result marks a missing or mistyped entry, so stored zeros stay
	/// distinguishable.
	/// </summary>
	internal static T? TakeNullableValue<T>(Dictionary<string, INamed> valueDict, string keyword, bool doRemove) where T : struct
	{
		if (valueDict.TryGetValue(keyword, out var value) && value is INamedValue<T> namedValue)
		{
			if (doRemove)
			{
				valueDict.Remove(keyword);
			}
			return namedValue.Value();
		}
		return null;
	}

	/// <summary>
	/// Only entries stored as a pair of doubles match; anything else returns null and stays in the
	/// dictionary.
	/// </summary>
	internal static (double, double)? TakeRangeValue(Dictionary<string, INamed> valueDict, string keyword, bool doRemove)
	{
		if (valueDict.TryGetValue(keyword, out var value) && value is INamedValue<(double, double)> namedValue)
		{
			if (doRemove)
			{
				valueDict.Remove(keyword);
			}
			return namedValue.Value();
		}
		return default((double, double)?);
	}
}
internal sealed class EmptyMarker
{
}
/// <summary>
/// Per-spectrum record: holds the spectrum's readings, turns them into a Session
/// on the writer, and keeps segment-to-session mapping on the shared context.
/// </summary>
internal sealed class SpectrumInfo : IAcquisitionSettings, ILabelHolder, ILifecycle
{
	/// <summary>
	/// Shared across spectra: holds the writer and settings, the complete and ready flags, the
	/// shared samples and the level-to-track mapping.
	/// </summary>
	protected AnalysisSession context;

	/// <summary>
	/// Returned by ChannelId; a session's track count and its position in the writer's session list
	/// are this number minus one.
	/// </summary>
	private uint scanNumber;

	private uint? startScan;

	private double? retentionTime;

	private AlroliaPolarityTypes polarityType;

	private ushort? precursorLevel;

	private double? precursorMz;

	private AlroliaValueRange<double> isolationRange;

	/// <summary>
	/// Exposed as Threshold and used by AddSession as the session's upper bound.
	/// </summary>
	private double? basePeakIonValue;

	private AlroliaValueRange<double> scanRange;

	private bool? isContinuous;

	/// <summary>
	/// Created on the first non-complete ApplyCalibration and reused by later calls on this
	/// instance; ClearValues does not reset it.
	/// </summary>
	private PeakSummary peakSummary;

	/// <summary>
	/// SetDataItems replaces this with the caller's list itself, so label additions and ClearValues
	/// then act on that list.
	/// </summary>
	private List<INamed> additionalData = new List<INamed>();

	public SpectrumInfo(AnalysisSession masLynxSession)
	{
		context = masLynxSession;
	}

	public uint ChannelId()
	{
		return scanNumber;
	}

	public void SetSpectrumNumber(uint scanNumber)
	{
		this.scanNumber = scanNumber;
	}

	public uint? ScanNumber()
	{
		return startScan;
	}

	public void ScanNumber(uint? value)
	{
		startScan = value;
	}

	public double? RetentionTime()
	{
		return retentionTime;
	}

	public void RetentionTime(double? value)
	{
		retentionTime = value;
	}

	public AlroliaPolarityTypes Polarity()
	{
		return polarityType;
	}

	public void Polarity(AlroliaPolarityTypes value)
	{
		polarityType = value;
	}

	public ushort? PrecursorLevel()
	{
		return precursorLevel;
	}

	public void PrecursorLevel(ushort? value)
	{
		precursorLevel = value;
	}

	public double? PrecursorMz()
	{
		return precursorMz;
	}

	public void PrecursorMz(double? value)
	{
		precursorMz = value;
	}

	public AlroliaValueRange<double> IsolationRange()
	{
		return isolationRange;
	}

	public void IsolationRange(AlroliaValueRange<double> value)
	{
		isolationRange = value;
	}

	public double? Threshold()
	{
		return basePeakIonValue;
	}

	public void Threshold(double? value)
	{
		basePeakIonValue = value;
	}

	public AlroliaValueRange<double> ScanRange()
	{
		return scanRange;
	}

	public void ScanRange(AlroliaValueRange<double> value)
	{
		scanRange = value;
	}

	public List<INamed> Labels()
	{
		return additionalData;
	}

	public void SetDataItems(List<INamed> additionalData)
	{
		this.additionalData = additionalData;
	}

	public bool? IsContinuous()
	{
		return isContinuous;
	}

	public void IsContinuous(bool? value)
	{
		isContinuous = value;
	}

	/// <summary>
	/// Builds the session options from the current readings and appends the session to the writer's
	/// list, which later lookups at ChannelId()-1 rely on. Labels are keyed by DisplayName, so two
	/// labels with the same name make ToDictionary throw before anything is added.
	/// </summary>
	private Session AddSession(bool hasDrift)
	{
		Session session = new Session();
		AnalysisOptions options = session.Options();
		Dictionary<string, INamed> dictionary = Labels().ToDictionary((INamed arg) => arg.DisplayName());
		// Scan 1 gives track 0. The uint is cast before subtracting, so scan 0 gives -1.
		options.SetTrackCount((int)ChannelId() - 1);
		options.SetLowerBound(RetentionTime());
		// When the context is complete, only track, lower bound, named items and tags are set;
		// precursor, range and frame settings and the level mapping are skipped.
		if (!context.GetIsComplete())
		{
			options.SetUpperBound(Threshold());
			options.SetThresholdCode(PrecursorLevel());
			// The start offset is the track recorded for the level one below this precursor level.
			// For example, a level-2 spectrum after a level-1 spectrum on track 4 gets offset 4;
			// level 1 or no level leaves it unset.
			if (TryGetPreviousSection(PrecursorLevel(), out var value))
			{
				options.SetStartOffset(value);
			}
			RecordSection(PrecursorLevel(), options.TrackCount());
			options.SetPolarity(Polarity());
			options.SetMidpoint(PrecursorMz());
			options.SetFrequencyRange(IsolationRange());
			// Frame count is 4 with drift, else 1; SetCalibrationData and ConfigureSegments later
			// overwrite it with 3.
			options.SetFrameCount((uint)(hasDrift ? 4 : 1));
			options.SetAmplitudeRange(ScanRange());
			// Frame size: 4 with drift or when the continuous flag is unknown, otherwise 2 for true
			// and 1 for false.
			options.SetFrameSize((uint)((!hasDrift && IsContinuous().HasValue) ? (IsContinuous().Value ? 2 : 1) : 4));
		}
		options.SetNamedItems(dictionary);
		ApplyTags(options, dictionary);
		context.GetIndex().GetWriter().GetSessions()
			.Add(session);
		return session;
	}

	/// <summary>
	/// Tags are every label except those whose key starts with one resource string or equals one of
	/// the others listed; each kept label maps its key to its ValueText.
	/// </summary>
	private void ApplyTags(AnalysisOptions driftT2, Dictionary<string, INamed> additionalData)
	{
		driftT2.SetTags((from kv in additionalData
			where !kv.Key.StartsWith(ResourceLoader.GetString(1856645176)) && !kv.Key.Equals(ResourceLoader.GetString(1856645132)) && !kv.Key.Equals(ResourceLoader.GetString(1856645142)) && !kv.Key.Equals(ResourceLoader.GetString(1856645113)) && !kv.Key.Equals(ResourceLoader.GetString(1856645068)) && !kv.Key.Equals(ResourceLoader.GetString(1856645078)) && !kv.Key.Equals(ResourceLoader.GetString(1856645028)) && !kv.Key.Equals(ResourceLoader.GetString(1856645004)) && !kv.Key.Equals(ResourceLoader.GetString(1856645018)) && !kv.Key.Equals(ResourceLoader.GetString(1856644969)) && !kv.Key.Equals(ResourceLoader.GetString(1856644987)) && !kv.Key.Equals(ResourceLoader.GetString(1856644941))
			select kv).ToDictionary((KeyValuePair<string, INamed> kv) => kv.Key, (KeyValuePair<string, INamed> kv) => kv.Value.ValueText()));
	}

	/// <summary>
	/// Records which track holds the latest session at this precursor level, with GetFlags holding
	/// the level recorded last. Dropping to a lower level removes entries from the last level down
	/// to the new one: last level 3 with {1:0, 2:5, 3:6} and a new level-2 session on track 9
	/// leaves {1:0, 2:9}. Dropping to level 1 clears everything. Equal or higher levels overwrite
	/// or add just their own entry. A null level changes nothing, not even the flags.
	/// </summary>
	private void RecordSection(ushort? segment, int section)
	{
		if (!segment.HasValue)
		{
			return;
		}
		if (context.GetFlags() > segment.Value)
		{
			if (segment.Value == 1)
			{
				context.GetMapping().Clear();
			}
			else
			{
				for (int num = context.GetFlags(); num >= segment.Value; num--)
				{
					context.GetMapping().Remove(num);
				}
			}
			context.GetMapping().Add((int)segment.Value, section);
		}
		else if (context.GetMapping().ContainsKey(segment.Value))
		{
			context.GetMapping()[segment.Value] = section;
		}
		else
		{
			context.GetMapping().Add(segment.Value, section);
		}
		context.SetFlags(segment.Value);
	}

	/// <summary>
	/// Looks up the level below. A negative stored track counts as absent but is still passed out;
	/// level 1, a null level or a missing key gives -1.
	/// </summary>
	private bool TryGetPreviousSection(ushort? segment, out int section)
	{
		if (!segment.HasValue || segment.Value == 1)
		{
			section = -1;
			return false;
		}
		int key = segment.Value - 1;
		if (context.GetMapping().TryGetValue(key, out var value))
		{
			section = value;
			if (section < 0)
			{
				return false;
			}
			return true;
		}
		section = -1;
		return false;
	}

	/// <summary>
	/// Null arrays are treated as empty. Mismatched lengths throw before any session is added, so a
	/// failed call leaves the writer's list unchanged.
	/// </summary>
	public void ApplyCalibration(double[] mz, double[] intensity, bool isDriftT1 = false)
	{
		if (mz == null)
		{
			mz = new double[0];
		}
		if (intensity == null)
		{
			intensity = new double[0];
		}
		if (mz.Length != intensity.Length)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA502001, null, ResourceLoader.GetString(1856644950), null, ResourceLoader.GetString(1856644894), ResourceLoader.GetString(1856644835), 467);
		}
		Session session = AddSession(isDriftT1);
		AnalysisOptions options = session.Options();
		// In complete mode only intensities are written per session; the first non-empty m/z array
		// is kept once on the context as the shared axis for later sessions.
		if (context.GetIsComplete())
		{
			if (mz.Length != 0 && context.GetSamples() == null)
			{
				context.SetSamples(CompressedHiveWriter.ToSingleArray(mz));
			}
			context.GetIndex().GetWriter().WriteSamples(session, intensity, context.GetIndex().GetSettings().GetSampleFormat());
			return;
		}
		if (peakSummary == null)
		{
			peakSummary = new PeakSummary();
		}
		// Reset before every write so figures from the previous spectrum do not carry over into
		// this one.
		peakSummary.SetPeakMz(0.0);
		peakSummary.SetPeakIntensity(double.MinValue);
		peakSummary.SetTotalIntensity(0.0);
		context.GetIndex().GetWriter().WriteSpectrum(session, mz, intensity, context.GetIndex().GetSettings().GetSpectrumFormat(), peakSummary);
		// The session is marked and given total, peak m/z and peak intensity only when a positive
		// peak m/z came back; otherwise it keeps its defaults.
		if (peakSummary.GetPeakMz() > 0.0)
		{
			options.SetFlagged(true);
			options.SetWeightX(peakSummary.GetTotalIntensity());
			options.SetWeightY(peakSummary.GetPeakMz());
			options.SetWeightZ(peakSummary.GetPeakIntensity());
		}
	}

	/// <summary>
	/// Writes into the session created earlier for this spectrum, found at ChannelId()-1. It throws
	/// when the writer holds fewer sessions than the scan number, e.g. scan 5 with only 4 sessions.
	/// </summary>
	public void SetCalibrationData(double[] mz, double[] intensity)
	{
		if (mz == null)
		{
			mz = new double[0];
		}
		if (intensity == null)
		{
			intensity = new double[0];
		}
		if (mz.Length != intensity.Length)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA502002, null, ResourceLoader.GetString(1856644950), null, ResourceLoader.GetString(1856644741), ResourceLoader.GetString(1856644835), 494);
		}
		if (context.GetIndex().GetWriter().GetSessions().Count < ChannelId())
		{
			throw new RawDataAccessException(MessageStore.ALROLIA502003, null, ResourceLoader.GetString(1856644707), null, ResourceLoader.GetString(1856644741), ResourceLoader.GetString(1856644835), 496);
		}
		Session session = context.GetIndex().GetWriter().GetSessions()[(int)ChannelId() - 1];
		session.Options().SetFrameCount(3u);
		context.GetIndex().GetWriter().WriteCalibration(session, mz, intensity, context.GetIndex().GetSettings().GetSpectrumFormat(), context.GetIsReady());
	}

	/// <summary>
	/// Mode 0 writes index and intensity pairs, which must match in length; mode 1 writes
	/// intensities alone and ignores indexes; any other mode does nothing. Both modes need the
	/// session at ChannelId()-1 to exist and set its frame count to 3.
	/// </summary>
	public void ConfigureSegments(int[] indexes, double[] intensity, double[] param, int mode)
	{
		if (0 == mode)
		{
			if (indexes == null)
			{
				indexes = new int[0];
			}
			if (intensity == null)
			{
				intensity = new double[0];
			}
			if (indexes.Length != intensity.Length)
			{
				throw new RawDataAccessException(MessageStore.ALROLIA502002, null, ResourceLoader.GetString(1856644676), null, ResourceLoader.GetString(1856644613), ResourceLoader.GetString(1856644835), 509);
			}
			if (context.GetIndex().GetWriter().GetSessions().Count < ChannelId())
			{
				throw new RawDataAccessException(MessageStore.ALROLIA502003, null, ResourceLoader.GetString(1856644707), null, ResourceLoader.GetString(1856644613), ResourceLoader.GetString(1856644835), 511);
			}
			Session session = context.GetIndex().GetWriter().GetSessions()[(int)ChannelId() - 1];
			session.Options().SetFrameCount(3u);
			context.GetIndex().GetWriter().WriteIndexedSegments(session, indexes, intensity, param, context.GetIndex().GetSettings().GetSpectrumFormat());
		}
		else if (1 == mode)
		{
			if (intensity == null)
			{
				intensity = new double[0];
			}
			if (context.GetIndex().GetWriter().GetSessions().Count < ChannelId())
			{
				throw new RawDataAccessException(MessageStore.ALROLIA502003, null, ResourceLoader.GetString(1856644707), null, ResourceLoader.GetString(1856644613), ResourceLoader.GetString(1856644835), 521);
			}
			Session session2 = context.GetIndex().GetWriter().GetSessions()[(int)ChannelId() - 1];
			session2.Options().SetFrameCount(3u);
			context.GetIndex().GetWriter().WriteSegments(session2, intensity, param, context.GetIndex().GetSettings().GetSpectrumFormat());
		}
	}

	public void Initialize()
	{
		ClearValues();
	}

	public void Shutdown()
	{
	}

	/// <summary>
	/// Resets readings and labels so the instance can take the next spectrum. The scan number and
	/// peak summary are kept, so a new scan number has to be set separately.
	/// </summary>
	private void ClearValues()
	{
		Labels().Clear();
		ScanNumber(null);
		RetentionTime(null);
		Polarity(default(AlroliaPolarityTypes));
		PrecursorLevel(null);
		PrecursorMz(null);
		IsolationRange(null);
		Threshold(null);
		ScanRange(null);
		IsContinuous(null);
	}

	/// <summary>
	/// Appends to whichever list Labels currently returns, including one passed to SetDataItems.
	/// </summary>
	public void Labels(INamed attributeItem)
	{
		Labels().Add(attributeItem);
	}

	public void Refresh()
	{
	}
}
