using Telrarel.ALROLIA.Common;

/// <summary>
/// Base of the importers: holds the import context (the writer with the conversion options and
/// the result messages) and answers the option queries of the importer.
/// </summary>
internal abstract class ImporterBase
{
    private ImportContext context;
    private int hasMSData;

    protected string SourcePath { get; set; }

    public abstract void Import(string path);

    protected void Initialize(ImportContext context)
    {
        this.context = context;
    }

    protected ImportContext GetContext() => context;

    /// <summary>
    /// Ready once a context is set and the conversion was not cancelled.
    /// </summary>
    protected bool IsReady()
    {
        context?.CancellationToken.ThrowIfCancellationRequested();
        return context != null;
    }

    protected void SetHasMSData(int value)
    {
        hasMSData = value;
    }

    protected int GetHasMSData() => hasMSData;

    /// <summary>
    /// Writes what every imported section carries besides its acquisition attributes: the source
    /// path and whether MS data is present.
    /// </summary>
    protected void WriteCommonInfo(SectionWriter section)
    {
        AttributeWriter.Write(section, nameof(SourcePath), SourcePath);
        AttributeWriter.Write(section, nameof(hasMSData), hasMSData);
    }

    protected bool IsSpectrumOutputEnabled()
        => (context.Options.DesiredAnalysisType & AlroliaAnalysisTypes.Qual) == AlroliaAnalysisTypes.Qual;

    protected bool ShouldSkipFragmentSpectra() => context.Options.KeepOnlyMs1Spectra;

    protected bool IncludeProfileData() => context.Options.KeepProfileSpectra;

    protected AlroliaConversionResultDetail GetMessenger() => context.Result;

    public AlroliaConversionResultDetail GetConversionResult() => context.Result;
}
