/*
 * Carries the options for one import run as private fields behind get and set methods. The getters
 * are public but the setters are internal, so only code in this assembly can fill the object in.
 * Nothing is validated, and the string fields and the filter stay null until they are set.
 */
#nullable enable
using System;
using Telrarel.Hive.DataAccess;

internal sealed class ImportSettings
{
    private ConverterState currentState;
    private InstrumentManufacturers manufacturers;
    private string fileName;
    private string outputPath;
    private string sheetName;
    private bool ignoreErrors;
    /// <summary>
    /// This stays null until SetFilter is called, so callers must check it before invoking it.
    /// </summary>
    private Func<string, bool> filter;

        public ImportSettings() {}

    public ConverterState GetCurrentState()
    {
        return currentState;
    }

    internal void SetCurrentState(ConverterState value)
    {
        currentState = value;
    }

    public InstrumentManufacturers GetManufacturers()
    {
        return manufacturers;
    }

    internal void SetManufacturers(InstrumentManufacturers value)
    {
        manufacturers = value;
    }

    public string GetFileName()
    {
        return fileName;
    }

    internal void SetFileName(string value)
    {
        fileName = value;
    }

    public string GetOutputPath()
    {
        return outputPath;
    }

    internal void SetOutputPath(string value)
    {
        outputPath = value;
    }

    public string GetSheetName()
    {
        return sheetName;
    }

    internal void SetSheetName(string value)
    {
        sheetName = value;
    }

    public bool GetIgnoreErrors()
    {
        return ignoreErrors;
    }

    internal void SetIgnoreErrors(bool value)
    {
        ignoreErrors = value;
    }

    public Func<string, bool> GetFilter()
    {
        return filter;
    }

    internal void SetFilter(Func<string, bool> value)
    {
        filter = value;
    }
}
