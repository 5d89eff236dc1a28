/*
 * Base for one raw-file conversion run. Derived classes implement ProcessData, and Execute wraps
 * it. It switches the thread to invariant number and date formats, turns the options'
 * analysis-type bit masks into collect flags and zeroes the per-kind counts. While processing,
 * derived code reads the flags, raises the counts and calls WriteCounts, which publishes them and
 * fails when nothing was found. Dispose and the finalizer also restore the saved culture, which
 * does nothing once Execute has already restored it.
 */
using System;
using Telrarel.ALROLIA.Common;

internal abstract class ConversionBase : IDisposable
{
	private System.Globalization.CultureInfo originalCulture;
	private System.Globalization.CultureInfo originalUiCulture;
	protected string sourceLabel;
	private IChannelBank stage;
	private bool convMs;
	private bool convMrm;
	private bool convUvpda;
	private bool convDad;
	private bool convAds;
	private bool convBpc;
	private int ms1GroupCount;
	private int mrmGroupCount;
	private int uvpdaGroupCount;
	private int dadGroupCount;
	protected bool disposed;
	/// <summary>
	/// A default options instance is used until SetConversionOptions replaces it; the collect flags
	/// pick up changes only at the next ApplyAnalysisFlags.
	/// </summary>
	private RawDataConversionOptionsAbs conversionOptions = new RawDataDefaultConversionOptions();
	/// <summary>
	/// Created once and returned by GetConversionResult for the object's lifetime, so callers share
	/// one result instance.
	/// </summary>
	private readonly AlroliaConversionResultDetail retryRsultDetail = new AlroliaConversionResultDetail();

	public abstract void ProcessData(string rawFilePath);

	/// <summary>
	/// Runs one conversion: invariant number and date formats, the collect flags from the options,
	/// fresh counts, then ProcessData; the culture is restored even when it fails.
	/// </summary>
	public void Execute(string rawFilePath)
	{
		SaveInvariantCulture();
		try
		{
			ApplyAnalysisFlags();
			ResetCounts();
			ProcessData(rawFilePath);
		}
		finally
		{
			RestoreCulture();
		}
	}

	protected ConversionBase()
	{
	}

	protected IChannelBank GetStage()
	{
		return stage;
	}

	protected void SetStage(IChannelBank stage)
	{
		this.stage = stage;
	}

	protected bool IsCollectingMs1()
	{
		return convMs;
	}

	protected void SetCollectingMs1(bool convMs)
	{
		this.convMs = convMs;
	}

	protected bool IsCollectingMs2()
	{
		return convMrm;
	}

	protected void SetCollectingMs2(bool convMrm)
	{
		this.convMrm = convMrm;
	}

	protected bool IsCollectingMs3()
	{
		return convUvpda;
	}

	protected void SetCollectingMs3(bool convUvpda)
	{
		this.convUvpda = convUvpda;
	}

	protected bool IsCollectingProfile()
	{
		return convDad;
	}

	protected void SetCollectingProfile(bool convDad)
	{
		this.convDad = convDad;
	}

	protected bool QuanRequested()
	{
		return convAds;
	}

	protected void SetQuanRequested(bool convAds)
	{
		this.convAds = convAds;
	}

	protected bool QuanRatioRequested()
	{
		return convBpc;
	}

	protected void SetQuanRatioRequested(bool convBpc)
	{
		this.convBpc = convBpc;
	}

	protected int GetMs1Count()
	{
		return ms1GroupCount;
	}

	protected void SetMs1Count(int ms1GroupCount)
	{
		this.ms1GroupCount = ms1GroupCount;
	}

	protected int GetMs2Count()
	{
		return mrmGroupCount;
	}

	protected void SetMs2Count(int mrmGroupCount)
	{
		this.mrmGroupCount = mrmGroupCount;
	}

	protected int GetMs3Count()
	{
		return uvpdaGroupCount;
	}

	protected void SetMs3Count(int uvpdaGroupCount)
	{
		this.uvpdaGroupCount = uvpdaGroupCount;
	}

	protected int GetProfileCount()
	{
		return dadGroupCount;
	}

	protected void SetProfileCount(int dadGroupCount)
	{
		this.dadGroupCount = dadGroupCount;
	}

	/// <summary>
	/// True when neither the Ms3 nor the profile flag is set; the Ms1 and Ms2 flags play no part.
	/// </summary>
	protected bool HasNoSpecialCollection()
	{
		return !IsCollectingProfile() && !IsCollectingMs3();
	}

	/// <summary>
	/// Each of these checks needs both the flag and a positive count, so data counted while its
	/// flag is off is ignored.
	/// </summary>
	protected bool HasMs1Data()
	{
		return IsCollectingMs1() && GetMs1Count() > 0;
	}

