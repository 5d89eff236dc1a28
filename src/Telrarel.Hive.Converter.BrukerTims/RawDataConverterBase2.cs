/*
 * Base for converters that read a raw data set through a subclass's OpenFile. Convert swaps the
 * thread's culture for a copy with invariant number and date formats. It then derives the read
 * flags from the analysis type bits of the options and calls OpenFile. The saved cultures are
 * restored even when OpenFile throws. Subclasses record four counts, which the HasMs1Data family
 * combines with the read flags and WriteCounts copies into an IScanSettings.
 */
using System;
using System.Globalization;
using System.Threading;
using Telrarel.ALROLIA.Common;

abstract class RawDataConverterBase2 : IDisposable
{
    private CultureInfo _preCulture;
    private CultureInfo _preUiCuture;
    protected string dataPath;
    private ITimsDataSet _acquisitionData;
    /// <summary>
    /// Set only by ApplyAnalysisFlags: Qual sets ReadMs1, Quan ReadMs2, DAD ReadMobility and Analog
    /// ReadChromatograms; SRM and SIM of the quan type set QuantCalibration and QuantTargets.
    /// </summary>
    private bool _acquisitionDataStatus_A1MS;
    private bool _acquisitionDataStatus_B1MSMS;
    private bool _acquisitionDataStatus_C2MS;
    private bool _acquisitionDataStatus_D2MSMS;
    private bool _rawFileStatus_Ms1;
    private bool _rawFileStatus_Ms2;
    /// <summary>
    /// Back, in this order, the Ms1, Ms2, Mobility and Chromatogram count accessors; they start at
    /// 0 and change only through those setters or ResetCounts.
    /// </summary>
    private int _ms1SpectumCountAll;
    private int _ms1SpectumToConvert;
    private int _ms2SpectumCountAll;
    private int _ms2SpectumToConvert;
    protected bool disposed;
    public abstract void OpenFile(string filePath);
    /// <summary>
    /// Reads the raw data set with the requested analysis flags, under invariant number and date
    /// formats.
    /// </summary>
    public void Convert(string filePath)
    {
        this.SaveCulture();
        try
        {
            // Flags are derived before OpenFile so it sees the current options; options set after
            // Convert take effect only on the next Convert.
            this.ApplyAnalysisFlags();
            this.OpenFile(filePath);
        }
        finally
        {
            // Restoring here also clears the saved cultures, so a later Dispose has none left to
            // restore.
            this.RestoreCulture();
        }
    }
    /// <summary>
    /// Starts with default options, so the option getters work before SetConversionOptions; after
    /// SetConversionOptions(null) they throw NullReferenceException.
    /// </summary>
    private RawDataConversionOptionsAbs _rawDataConversionOption = new RawDataDefaultConversionOptions();
    private readonly AlroliaConversionResultDetail _conversionResult = new AlroliaConversionResultDetail();
    protected RawDataConverterBase2()
    {
    }
    protected ITimsDataSet GetSettings()
    {
        return this._acquisitionData;
    }
    protected void SetSettings(ITimsDataSet value)
    {
        this._acquisitionData = value;
    }
    protected bool GetReadMs1()
    {
        return this._acquisitionDataStatus_A1MS;
    }
    protected void SetReadMs1(bool value)
    {
        this._acquisitionDataStatus_A1MS = value;
    }
    protected bool GetReadMs2()
    {
        return this._acquisitionDataStatus_B1MSMS;
    }
    protected void SetReadMs2(bool value)
    {
        this._acquisitionDataStatus_B1MSMS = value;
    }
    protected bool GetReadMobility()
    {
        return this._acquisitionDataStatus_C2MS;
    }
    protected void SetReadMobility(bool value)
    {
        this._acquisitionDataStatus_C2MS = value;
    }
    protected bool GetReadChromatograms()
    {
        return this._acquisitionDataStatus_D2MSMS;
    }
    protected void SetReadChromatograms(bool value)
    {
        this._acquisitionDataStatus_D2MSMS = value;
    }
    protected bool GetQuantCalibration()
    {
        return this._rawFileStatus_Ms1;
    }
    protected void SetQuantCalibration(bool value)
    {
        this._rawFileStatus_Ms1 = value;
    }
    protected bool GetQuantTargets()
    {
        return this._rawFileStatus_Ms2;
    }
    protected void SetQuantTargets(bool value)
    {
        this._rawFileStatus_Ms2 = value;
    }
    protected int GetMs1Count()
    {
        return this._ms1SpectumCountAll;
    }
    protected void SetMs1Count(int value)
    {
        this._ms1SpectumCountAll = value;
    }
    protected int GetMs2Count()
    {
        return this._ms1SpectumToConvert;
    }
    protected void SetMs2Count(int value)
    {
        this._ms1SpectumToConvert = value;
    }
    protected int GetMobilityCount()
    {
        return this._ms2SpectumCountAll;
    }
    protected void SetMobilityCount(int value)
    {
        this._ms2SpectumCountAll = value;
    }
    protected int GetChromatogramCount()
    {
        return this._ms2SpectumToConvert;
    }
    protected void SetChromatogramCount(int value)
    {
        this._ms2SpectumToConvert = value;
    }
    /// <summary>
    /// Looks only at the mobility and chromatogram flags: a Qual plus Quan type without DAD or
    /// Analog counts as Ms1-only even though Ms2 is read.
    /// </summary>
    protected bool IsMs1Only()
    {
        return !this.GetReadChromatograms() && !this.GetReadMobility();
    }
    /// <summary>
    /// Needs both the read flag and a positive count; reading Ms1 with a count of 0 reports no
    /// data.
    /// </summary>
    protected bool HasMs1Data()
    {
        return this.GetReadMs1() && this.GetMs1Count() > 0;
    }
    protected bool HasMs2Data()
    {
        return this.GetReadMs2() && this.GetMs2Count() > 0;
    }
    protected bool HasMobilityData()
    {
        return this.GetReadMobility() && this.GetMobilityCount() > 0;
    }
    protected bool HasChromatogramData()
    {
        return this.GetReadChromatograms() && this.GetChromatogramCount() > 0;
    }
    public RawDataConversionOptionsAbs GetConversionOptions()
    {
        return this._rawDataConversionOption;
    }
    public void SetConversionOptions(RawDataConversionOptionsAbs value)
    {
        this._rawDataConversionOption = value;
    }
    public AlroliaConversionResultDetail GetConversionResult()
    {
        return this._conversionResult;
    }
    public bool GetKeepProfileSpectra()
    {
        return this.GetConversionOptions().KeepProfileSpectra;
    }
    public bool GetKeepOnlyMs1Spectra()
    {
        return this.GetConversionOptions().KeepOnlyMs1Spectra;
    }
    protected AlroliaAnalysisTypes GetAnalysisType()
    {
        return this.GetConversionOptions().DesiredAnalysisType;
    }
    protected AlroliaQuanAnalysisTypes GetQuanAnalysisType()
    {
        return this.GetConversionOptions().DesiredQuanAnalysisType;
    }
    /// <summary>
    /// Must be paired with RestoreCulture: a second call before restoring saves the already
    /// modified culture, and the original can then no longer be restored.
    /// </summary>
    protected void SaveCulture()
    {
        this._preCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        this._preUiCuture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        // Clone gives a writable copy that keeps the culture's other settings while its number and
        // date formats are replaced; the same copy becomes both the culture and the UI culture.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture.Clone() as System.Globalization.CultureInfo;
        culture.NumberFormat = System.Globalization.NumberFormatInfo.InvariantInfo;
        culture.DateTimeFormat = System.Globalization.DateTimeFormatInfo.InvariantInfo;
        System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
    }
    /// <summary>
    /// Each saved culture is restored once and then cleared, so further calls do nothing until
    /// SaveCulture runs again.
    /// </summary>
    protected void RestoreCulture()
    {
        if (this._preCulture != null)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = this._preCulture;
            this._preCulture = null;
        }
        if (this._preUiCuture != null)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = this._preUiCuture;
            this._preUiCuture = null;
        }
    }
    protected void ResetCounts()
    {
        this.SetMs1Count(0);
        this.SetMs2Count(0);
        this.SetMobilityCount(0);
        this.SetChromatogramCount(0);
    }
    /// <summary>
    /// Copies the Ms1, Ms2, mobility and chromatogram counts into first index, last index, step and
    /// count. The copy comes before the check, so the target keeps the zeros even when the sum is 0
    /// and the call throws; counts 3, 0, 0, 0 pass.
    /// </summary>
    protected void WriteCounts(IScanSettings bugCheckData)
    {
        bugCheckData.SetFirstIndex(this.GetMs1Count());
        bugCheckData.SetLastIndex(this.GetMs2Count());
        bugCheckData.SetStep(this.GetMobilityCount());
        bugCheckData.SetCount(this.GetChromatogramCount());
        if (this.GetMs1Count() + this.GetMs2Count() + this.GetMobilityCount() + this.GetChromatogramCount() == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA001015);
        }
    }
    protected void ApplyAnalysisFlags()
    {
        // Each flag needs every bit of its enum value in the analysis type; a type combining Qual
        // and Quan turns on both ReadMs1 and ReadMs2.
        this.SetReadMs1(
            (this.GetAnalysisType() & AlroliaAnalysisTypes.Qual) == AlroliaAnalysisTypes.Qual);
        this.SetReadMs2(
            (this.GetAnalysisType() & AlroliaAnalysisTypes.Quan) == AlroliaAnalysisTypes.Quan);
        this.SetReadMobility(
            (this.GetAnalysisType() & AlroliaAnalysisTypes.DAD) == AlroliaAnalysisTypes.DAD);
        this.SetReadChromatograms(
            (this.GetAnalysisType() & AlroliaAnalysisTypes.Analog) == AlroliaAnalysisTypes.Analog);
        this.SetQuantCalibration((this.GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SRM) == AlroliaQuanAnalysisTypes.SRM);
        this.SetQuantTargets((this.GetQuanAnalysisType() & AlroliaQuanAnalysisTypes.SIM) == AlroliaQuanAnalysisTypes.SIM);
    }
    /// <summary>
    /// The disposed flag limits the culture restore to one run, whether it is reached through
    /// Dispose or the finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        this.RestoreCulture();
        this.disposed = true;
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    ~RawDataConverterBase2()
    {
        this.Dispose(false);
    }
}
