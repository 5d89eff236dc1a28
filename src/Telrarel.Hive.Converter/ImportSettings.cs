/*
 * Holds the parameters for one import: a session record, an instrument manufacturer, source and
 * output paths, a title, an enabled flag and a file-name filter. Getters are public but setters
 * are internal, so only code in the same assembly can fill an instance. Nothing is validated. A
 * new instance holds null references, false and the enum's default value until set.
 */
using System;

internal sealed class ImportSettings {
    private SpectrumRecord session;
    private Telrarel.Hive.DataAccess.InstrumentManufacturers manufacturer;
    private string filePath;
    private string outputPath;
    private string title;
    private bool isEnabled;
    /// <summary>
    /// Stays null until SetNameFilter is called, so callers must check it before invoking it.
    /// </summary>
    private Func<string, bool> nameFilter;

    public ImportSettings() {
    }

    public SpectrumRecord GetSession() {
        return session;
    }

    internal void SetSession(SpectrumRecord value) {
        session = value;
    }

    public Telrarel.Hive.DataAccess.InstrumentManufacturers GetManufacturer() {
        return manufacturer;
    }

    internal void SetManufacturer(Telrarel.Hive.DataAccess.InstrumentManufacturers value) {
        manufacturer = value;
    }

    public string GetFilePath() {
        return filePath;
    }

    internal void SetFilePath(string value) {
        filePath = value;
    }

    public string GetOutputPath() {
        return outputPath;
    }

    internal void SetOutputPath(string value) {
        outputPath = value;
    }

    public string GetTitle() {
        return title;
    }

    internal void SetTitle(string value) {
        title = value;
    }

    public bool GetIsEnabled() {
        return isEnabled;
    }

    internal void SetIsEnabled(bool value) {
        isEnabled = value;
    }

    public Func<string, bool> GetNameFilter() {
        return nameFilter;
    }

    internal void SetNameFilter(Func<string, bool> value) {
        nameFilter = value;
    }
}
