/*
 * Wraps one event: a CeRecord header, a MassEventDetail, integer start and end times, and an
 * optional acquisition mode and m/z. It is built either from those four parts or from a
 * MassEventInfo, and only the MassEventInfo path also fills the mode and m/z. Internal getters
 * forward to the header and detail and convert the stored times to minutes. ToString formats a
 * readable line from these values. Equality and hashing cover all six fields, while Deconstruct
 * returns only the first four.
 */
using System.Text;
using System.Collections.Generic;
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;

internal sealed class MassEventRecord : System.IEquatable<MassEventRecord>
{
	private CeRecord header;

	private MassEventDetail detail;

	private int startTime;

	private int endTime;

	/// <summary>
	/// Stays null unless set. The MassEventInfo constructor always sets it, and the four-argument
	/// constructor leaves it null.
	/// </summary>
	private System.Nullable<Shimadzu.LabSolutions.IO.Generic.AcqModes> analysisMode;

	/// <summary>
	/// The field keeps the integer. ToString divides it by 10000, so 1234567 prints as 123.4567.
	/// </summary>
	private System.Nullable<int> acqModeMz;

	protected System.Type EqualityType => typeof(MassEventRecord);

	public MassEventRecord(CeRecord headerValue, MassEventDetail detailValue, int startTimeValue, int endTimeValue) 
	{
		header = headerValue;
		detail = detailValue;
		startTime = startTimeValue;
		endTime = endTimeValue;
	}

	/// <summary>
	/// Builds the header and detail from the same info and takes StartRt and EndRt as the start and
	/// end times. It then sets the two optional fields.
	/// </summary>
	internal MassEventRecord(MassEventInfo info)
		: this(new CeRecord(info), new MassEventDetail(info), info.StartRt, info.EndRt)
	{
		SetAnalysisMode(new AcqModes?(info.AnalysisMode));
		SetAcqModeMz(new int?(info.AcqModeMz));
	}

	/// <summary>
	/// Unlike Deconstruct, this also copies the mode and m/z, so a clone equals its source.
	/// </summary>
	protected MassEventRecord(MassEventRecord other) 
	{
		header = other.header;
		detail = other.detail;
		startTime = other.startTime;
		endTime = other.endTime;
		analysisMode = other.analysisMode;
		acqModeMz = other.acqModeMz;
	}

	public CeRecord GetHeader()
	{
		return header;
	}

	public void SetHeader(CeRecord value)
	{
		header = value;
	}

	public MassEventDetail GetDetail()
	{
		return detail;
	}

	public void SetDetail(MassEventDetail value)
	{
		detail = value;
	}

	public int GetStartTime()
	{
		return startTime;
	}

	public void SetStartTime(int value)
	{
		startTime = value;
	}

	public int GetEndTime()
	{
		return endTime;
	}

	public void SetEndTime(int value)
	{
		endTime = value;
	}

	internal short GetHeaderCodeA()
	{
		return GetHeader().app();
	}

	internal short GetHeaderCodeB()
	{
		return GetHeader().apr();
	}

	internal short GetHeaderCodeC()
	{
		return GetHeader().GetMcpId();
	}

	internal int GetDetailFirstValue()
	{
		return GetDetail().zr();
	}

	internal int GetDetailSecondValue()
	{
		return GetDetail().zt();
	}

	internal double GetDetailThirdValue()
	{
		return GetDetail().zv();
	}

	/// <summary>
	/// Casts to double before dividing so the fraction survives: 90000 gives 1.5, where integer
	/// division would give 1. The divisor 60000 is the number of milliseconds in one minute.
	/// </summary>
	internal double StartMinutes()
	{
		return (double)GetStartTime() / 60000.0;
	}

	internal double EndMinutes()
	{
		return (double)GetEndTime() / 60000.0;
	}

	internal Shimadzu.LabSolutions.IO.Generic.AcqModes? GetAnalysisMode()
	{
		return analysisMode;
	}

