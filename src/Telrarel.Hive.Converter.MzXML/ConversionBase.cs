/*
 * Base for source readers. ReadData switches the current thread to a culture with invariant number
 * and date formats, derives the read flags from the options' analysis types, and zeroes the four
 * scan counters. Only then does it call the derived OpenSource. The counters change only through
 * the protected setters. WriteCounts copies them into scan settings and fails when all four are
 * zero. ReadData's finally block, Dispose and the finalizer all restore the saved cultures, and
 * only the first restore has effect.
 */
using System;
using System.Globalization;
using System.Threading;

using Telrarel.ALROLIA.Common;

internal abstract class ConversionBase : IDisposable
{
	#region Fields

	private CultureInfo _culture;

	private CultureInfo _uiCulture;

	protected string SourcePath;

	/// <summary>
	/// Exposed to derived classes through GetState and SetState; the base class itself never reads
	/// it.
	/// </summary>
	private IAlroliaDevice state;

	private bool readMs1;

	private bool readMs2;

	private bool readMs3;

	private bool readMs4;

	private bool readQuanA;

	private bool readQuanB;

	private int ms1Count;

	private int ms2Count;

	private int ms3Count;

	private int ms4Count;

	protected bool Disposed;

	/// <summary>
	/// Defaults to RawDataDefaultConversionOptions. Replace it with SetOptions before ReadData,
	/// because the flags are derived from it only when ReadData runs.
	/// </summary>
	private RawDataConversionOptionsAbs _conversionOptions = new RawDataDefaultConversionOptions();

	private readonly AlroliaConversionResultDetail conversionResultDetail = new AlroliaConversionResultDetail();

	#endregion Fields

	#region Constructors

	protected ConversionBase()
	{ }

	#endregion Constructors

	#region Abstract methods

	public abstract void OpenSource(string path);

	#endregion Abstract methods

	/// <summary>
	/// Reads the source under the invariant culture: the analysis flags and counts are set from the
	/// options first, and the cultures are restored even when the read throws.
	/// </summary>
	public void ReadData(string path)
	{
		ApplyInvariantCulture();
		try
		{
			ApplyAnalysisFlags();
			ResetCounts();
			// OpenSource runs with the flags and zeroed counts already in place.
			OpenSource(path);
		}
		finally
		{
			RestoreCulture();
		}
	}

	#region Accessors

	protected IAlroliaDevice GetState()
	{
		return this.state;
	}

	protected void SetState(IAlroliaDevice value)
	{
		this.state = value;
	}

	protected bool GetReadMs1()
	{
		return this.readMs1;
	}

	protected void SetReadMs1(bool value)
	{
		this.readMs1 = value;
	}

	protected bool GetReadMs2()
	{
		return this.readMs2;
	}

	protected void SetReadMs2(bool value)
	{
		this.readMs2 = value;
	}

	protected bool GetReadMs3()
	{
		return this.readMs3;
	}

	protected void SetReadMs3(bool value)
	{
		this.readMs3 = value;
	}

	protected bool GetReadMs4()
	{
		return this.readMs4;
	}

	protected void SetReadMs4(bool value)
	{
		this.readMs4 = value;
	}

	protected bool GetReadQuanA()
	{
		return this.readQuanA;
	}

	protected void SetReadQuanA(bool value)
	{
		this.readQuanA = value;
	}

	protected bool GetReadQuanB()
	{
		return this.readQuanB;
	}

	protected void SetReadQuanB(bool value)
	{
		this.readQuanB = value;
	}

	protected int GetMs1Count()
	{
		return this.ms1Count;
	}

	protected void SetMs1Count(int value)
	{
		this.ms1Count = value;
	}

	protected int GetMs2Count()
	{
		return this.ms2Count;
	}

	protected void SetMs2Count(int value)
	{
		this.ms2Count = value;
	}

	protected int GetMs3Count()
	{
		return this.ms3Count;
	}

	protected void SetMs3Count(int value)
	{
		this.ms3Count = value;
	}

	protected int GetMs4Count()
	{
		return this.ms4Count;
	}

	protected void SetMs4Count(int value)
	{
		this.ms4Count = value;
	}

	/// <summary>
	/// True unless the DAD-derived or Analog-derived flag (readMs3 or readMs4) is on; the Qual and
	/// Quan flags do not affect it.
	/// </summary>
	protected bool IsPrimaryMode()
	{
		return !GetReadMs4() && !GetReadMs3();
	}

	/// <summary>
	/// Each Has*Scans needs both the flag from the options and a non-zero count, so a requested
	/// type with no scans returns false.
	/// </summary>
	protected bool HasMs1Scans()
	{
		return GetReadMs1() && GetMs1Count() > 0;
	}

	protected bool HasMs2Scans()
	{
		return GetReadMs2() && GetMs2Count() > 0;
	}

