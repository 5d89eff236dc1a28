/*
 * Holds the document writer that a subclass supplies through Initialize, and answers which
 * analyses the conversion options enable. Subclasses raise running per-measurement volume counts
 * through the setters. SetNumberOfQuantitative then copies the MRM and chromatogram counts into
 * declared counts, which the CanWrite checks read, and zeroes every running count for the next
 * measurement.
 */
using System;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the ABF V2 reader-writer: holds the document writer, the source path, the settings the
/// conversion options give, and the volume counts declared per measurement.
/// </summary>
internal abstract class RawDataWriterBase : IDisposable
{
    private IDocumentWriter documentWriter;
    private int mrmQuals;
    private int msMsQuals;
    private int mrmQuants;
    private int chromatogramQuants;
    private int declaredMrmQuants;
    private int declaredChromatogramQuants;

    public string SourceFileFullFilePath { get; protected set; }

    protected bool IsDisposed { get; private set; }

    public abstract void OpenFile(string sourceFileFullPath);

    /// <summary>
    /// Must run before any member that reads the document writer, since the option checks and the
    /// abort check all go through it.
    /// </summary>
    protected void Initialize(IDocumentWriter writer) => this.documentWriter = writer;

    protected IDocumentWriter GetDocumentWriter() => this.documentWriter;

    protected void ThrowIfAborted() => this.documentWriter.ThrowIfAborted();

    private RawDataConversionOptionsAbs Options => this.documentWriter.Options;

    /// <summary>
    /// A null Options enables every type. Otherwise the given flag must share at least one bit with
    /// the desired flags.
    /// </summary>
    private bool Wants(AlroliaAnalysisTypes type) => this.Options == null || (this.Options.DesiredAnalysisType & type) != 0;

    private bool Wants(AlroliaQuanAnalysisTypes type) => this.Options == null || (this.Options.DesiredQuanAnalysisType & type) != 0;

    protected bool IsMsMsQualEnabled() => this.Wants(AlroliaAnalysisTypes.Qual);

    /// <summary>
    /// MRM qualitative output needs both the Qual analysis flag and the SRM quan flag.
    /// </summary>
    protected bool IsMrmQualEnabled() => this.Wants(AlroliaAnalysisTypes.Qual) && this.Wants(AlroliaQuanAnalysisTypes.SRM);

    /// <summary>
    /// With no options, spectra of every MS level are kept.
    /// </summary>
    protected bool IsMsLevelOneOnly() => this.Options?.KeepOnlyMs1Spectra ?? false;

    protected bool IsMrmQuantEnabled() => this.Wants(AlroliaAnalysisTypes.Quan) && this.Wants(AlroliaQuanAnalysisTypes.SRM);

    /// <summary>
    /// Internal-standard and compound output both follow the MRM quant setting, so they cannot be
    /// enabled apart.
    /// </summary>
    protected bool IsIStdQuantEnabled() => this.IsMrmQuantEnabled();

    protected bool IsCompoundQuantEnabled() => this.IsMrmQuantEnabled();

    protected bool IsChromatogramQuantEnabled() => this.Wants(AlroliaAnalysisTypes.Quan);

    /// <summary>
    /// Reads the declared count, not the running one, so this is false until
    /// SetNumberOfQuantitative has declared a nonzero count.
    /// </summary>
    protected bool CanWriteMrmQuant() => this.IsMrmQuantEnabled() && this.declaredMrmQuants > 0;

    protected bool CanWriteChromatogramQuant() => this.IsChromatogramQuantEnabled() && this.declaredChromatogramQuants > 0;

    protected int GetNumberOfMrmQuals() => this.mrmQuals;

    protected void SetNumberOfMrmQuals(int count) => this.mrmQuals = count;

    protected int GetNumberOfMsMsQuals() => this.msMsQuals;

    protected void SetNumberOfMsMsQuals(int count) => this.msMsQuals = count;

    protected int GetNumberOfMrmQuants() => this.mrmQuants;

    protected void SetNumberOfMrmQuants(int count) => this.mrmQuants = count;

    protected int GetNumberOfChromatogramQuants() => this.chromatogramQuants;

    protected void SetNumberOfChromatogramQuants(int count) => this.chromatogramQuants = count;

    /// <summary>
    /// Declares the volume counts counted for one measurement, and starts the count of the next one at zero.
    /// </summary>
    protected void SetNumberOfQuantitative(IMeasurementWriter measurement)
    {
        this.declaredMrmQuants = this.mrmQuants;
        this.declaredChromatogramQuants = this.chromatogramQuants;
        // With 3 MRM quants and 0 chromatogram quants counted, CanWriteMrmQuant can be true while
        // CanWriteChromatogramQuant stays false until the next declaration.
        this.mrmQuals = this.msMsQuals = this.mrmQuants = this.chromatogramQuants = 0;
    }

    public void Dispose()
    {
        this.Dispose2(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose2(bool nativeDisposing)
    {
        this.IsDisposed = true;
    }
}
