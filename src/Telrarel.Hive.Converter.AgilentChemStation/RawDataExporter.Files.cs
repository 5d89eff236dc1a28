using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;

/// <summary>
/// The other half of RawDataExporter: finds the files of the .D folder, reads the method and
/// report text, and answers which data sets the options ask for.
/// </summary>
internal sealed partial class RawDataExporter
{
    private int msFileCount;
    private int signalFileCount;
    private int msDataSetCount;
    private int extractedChromatogramCount;

    private AlroliaAnalysisTypes GetAnalysisTypes() => GetConversionOptions().DesiredAnalysisType;

    private bool Wants(AlroliaAnalysisTypes type) => (GetAnalysisTypes() & type) == type;

    /// <summary>
    /// Fills the inputs of the export: the MS (*.MS), DAD spectra (*.UV) and signal (*.CH) files,
    /// the acquisition tables of the report text, the method XML when present, and the list that
    /// collects the total chromatograms when quantitative data is wanted.
    /// </summary>
    private void AddAnalysisResultProperties()
    {
        string[] Find(string pattern) => Directory.GetFiles(FilePath, pattern).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray();
        dataFileChromatograms = Find("*.MS");
        massChromatograms = Find("*.UV");
        analysisChannelAsAnalysisTypes = Find("*.CH");

        _reportLocator = new ReportLocator(FilePath);
        _msAcqInfo = _reportLocator.GetReader()?.GetAcqInfos();

        var methodXml = Path.Combine(FilePath, "AcqMethod.xml");
        if (File.Exists(methodXml))
        {
            _analysisConfig = new XmlAnalysisConfig(methodXml);
            _shouldChromatogramTitlesParsed = true;
            acqMethodInfo = new TimsTofAcqMethodInfo((_analysisConfig.GetEntries() ?? new XmlConfigBase.XmlItem[0])
                .Where(x => x.GetKind() != null)
                .GroupBy(x => x.GetKind())
                .ToDictionary(x => x.Key, x => x.First().GetValueText()));
        }

        chromatogramValuesList = Wants(AlroliaAnalysisTypes.Quan) ? new List<(string, List<ChromatogramDataPoint>, AlroliaDetectorTypes)>() : null;
    }

    /// <summary>Whether the MS scans are written as spectra, grouped by polarity.</summary>
    private bool GetChannelNumbers() => Wants(AlroliaAnalysisTypes.Qual);

    private bool IsDataFileInfoAvailable() => Wants(AlroliaAnalysisTypes.Qual);

    /// <summary>Whether extracted (selected-ion) chromatograms are wanted.</summary>
    private bool ShouldInferFileNameInfo()
        => Wants(AlroliaAnalysisTypes.Quan) && (GetConversionOptions().DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SIM) == AlroliaQuanAnalysisTypes.SIM;

    /// <summary>Whether the method names any selected-ion acquisition.</summary>
    private bool CheckTimsTofDataExisting() => _msAcqInfo?.Values.Any(x => x?.IsActive == true && x.Mode == MsAcqModes.SIM) == true;

    private void AddFileNameProperties(int count) => msDataSetCount = count;

    private void AddInferredFileNameProperties(int count) => extractedChromatogramCount = count;

    /// <summary>Writes the number of data sets of each kind to the sample.</summary>
    private void AddLcChromatogramModelGroup(IIntervalSettings builder)
    {
        builder.SetMinimumInterval(msDataSetCount);
        builder.SetMaximumInterval(extractedChromatogramCount);
        builder.SetStepSize(ShouldDadChromatogramModelGroupBeAdded() ? msFileCount : 0);
        builder.SetRepeatCount(ShouldSignalChromatogramsBeAdded() ? signalFileCount : 0);
    }

    private bool ShouldDadChromatogramModelGroupBeAdded() => Wants(AlroliaAnalysisTypes.DAD) && msFileCount > 0;

    private bool ShouldTimsTofChromatogramModelGroupBeAdded() => ShouldInferFileNameInfo();

    private bool ShouldSignalChromatogramsBeAdded() => Wants(AlroliaAnalysisTypes.Analog) && signalFileCount > 0;

    private bool ShouldConvertMsInfoReadResult() => Wants(AlroliaAnalysisTypes.DAD);

    private bool ShouldConvertDataFile() => Wants(AlroliaAnalysisTypes.Analog);

    private void ReportMsFileCount(int count) => msFileCount = count;

    private void ReportSignalFileCount(int count) => signalFileCount = count;
}
