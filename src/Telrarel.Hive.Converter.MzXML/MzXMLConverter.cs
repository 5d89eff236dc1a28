/*
 * Gathers supporting types for a data converter: a plain metadata holder, a SAX handler that
 * copies one expected element's attributes into a ControlledVocabulary, range tests on ValueKind
 * codes, a task that applies an offset, a scale and calibration data to a numbered channel through
 * a deferred callback, and a local-maximum peak finder. PrepareWorker must run before GetCallback
 * returns a delegate. That delegate is then invoked with a channel, and any failure inside it
 * shows up only through IsFaulted. PeakFinder works on an aligned copy of its input and reports
 * points that no neighbour within half the window exceeds.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using ValueKind = ArrayLoader.ValueKind;

// ==========================================================================
//  .Net Framework 4.8 対応
// ==========================================================================

// ==========================================================================
//  DocumentInfo
// ==========================================================================

internal sealed class DocumentInfo
{
	private CVID identifier;
	private string title;
	private string subject;
	private string author;
	private bool isPublished;

	/// <summary>
	/// Every argument is routed through its setter, and none is validated, so null strings are
	/// stored as given.
	/// </summary>
	internal DocumentInfo(CVID id, string title, string subject, string author, bool isPublished)
	{
		this.SetIdentifier(id);
		this.SetTitle(title);
		this.SetSubject(subject);
		this.SetAuthor(author);
		this.SetIsPublished(isPublished);
	}

	internal CVID GetIdentifier()
	{
		return this.identifier;
	}

	internal void SetIdentifier(CVID value)
	{
		this.identifier = value;
	}

	internal string GetTitle()
	{
		return this.title;
	}

	internal void SetTitle(string value)
	{
		this.title = value;
	}

	internal string GetSubject()
	{
		return this.subject;
	}

	internal void SetSubject(string value)
	{
		this.subject = value;
	}

	internal string GetAuthor()
	{
		return this.author;
	}

	internal void SetAuthor(string value)
	{
		this.author = value;
	}

	internal bool GetIsPublished()
	{
		return this.isPublished;
	}

	internal void SetIsPublished(bool value)
	{
		this.isPublished = value;
	}
}

// ==========================================================================
//  cvList の cv 要素の SAX
// ==========================================================================

internal sealed class CvHeaderHandler : SaxHandler
{
	private ControlledVocabulary cv;

	internal CvHeaderHandler()
	{
	}

	internal CvHeaderHandler(ref ControlledVocabulary cv)
	{
		this.cv = cv;
	}

	public override bool ShouldCallDelegateStartElementAgain
	{
		get { return true; }
	}

	public override ISaxStatus startElement(string name, ISaxAttributes atts)
	{
		// Only one element name is accepted; any other name throws RawDataAccessException, with
		// the offending name appended to a resolved message.
		if (name != EncodedStrings.Resolve(-29543918))
		{
			throw new RawDataAccessException(MessageStore.ALROLIA520002, (Exception)null, EncodedStrings.Resolve(-29543907) + name, (Exception)null, EncodedStrings.Resolve(-29556115), EncodedStrings.Resolve(-29544332), 26);
		}

		// If atts is not an AttributeList, attributes is null and the null-conditional chains set
		// every field to null instead of throwing.
		AttributeList attributes = atts as AttributeList;

		var idRef = attributes?.GetAttribute(EncodedStrings.Resolve(-29553551))?.Value;
		// Only ID is unescaped; the other three attributes are stored as read, and a missing
		// attribute yields null.
		this.cv.ID = idRef != null ? StringUnescaper.Unescape(idRef) : null;
		this.cv.FullName = attributes?.GetAttribute(EncodedStrings.Resolve(-29543730))?.Value;
		this.cv.Version = attributes?.GetAttribute(EncodedStrings.Resolve(-29554186))?.Value;
		this.cv.URI = attributes?.GetAttribute(EncodedStrings.Resolve(-29543713))?.Value;

		return SaxStatus.Done;
	}
}

// ==========================================================================
//  ValueKind の拡張メソッド
// ==========================================================================

internal static class ValueKindExtensions
{
	public static bool IsDelimiter(this ValueKind kind)
	{
		// Matches code 10 and the inclusive range 15 to 17; for example, 16 gives true and 14
		// gives false.
		if (kind == (ValueKind)10 || (kind >= (ValueKind)15 && kind <= (ValueKind)17))
		{
			return true;
		}

		return false;
	}

	public static bool IsReserved(this ValueKind kind)
	{
		// Matches the inclusive range 30 to 34.
		if (kind >= (ValueKind)30 && kind <= (ValueKind)34)
		{
			return true;
		}

		return false;
	}
}

// ==========================================================================
//  CalculationTask
// ==========================================================================

internal sealed class CalculationTask : IAlroliaChannelValues
{
	/// <summary>
	/// Set only by PrepareWorker and null until it runs.
	/// </summary>
	private Action<IAlroliaChannel> callback;
	private uint number;
	/// <summary>
	/// Applied to the channel only when it has a value.
	/// </summary>
	private uint? offset;
	/// <summary>
	/// Passed to the channel even when it is null.
	/// </summary>
	private double? scale;
	/// <summary>
	/// Set by Execute's catch block; nothing in this class clears it.
	/// </summary>
	private bool isFaulted;

	public CalculationTask()
	{
	}

	internal Action<IAlroliaChannel> GetCallback()
	{
		return this.callback;
	}

	private void SetCallback(Action<IAlroliaChannel> value)
	{
		this.callback = value;
	}

	public uint GetNumber()
	{
		return this.number;
	}

	public void SetNumber(uint value)
	{
		this.number = value;
	}

	public uint? GetOffset()
	{
		return this.offset;
	}

	public void SetOffset(uint? value)
	{
		this.offset = value;
	}

	public double? GetScale()
	{
		return this.scale;
	}

	public void SetScale(double? value)
	{
		this.scale = value;
	}

	public bool IsFaulted
	{
		get { return this.isFaulted; }
		set { this.isFaulted = value; }
	}

	/// <summary>
	/// The callback is chosen by count, not by the arrays' lengths: a count of 0 ignores values and
	/// weights and calibrates with empty arrays. The context holds the same array objects, so
	/// changes made before the callback runs are seen.
	/// </summary>
	internal void PrepareWorker(int count, double[] values, double[] weights)
	{
		WorkerContext context = new WorkerContext();
		context.Owner = this;
		context.Values = values;
		context.Weights = weights;
		if (count == 0)
		{
			this.SetCallback(context.RunEmpty);
			return;
		}

		this.SetCallback(context.RunWithData);
	}

	/// <summary>
	/// Runs the channel parameters through Start, an optional offset, the scale, enabling,
	/// clearing, calibration and Stop, in that order. An exception at any step skips the remaining
	/// steps, including Stop, and only sets IsFaulted.
	/// </summary>
	private void Execute(IAlroliaChannel channel, (double[], double[]) data)
	{
		try
		{
			IAlroliaChannelParams parameters = channel.GetChannelParams(this.GetNumber());
			parameters.Start();
			if (this.GetOffset().HasValue)
			{
				parameters.SetOffset(this.GetOffset());
			}

			parameters.SetScale(this.GetScale());
			parameters.SetEnabled(true);
			parameters.ClearItems();
			parameters.Calibrate(data.Item1, data.Item2, false);
			parameters.Stop();
		}
		catch
		{
			this.IsFaulted = true;
		}
	}

	/// <summary>
	/// Carries the owner and the arrays so that a single-argument method can serve as the Action
	/// callback.
	/// </summary>
	private sealed class WorkerContext
	{
		public CalculationTask Owner;
		public double[] Values;
		public double[] Weights;

		public WorkerContext()
		{
		}

		internal void RunEmpty(IAlroliaChannel channel)
		{
			this.Owner.Execute(channel, (new double[0], new double[0]));
		}

		internal void RunWithData(IAlroliaChannel channel)
		{
			this.Owner.Execute(channel, (this.Values, this.Weights));
		}
	}
}

// ==========================================================================
//  PeakFinder
// ==========================================================================

internal sealed class PeakFinder : ICurveSolver
{
	private int windowSize;

	internal PeakFinder(int windowSize)
	{
		this.windowSize = windowSize;
	}

	public void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs)
	{
		// Passing null means no PeakRecord list is filled.
		IList<PeakRecord> peaks = null;
		this.SolveCurve(xs, ys, out peakXs, out peakYs, ref peaks);
	}

	public void SolveCurve(IList<double> xs, IList<double> ys, out IList<double> peakXs, out IList<double> peakYs, ref IList<PeakRecord> peaks)
	{
		// The outputs are created first, so null or empty input returns empty lists instead of
		// null.
		peakXs = new List<double>();
		peakYs = new List<double>();
		if (xs == null || xs.Count == 0)
		{
			return;
		}

		if (ys == null || ys.Count == 0)
		{
			return;
		}

		// Mismatched counts throw only after both inputs are known to be non-empty.
		if (xs.Count != ys.Count)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501013, (Exception)null, (string)null, new ArgumentException(EncodedStrings.Resolve(-29556468)), EncodedStrings.Resolve(-29556656), EncodedStrings.Resolve(-29556641), 605);
		}

		// For example, window 5 gives 2 and window 4 gives 1. Windows 0 to 2 give 0, which leaves
		// the inner loop empty and makes every point a peak.
		int halfWidth = (this.windowSize - 1) / 2;
		IList<double> alignedXs;
		IList<double> alignedYs;
		SeriesOps.AlignPeaks(xs, ys, out alignedXs, out alignedYs, halfWidth + 1);

		// The first and last halfWidth points are skipped so that i ± j stays in bounds; with 10
		// points and halfWidth 2, i runs from 2 to 7.
		int end = alignedYs.Count - halfWidth;
		for (int i = halfWidth; i < end; i++)
		{
			bool isPeak = true;
			for (int j = 1; j <= halfWidth; j++)
			{
				// Only a strictly larger neighbour disqualifies a point, so every point in a flat
				// run of equal maxima is reported.
				if (alignedYs[i] < alignedYs[i - j] || alignedYs[i] < alignedYs[i + j])
				{
					isPeak = false;
					break;
				}
			}

			if (isPeak)
			{
				peakXs.Add(alignedXs[i]);
				peakYs.Add(alignedYs[i]);
			}
		}

		// The list is filled only when the caller supplies one. It is cleared first, and width,
		// area and noise are set to zero.
		if (peaks != null)
		{
			peaks.Clear();
			for (int k = 0; k < peakXs.Count; k++)
			{
				PeakRecord record = default(PeakRecord);
				record.SetPosition(peakXs[k]);
				record.SetIntensity(peakYs[k]);
				record.SetWidth(0d);
				record.SetArea(0d);
				record.SetNoise(0d);
				peaks.Add(record);
			}
		}
	}
}
