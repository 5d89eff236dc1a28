/*
 * Runs the shared part of a conversion and holds its state. Convert switches the thread to
 * invariant number and date formats, decodes the requested analysis types from the option bit
 * masks and zeroes the four scan counters. It then hands the path to the subclass through the
 * abstract SetSourcePath and restores the culture in a finally block. Subclasses read and update
 * the flags and counters through the protected get/set pairs, and the Has...Scans helpers pair a
 * flag with a counter. WriteCounts pushes the counters to a CountSink and fails when all are zero.
 */
using System;
using System.Globalization;
using System.Threading;
using Telrarel.ALROLIA.AgilentMassHunterReader;
using Telrarel.ALROLIA.Common;

internal abstract class ConversionReaderBase : IDisposable
{
    /// <summary>
    /// SetInvariantCulture fills these with the thread's cultures. They are null when nothing is
    /// saved, which tells RestoreCulture whether to act.
    /// </summary>
    private CultureInfo originalCulture;
    private CultureInfo originalUICulture;
    protected string sourcePath;
    private DataFile dataFile;
    /// <summary>
    /// LoadAnalysisFlags fills these from the option bit masks, so they stay false until Convert
    /// runs.
    /// </summary>
    private bool ticRequested, bpcRequested, eicRequested, compoundRequested, quanRequested, quanAlternateRequested;
    /// <summary>
    /// These counters belong to the current run; Convert zeroes them before SetSourcePath.
    /// </summary>
    private int ms1Count, ms2Count, precursorCount, productCount;
    /// <summary>
    /// Starts with default options so the Should... and Get...AnalysisType accessors work before
    /// SetConversionOptions is called. Those accessors dereference this field, so it must not be
    /// set to null.
    /// </summary>
    private RawDataConversionOptionsAbs conversionOptions = new RawDataDefaultConversionOptions();
    private readonly AlroliaConversionResultDetail resultDetail = new AlroliaConversionResultDetail();

    protected bool disposed;

    public abstract void SetSourcePath(string path);

    /// <summary>
    /// Reads the source with the requested analysis flags and zeroed counts, under invariant number
    /// and date formats.
    /// </summary>
    public void Convert(string path)
    {
        // The culture switch comes first so everything SetSourcePath parses or formats uses
        // invariant formats. The finally block restores the culture even if reading throws.
        this.SetInvariantCulture();
        try
        {
            // Flags are loaded and counters reset before the subclass call, so SetSourcePath sees
            // this run's flags and zero counts.
            this.LoadAnalysisFlags();
            this.ResetCounts();
            this.SetSourcePath(path);
        }
        finally
        {
            this.RestoreCulture();
        }
    }

    protected DataFile GetDataFile() => this.dataFile;
    protected void SetDataFile(DataFile value) => this.dataFile = value;
    protected bool GetTicRequested() => this.ticRequested;
    protected void SetTicRequested(bool value) => this.ticRequested = value;
    protected bool GetBpcRequested() => this.bpcRequested;
    protected void SetBpcRequested(bool value) => this.bpcRequested = value;
    protected bool GetEicRequested() => this.eicRequested;
    protected void SetEicRequested(bool value) => this.eicRequested = value;
    protected bool GetCompoundRequested() => this.compoundRequested;
    protected void SetCompoundRequested(bool value) => this.compoundRequested = value;
    protected bool GetQuanRequested() => this.quanRequested;
    protected void SetQuanRequested(bool value) => this.quanRequested = value;
    protected bool GetQuanAlternateRequested() => this.quanAlternateRequested;
    protected void SetQuanAlternateRequested(bool value) => this.quanAlternateRequested = value;
    protected int GetMs1Count() => this.ms1Count;
    protected void SetMs1Count(int value) => this.ms1Count = value;
    protected int GetMs2Count() => this.ms2Count;
    protected void SetMs2Count(int value) => this.ms2Count = value;
    protected int GetPrecursorCount() => this.precursorCount;
    protected void SetPrecursorCount(int value) => this.precursorCount = value;
    protected int GetProductCount() => this.productCount;
    protected void SetProductCount(int value) => this.productCount = value;

    /// <summary>
    /// True when neither compound nor EIC analysis is requested; the TIC and BPC flags play no
    /// part.
    /// </summary>
    protected bool IsFullScanOnly() => !this.GetCompoundRequested() && !this.GetEicRequested();
    /// <summary>
    /// Each Has... helper needs its flag set and its counter above zero; for example, TIC requested
    /// with 0 MS1 scans gives false. BPC pairs with the MS2 count, EIC with precursors and compound
    /// with products.
    /// </summary>
    protected bool HasTicScans() => this.GetTicRequested() && this.GetMs1Count() > 0;
    protected bool HasBpcScans() => this.GetBpcRequested() && this.GetMs2Count() > 0;
    protected bool HasEicScans() => this.GetEicRequested() && this.GetPrecursorCount() > 0;
    protected bool HasCompoundScans() => this.GetCompoundRequested() && this.GetProductCount() > 0;

