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
}