	protected bool HasMs2Data()
	{
		return IsCollectingMs2() && GetMs2Count() > 0;
	}

	protected bool HasMs3Data()
	{
		return IsCollectingMs3() && GetMs3Count() > 0;
	}

	protected bool HasProfileData()
	{
		return IsCollectingProfile() && GetProfileCount() > 0;
	}

	public RawDataConversionOptionsAbs GetConversionOptions()
	{
		return conversionOptions;
	}

	public void SetConversionOptions(RawDataConversionOptionsAbs conversionOptions)
	{
		this.conversionOptions = conversionOptions;
	}

	public AlroliaConversionResultDetail GetConversionResult()
	{
		return retryRsultDetail;
	}

	public bool ShouldKeepProfileSpectra()
	{
		return GetConversionOptions().KeepProfileSpectra;
	}

	public bool ShouldKeepOnlyMs1Spectra()
	{
		return GetConversionOptions().KeepOnlyMs1Spectra;
	}

	protected AlroliaAnalysisTypes GetAnalysisType()
	{
		return GetConversionOptions().DesiredAnalysisType;
	}

	protected AlroliaQuanAnalysisTypes GetQuanAnalysisType()
	{
		return GetConversionOptions().DesiredQuanAnalysisType;
	}

	/// <summary>
	/// Clones the current culture so its other settings stay, then swaps in invariant number and
	/// date formats; the same clone becomes both current and UI culture. The previous pair is kept
	/// for RestoreCulture.
	/// </summary>
	protected void SaveInvariantCulture()
	{
		originalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
		originalUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
		System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture.Clone() as System.Globalization.CultureInfo;
		cultureInfo.NumberFormat = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
		cultureInfo.DateTimeFormat = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat;
		System.Threading.Thread.CurrentThread.CurrentCulture = (System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo);
	}

	/// <summary>
	/// Each saved culture is cleared after use, so a second call, e.g. from Dispose after Execute,
	/// changes nothing.
	/// </summary>
	protected void RestoreCulture()
	{
		if (originalCulture != null)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = originalCulture;
			originalCulture = null;
		}
		if (originalUiCulture != null)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = originalUiCulture;
			originalUiCulture = null;
		}
	}

	protected void ResetCounts()
	{
		SetMs1Count(0);
		SetMs2Count(0);
		SetMs3Count(0);
		SetProfileCount(0);
	}

	/// <summary>
	/// The four counts are written to the bounds before the check, so the bounds hold zeros even
	/// when it throws. Counts 0,0,0,0 throw, while 0,3,0,0 pass.
	/// </summary>
	protected void WriteCounts(IRegionBounds progress)
	{
		progress.Left(GetMs1Count());
		progress.Top(GetMs2Count());
		progress.Right(GetMs3Count());
		progress.Bottom(GetProfileCount());
		if (0 == GetMs1Count() + GetMs2Count() + GetMs3Count() + GetProfileCount())
		{
			throw new RawDataAccessException(MessageStore.ALROLIA001015, null, null, null, ResourceLoader.GetString(1856651195), ResourceLoader.GetString(1856643097), 109);
		}
	}

	/// <summary>
	/// Each flag is set only when all bits of its enum member are present. DesiredAnalysisType
	/// Qual|DAD turns on Ms1 and Ms3 collecting and leaves Ms2 and profile off.
	/// </summary>
	protected void ApplyAnalysisFlags()
	{
		SetCollectingMs1((GetAnalysisType() & AlroliaAnalysisTypes.Qual) == AlroliaAnalysisTypes.Qual);
		SetCollectingMs2((GetAnalysisType() & AlroliaAnalysisTypes.Quan) == AlroliaAnalysisTypes.Quan);
		SetCollectingMs3((GetAnalysisType() & AlroliaAnalysisTypes.DAD) == AlroliaAnalysisTypes.DAD);
		SetCollectingProfile((GetAnalysisType() & AlroliaAnalysisTypes.Analog) == AlroliaAnalysisTypes.Analog);
		SetQuanRequested((GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SIM) == AlroliaQuanAnalysisTypes.SIM);
		SetQuanRatioRequested((GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SRM) == AlroliaQuanAnalysisTypes.SRM);
	}

	/// <summary>
	/// Runs once; both Dispose and the finalizer restore the culture, and the disposing argument is
	/// not used here.
	/// </summary>
	protected virtual void Dispose2(bool disposing)
	{
		if (!disposed)
		{
			RestoreCulture();
			disposed = true;
		}
	}

	public void Dispose()
	{
		Dispose2(true);
		GC.SuppressFinalize(this);
	}

	~ConversionBase()
	{
		Dispose2(false);
	}
}