	internal void SetAnalysisMode(Shimadzu.LabSolutions.IO.Generic.AcqModes? value)
	{
		analysisMode = value;
	}

	internal int? GetAcqModeMz()
	{
		return acqModeMz;
	}

	internal void SetAcqModeMz(int? value)
	{
		acqModeMz = value;
	}

	public override string ToString()
	{
		// Formats the header, the detail and both times in minutes. The mode part is added only
		// when the mode has a value. The m/z part is added only when the m/z is non-null and
		// non-zero, so Value is known to exist and is divided by 10000.
		return string.Format(ResourceStrings.GetString(-1556081219), new object[]
		{
			GetHeader(),
			GetDetail(),
			StartMinutes(),
			EndMinutes()
		}) + ((!GetAnalysisMode().HasValue) ? string.Empty : string.Format(ResourceStrings.GetString(-1556081254), GetAnalysisMode())) + ((GetAcqModeMz().GetValueOrDefault() == 0) ? string.Empty : string.Format(ResourceStrings.GetString(-1556081257), (double)GetAcqModeMz().Value / 10000.0));
	}

	protected bool AppendFields(StringBuilder builder)
	{
		// Writes the raw integer times rather than minutes and leaves out the mode and m/z. A null
		// header or detail appends nothing.
		RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(ResourceStrings.GetString(-1556081305));
		builder.Append(GetHeader());
		builder.Append(ResourceStrings.GetString(-1556081294));
		builder.Append(GetDetail());
		builder.Append(ResourceStrings.GetString(-1556081341));
		builder.Append(GetStartTime().ToString());
		builder.Append(ResourceStrings.GetString(-1556081324));
		builder.Append(GetEndTime().ToString());
		return true;
	}

	public static bool operator !=(MassEventRecord left, MassEventRecord right)
	{
		return !(left == right);
	}

	public static bool operator ==(MassEventRecord left, MassEventRecord right)
	{
		return (object)left == right || ((object)left != null && left.Equals(right));
	}

	public override int GetHashCode()
	{
		// Combines the type hash and all six fields with the multiplier, wrapping on overflow. The
		// header and detail contribute through their own GetHashCode, and null fields hash as 0.
		// The setters change the hash.
		return (((((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityType) * -1521134295 + System.Collections.Generic.EqualityComparer<CeRecord>.Default.GetHashCode(header)) * -1521134295 + System.Collections.Generic.EqualityComparer<MassEventDetail>.Default.GetHashCode(detail)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(startTime)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(endTime)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Nullable<Shimadzu.LabSolutions.IO.Generic.AcqModes>>.Default.GetHashCode(analysisMode)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Nullable<int>>.Default.GetHashCode(acqModeMz);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as MassEventRecord);
	}

	public bool Equals(MassEventRecord other)
	{
		return (object)this == other || ((object)other != null && EqualityType == other.EqualityType && EqualityComparer<CeRecord>.Default.Equals(header, other.header) && EqualityComparer<MassEventDetail>.Default.Equals(detail, other.detail) && EqualityComparer<int>.Default.Equals(startTime, other.startTime) && EqualityComparer<int>.Default.Equals(endTime, other.endTime) && EqualityComparer<System.Nullable<Shimadzu.LabSolutions.IO.Generic.AcqModes>>.Default.Equals(analysisMode, other.analysisMode) && EqualityComparer<System.Nullable<int>>.Default.Equals(acqModeMz, other.acqModeMz));
	}

	public MassEventRecord Clone()
	{
		return new MassEventRecord(this);
	}

	/// <summary>
	/// Yields only the four constructor parts. Read the mode and m/z through their getters.
	/// </summary>
	public void Deconstruct(out CeRecord headerValue, out MassEventDetail detailValue, out int startTimeValue, out int endTimeValue)
	{
		headerValue = GetHeader();
		detailValue = GetDetail();
		startTimeValue = GetStartTime();
		endTimeValue = GetEndTime();
	}
}
