/*
 * Works out what kind of data a source path holds, and the instrument maker, from its extension
 * and, for .d folders, from the files inside. Detect checks for a folder before a file, so a .raw
 * folder reads as WatersRaw and a .raw file as ThermoFisher. The chosen pair goes into import
 * settings, which are wrapped in a facade. A path that matches nothing, or does not exist, gives
 * null.
 */
using System.IO;
using System.Linq;
using Telrarel.Hive.DataAccess;

/// <summary>
/// Tells the kind of a source file or folder from what each plug-in reads; null for a path of no
/// known kind.
/// </summary>
internal static class FileKindDetector
{
    internal static SpectrumDataFacade Detect(string path)
    {
        // Trailing separators are trimmed first, so "sample.raw\" still gives ".raw" and not an
        // empty extension; lowercasing lets ".RAW" match.
        string extension = Path.GetExtension(path.TrimEnd('/', '\\')).ToLowerInvariant();
        var (record, manufacturer) = Directory.Exists(path) ? DetectFolder(path, extension)
            : File.Exists(path) ? DetectFile(path, extension) : (SpectrumRecord.Unknown, InstrumentManufacturers.NA);
        // Null needs both parts unknown, so a .qgd file still returns a facade: the manufacturer
        // is set but the record stays Unknown.
        if (record == SpectrumRecord.Unknown && manufacturer == InstrumentManufacturers.NA)
        {
            return null;
        }
        var settings = new ImportSettings();
        settings.SetSession(record);
        settings.SetManufacturer(manufacturer);
        settings.SetFilePath(path);
        var facade = new SpectrumDataFacade();
        facade.SetSource(settings);
        return facade;
    }

    private static (SpectrumRecord, InstrumentManufacturers) DetectFile(string path, string extension)
    {
        switch (extension)
        {
            case ".abf":
                // The IsValidAbf call picks the ABF version: true gives AbfV2, false gives AbfV1.
                return (Zenronex.Abf.API.RawObject.IsValidAbf(path) ? SpectrumRecord.AbfV2 : SpectrumRecord.AbfV1, InstrumentManufacturers.NA);
            case ".wiff":
            case ".wiff2":
                return (SpectrumRecord.Wiff, InstrumentManufacturers.SCIEX);
            case ".mzdata":
                return (SpectrumRecord.AgilentMzData, InstrumentManufacturers.Agilent);
            case ".raw":
                return (SpectrumRecord.ThermoFisher, InstrumentManufacturers.ThermoFisher);
            case ".qgd":
                return (SpectrumRecord.Unknown, InstrumentManufacturers.Shimadzu);
            case ".cdf":
                return (SpectrumRecord.NetCdf, InstrumentManufacturers.NA);
            case ".mzml":
                return (SpectrumRecord.MzML, InstrumentManufacturers.NA);
            case ".mzxml":
                return (SpectrumRecord.MzXML, InstrumentManufacturers.NA);
        }
        return (SpectrumRecord.Unknown, InstrumentManufacturers.NA);
    }

    private static (SpectrumRecord, InstrumentManufacturers) DetectFolder(string path, string extension)
    {
        if (extension == ".raw")
        {
            return (SpectrumRecord.WatersRaw, InstrumentManufacturers.Waters);
        }
        if (extension != ".d")
        {
            return (SpectrumRecord.Unknown, InstrumentManufacturers.NA);
        }
        // The probes run in order and the first match wins, so a .d folder holding both
        // analysis.tdf and analysis.tsf is read as BrukerTdf.
        bool Has(string name) => File.Exists(Path.Combine(path, name));
        if (Has("analysis.tdf"))
        {
            return (SpectrumRecord.BrukerTdf, InstrumentManufacturers.Bruker);
        }
        if (Has("analysis.tsf"))
        {
            return (SpectrumRecord.BrukerTsf, InstrumentManufacturers.Bruker);
        }
        if (Has("analysis.baf") || Has("analysis.yep"))
        {
            return (SpectrumRecord.BrukerCompass, InstrumentManufacturers.Bruker);
        }
        if (Directory.Exists(Path.Combine(path, "AcqData")))
        {
            return (SpectrumRecord.AgilentMassHunter, InstrumentManufacturers.Agilent);
        }
        // Reached only when no TDF, TSF, BAF or YEP file and no AcqData folder was found.
        if (new[] { "*.MS", "*.UV", "*.CH" }.Any(pattern => Directory.EnumerateFiles(path, pattern).Any()))
        {
            return (SpectrumRecord.AgilentChemStation, InstrumentManufacturers.Agilent);
        }
        return (SpectrumRecord.Unknown, InstrumentManufacturers.NA);
    }
}
