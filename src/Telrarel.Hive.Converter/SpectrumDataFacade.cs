/*
 * Wraps an ImportSettings object and passes some of its values on through differently named
 * getters, and also keeps its own index. SetSource must be called before any getter except
 * GetIndex. GetSourceTitle returns the file path, GetSourceDescription the output path, and
 * GetSourceVersion the title.
 */
using System;

internal sealed class SpectrumDataFacade
{
    private ImportSettings source;
    /// <summary>
    /// Independent of the source; starts at 0.
    /// </summary>
    private int index;

    public SpectrumDataFacade()
    {
    }

    internal ImportSettings GetSource()
    {
        return source;
    }

    internal void SetSource(ImportSettings value)
    {
        source = value;
    }

    public SpectrumRecord GetSourceRecord()
    {
        return GetSource().GetSession();
    }

    public Telrarel.Hive.DataAccess.InstrumentManufacturers GetInstrumentManufacturer()
    {
        return GetSource().GetManufacturer();
    }

    public string GetSourceTitle()
    {
        return GetSource().GetFilePath();
    }

    public string GetSourceDescription()
    {
        return GetSource().GetOutputPath();
    }

    public string GetSourceVersion()
    {
        return GetSource().GetTitle();
    }

    public bool HasFeature()
    {
        return GetSource().GetIsEnabled();
    }

    public Func<string, bool> GetFilter()
    {
        return GetSource().GetNameFilter();
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }
}
