/*
 * Wraps one ImportSettings object and passes each getter through to it under a different name,
 * along with a separate integer flag value. SetProvider must be given a non-null object before any
 * pass-through getter is called. Otherwise calling a method on the null field throws
 * NullReferenceException.
 */
using System;
using Telrarel.Hive.DataAccess;

internal sealed class ProviderFacade
{
    ImportSettings cfg;
    /// <summary>
    /// Set only through SetFlags and kept apart from the settings, so replacing the provider leaves
    /// it unchanged.
    /// </summary>
    int tt;

    public ProviderFacade()
    {
    }

    internal ImportSettings GetProvider()
    {
        return cfg;
    }

    internal void SetProvider(ImportSettings value)
    {
        cfg = value;
    }

    public ConverterState GetRecord()
    {
        return GetProvider().GetCurrentState();
    }

    public InstrumentManufacturers GetManufacturers()
    {
        return GetProvider().GetManufacturers();
    }

    public string GetLabel()
    {
        return GetProvider().GetFileName();
    }

    public string GetDescription()
    {
        return GetProvider().GetOutputPath();
    }

    public string GetCode()
    {
        return GetProvider().GetSheetName();
    }

    public bool IsReady()
    {
        // Returns the settings' ignore-errors value.
        return GetProvider().GetIgnoreErrors();
    }

    public Func<string, bool> GetFilter()
    {
        return GetProvider().GetFilter();
    }

    public int GetFlags()
    {
        return tt;
    }

    public void SetFlags(int value)
    {
        tt = value;
    }
}