    public RawDataConversionOptionsAbs GetConversionOptions() => this.conversionOptions;
    public void SetConversionOptions(RawDataConversionOptionsAbs value) => this.conversionOptions = value;
    public AlroliaConversionResultDetail GetResultDetail() => this.resultDetail;

    public bool ShouldKeepProfileSpectra() => this.GetConversionOptions().KeepProfileSpectra;

    public bool ShouldKeepOnlyMs1Spectra() => this.GetConversionOptions().KeepOnlyMs1Spectra;
    protected AlroliaAnalysisTypes GetAnalysisType() => this.GetConversionOptions().DesiredAnalysisType;

    protected AlroliaQuanAnalysisTypes GetQuanAnalysisType() => this.GetConversionOptions().DesiredQuanAnalysisType;

    protected void SetInvariantCulture()
    {
        this.originalCulture = Thread.CurrentThread.CurrentCulture;
        this.originalUICulture = Thread.CurrentThread.CurrentUICulture;

        // The clone is a writable copy that keeps the current language settings and takes only the
        // invariant number and date formats. Under a culture that writes 1.5 as "1,5", formatting
        // then gives "1.5".
        var culture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
        culture.NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
        culture.DateTimeFormat = CultureInfo.InvariantCulture.DateTimeFormat;
        // The same clone becomes both the formatting and the UI culture.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
    }

    protected void RestoreCulture()
    {
        // Each saved culture is cleared after it is restored, so a second call, such as Dispose
        // after Convert, changes nothing. A call with nothing saved does nothing.
        if (this.originalCulture != null)
        {
            Thread.CurrentThread.CurrentCulture = this.originalCulture;
            this.originalCulture = null;
        }
        if (this.originalUICulture != null)
        {
            Thread.CurrentThread.CurrentUICulture = this.originalUICulture;
            this.originalUICulture = null;
        }
    }
    protected void ResetCounts()
    {
        this.SetMs1Count(0);
        this.SetMs2Count(0);
        this.SetPrecursorCount(0);
        this.SetProductCount(0);
    }
    protected void WriteCounts(CountSink writer)
    {
        // Counts are written before the check, so the sink receives them even when the run then
        // fails.
        writer.SetMs1Count(this.GetMs1Count());
        writer.SetMs2Count(this.GetMs2Count());
        writer.SetPrecursorCount(this.GetPrecursorCount());
        writer.SetProductCount(this.GetProductCount());
        // Counts of 0, 0, 0, 0 throw RawDataAccessException, while any single nonzero count
        // passes.
        if ((this.GetMs1Count()) + (this.GetMs2Count()) + (this.GetPrecursorCount()) + (this.GetProductCount()) == 0) { throw new RawDataAccessException(MessageStore.ALROLIA001015, null, null, null, StringLookup.GetString(-72654566), StringLookup.GetString(-72654472), 109); }
    }

    protected void LoadAnalysisFlags()
    {
        var type = this.GetAnalysisType();
        // Each flag tests one bit of the analysis type: 1 for TIC, 2 for BPC, 4 for EIC and 8 for
        // compound. A value of 5 sets TIC and EIC and clears the other two.
        this.SetTicRequested(((int)type & 1) == 1);
        this.SetBpcRequested(((int)type & 2) == 2);
        this.SetEicRequested(((int)type & 4) == 4);
        this.SetCompoundRequested(((int)type & 8) == 8);

        var quanType = this.GetQuanAnalysisType();
        // In the quan type, bit 2 sets the quan flag and bit 1 sets the alternate flag, so a value
        // of 3 sets both.
        this.SetQuanRequested(((int)quanType & 2) == 2);
        this.SetQuanAlternateRequested(((int)quanType & 1) == 1);
    }

    protected virtual void Dispose2(bool disposing)
    {
        // The disposed guard makes repeated calls restore the culture only once.
        if (this.disposed) { return; }
        this.RestoreCulture();
        this.disposed = true;
    }
    #region IDisposable メンバ

    public void Dispose()
    {
        this.Dispose2(true);
        // Suppressing finalization after an explicit dispose keeps the finalizer from calling
        // Dispose2 a second time.
        GC.SuppressFinalize(this);
    }

    ~ConversionReaderBase()
    {
        this.Dispose2(false);
    }
    #endregion
}
