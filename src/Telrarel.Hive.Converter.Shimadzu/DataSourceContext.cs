using System;

/// <summary>
/// Index-based access to sections, channels and quantitation settings, disposed as a unit.
/// </summary>
internal interface DataSourceContext : IResettable, IDisposable
{
    ReportSection GetReportSection(int index);
    ChartSource GetChannel(int index);
    ChromatogramWriter GetQuantitationSettings(int index);
    int GetCount();
    void SetActiveIndex(int index);
    /// <summary>A new channel that is written when its data set ends.</summary>
    ChartSource CreateChromatogram(int id);
    ChromatogramWriter AddChromatogram(int id);
    /// <summary>Ends the sample and the file.</summary>
    void Complete();
    Telrarel.ALROLIA.Common.AlroliaConversionResultDetail GetResult();
}