	protected bool HasMs3Scans()
	{
		return GetReadMs3() && GetMs3Count() > 0;
	}

	protected bool HasMs4Scans()
	{
		return GetReadMs4() && GetMs4Count() > 0;
	}

	public RawDataConversionOptionsAbs GetOptions()
	{
		return _conversionOptions;
	}

	public void SetOptions(RawDataConversionOptionsAbs value)
	{
		_conversionOptions = value;
	}

	public AlroliaConversionResultDetail GetResultDetail()
	{
		return conversionResultDetail;
	}

	public bool ShouldKeepProfileSpectra()
	{
		return GetOptions().KeepProfileSpectra;
	}

	public bool ShouldKeepOnlyMs1Spectra()
	{
		return GetOptions().KeepOnlyMs1Spectra;
	}

	protected AlroliaAnalysisTypes GetAnalysisType()
	{
		return GetOptions().DesiredAnalysisType;
	}

	protected AlroliaQuanAnalysisTypes GetQuanAnalysisType()
	{
		return GetOptions().DesiredQuanAnalysisType;
	}

	#endregion Accessors

	#region Instance methods

	protected void ApplyInvariantCulture()
	{
		// Each call overwrites the saved originals, so calls must pair with RestoreCulture.
		this._culture = Thread.CurrentThread.CurrentCulture;
		this._uiCulture = Thread.CurrentThread.CurrentUICulture;

		// The clone keeps the current culture's other settings and is writable. Only its number
		// and date formats become invariant, so 1.5 parses and prints with a dot in any locale.
		// The same clone becomes both the culture and the UI culture.
		var newCulture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
		newCulture.NumberFormat = NumberFormatInfo.InvariantInfo;
		newCulture.DateTimeFormat = DateTimeFormatInfo.InvariantInfo;

		Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = newCulture;
	}

	protected void RestoreCulture()
	{
		// Each saved culture is cleared after it is restored, so later calls from Dispose or the
		// finalizer change nothing once ReadData's finally block has run.
		if (_culture != null)
		{
			Thread.CurrentThread.CurrentCulture = _culture;
			_culture = null;
		}

		if (_uiCulture != null)
		{
			Thread.CurrentThread.CurrentUICulture = _uiCulture;
			_uiCulture = null;
		}
	}

	protected void ResetCounts()
	{
		this.SetMs1Count(0);
		this.SetMs2Count(0);
		this.SetMs3Count(0);
		this.SetMs4Count(0);
	}

	/// <summary>
	/// The counters are copied before they are checked, so the scan settings receive the zeros even
	/// when RawDataAccessException is then thrown.
	/// </summary>
	protected void WriteCounts(IAlroliaScanSettings scanSettings)
	{
		scanSettings.SetMs1Count(this.GetMs1Count());
		scanSettings.SetMs2Count(this.GetMs2Count());
		scanSettings.SetMs3Count(this.GetMs3Count());
		scanSettings.SetMs4Count(this.GetMs4Count());

		if (this.GetMs1Count() + this.GetMs2Count() + this.GetMs3Count() + this.GetMs4Count() == 0)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA001015);
		}
	}

	/// <summary>
	/// Each flag is on when its enum bit is present: Qual sets readMs1, Quan readMs2, DAD readMs3,
	/// Analog readMs4, SRM readQuanA and SIM readQuanB. Qual | Quan turns on only the first two.
	/// </summary>
	protected void ApplyAnalysisFlags()
	{
		this.SetReadMs1((GetAnalysisType() & AlroliaAnalysisTypes.Qual) == AlroliaAnalysisTypes.Qual);
		this.SetReadMs2((GetAnalysisType() & AlroliaAnalysisTypes.Quan) == AlroliaAnalysisTypes.Quan);
		this.SetReadMs3((GetAnalysisType() & AlroliaAnalysisTypes.DAD) == AlroliaAnalysisTypes.DAD);
		this.SetReadMs4((GetAnalysisType() & AlroliaAnalysisTypes.Analog) == AlroliaAnalysisTypes.Analog);
		this.SetReadQuanA((GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SRM) == AlroliaQuanAnalysisTypes.SRM);
		this.SetReadQuanB((GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SIM) == AlroliaQuanAnalysisTypes.SIM);
	}

	/// <summary>
	/// The Disposed check makes repeated Dispose calls and a later finalizer run do nothing. Both
	/// paths restore the culture and set Disposed.
	/// </summary>
	protected virtual void Dispose2(bool disposing)
	{
		if (Disposed)
		{
			return;
		}

		RestoreCulture();

		this.Disposed = true;
	}

	public void Dispose()
	{
		Dispose2(true);
		// Suppressing finalization after disposal keeps the finalizer from calling Dispose2 again.
		GC.SuppressFinalize(this);
	}

	~ConversionBase()
	{
		Dispose2(false);
	}

	#endregion Instance methods
}
