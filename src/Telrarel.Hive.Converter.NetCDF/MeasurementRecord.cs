/*
 * Builds a read-only summary of one NetCDF dataset. The constructor reads the dataset's text
 * attributes and text variables once, stores the results in private fields and exposes them
 * through internal getters. The ms2ToMs_Ms2 flag chooses between two shapes: with it, the record
 * holds one AlroliaSupplementalDetectorInfo filled from instrument attributes and no qual
 * analyses; without it, the record holds one MS QualAnalysis and no detector info. Process method
 * and polarity are classified by case-insensitive regular expressions. Several labels fall back
 * from one attribute to another when the first is null.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.NetCdfReader;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class MeasurementRecord
{
    internal MeasurementRecord(NetCdfDataset dataset, MeasurementType measurementType, bool ms2ToMs_Ms2 = false)
    {
        // Source and measurement type are set first because the detector info and qual analysis
        // below receive this record while it is still being built. At that point only these two
        // values are set; labels, polarity and process method still hold their defaults.
        this.SetSource(dataset);
        this.SetMeasurementType(measurementType);
        if (ms2ToMs_Ms2)
        {
            // PDA is replaced by MS_Chrom in both the stored type and the local variable, so
            // MeasurementType() and the detector info see MS_Chrom, never PDA. isPda sends the list
            // to ScansIfPda instead of ScansUnlessPda.
            if (measurementType == Telrarel.ALROLIA.NetCdfReader.MeasurementType.PDA) { measurementType = Telrarel.ALROLIA.NetCdfReader.MeasurementType.MS_Chrom; this.SetMeasurementType(Telrarel.ALROLIA.NetCdfReader.MeasurementType.MS_Chrom); this.isPda = true; }
            AlroliaSupplementalDetectorInfo detectorInfo = new AlroliaSupplementalDetectorInfo(this, measurementType);
            // Only one detector info is ever stored, and qualAnalyses stays null on this path.
            this.detectorInfos = new List<AlroliaSupplementalDetectorInfo> { detectorInfo };
            // Null or empty attributes are dropped before joining. If both are missing, the result
            // is empty and SetName is not called. The second attribute is the same one read as
            // instrumentModel below, so its text can reach both SetName and SetUnit.
            string ionSourceInfo = string.Join(ResourceStrings.GetString(-465560151), new string[] { this.Source().GetTextAttribute(ResourceStrings.GetString(-465560129)), this.Source().GetTextAttribute(ResourceStrings.GetString(-465560186)) }.Where(str => !string.IsNullOrEmpty(str)));
            if (!string.IsNullOrEmpty(ionSourceInfo))
            {
                detectorInfo.SetName(ionSourceInfo);
            }
            string instrumentModel = this.Source().GetTextAttribute(ResourceStrings.GetString(-465560186));
            // SetUnit and SetDescription are called only for non-empty text, so a missing
            // attribute leaves the detector info's own value untouched.
            if (!string.IsNullOrEmpty(instrumentModel))
            {
                detectorInfo.SetUnit(instrumentModel);
            }
            string instrumentSerialNumber = this.Source().GetTextAttribute(ResourceStrings.GetString(-465560174));
            if (!string.IsNullOrEmpty(instrumentSerialNumber))
            {
                detectorInfo.SetDescription(instrumentSerialNumber);
            }
        }
        else
        {
            // On this path detectorInfos stays null, so ScansUnlessPda and ScansIfPda both return
            // null, and a PDA measurement type is stored unchanged.
            QualAnalysis qualAnalysis = new QualAnalysis(this, QualAnalysisType.MS);
            this.SetQualAnalyses(new List<QualAnalysis> { qualAnalysis });
        }
        // Regex.IsMatch throws ArgumentNullException on a null input, so a missing attribute is
        // replaced by an empty string before matching.
        string processMethod = this.Source().GetTextAttribute(ResourceStrings.GetString(-465559938)) ?? string.Empty;
        // The checks run in order, so text matching both the centroid and the profile pattern is
        // classified as centroid; text matching neither gives unknown.
        if (Regex.IsMatch(processMethod, ResourceStrings.GetString(-465559992), RegexOptions.IgnoreCase)) { this.SetProcessMethod(Telrarel.ALROLIA.NetCdfReader.ProcessMethod.centroid); }
        else if (Regex.IsMatch(processMethod, ResourceStrings.GetString(-465559973), RegexOptions.IgnoreCase)) { this.SetProcessMethod(Telrarel.ALROLIA.NetCdfReader.ProcessMethod.profile); }
        else { this.SetProcessMethod(Telrarel.ALROLIA.NetCdfReader.ProcessMethod.unknown); }
        // These take the attribute text as returned, with no fallback or default, unlike the next
        // two labels.
        this.SetPrimaryLabel(this.Source().GetTextAttribute(ResourceStrings.GetString(-465560019)));
        this.SetSecondaryLabel(this.Source().GetTextAttribute(ResourceStrings.GetString(-465560015)));
        // The ?? operator replaces only null. If the first attribute returns an empty string, that
        // string is kept and the second attribute is never read. The tertiary fallback is the same
        // attribute that leads the joined detector name on the ms2 path.
        this.SetTertiaryLabel(this.Source().GetTextAttribute(ResourceStrings.GetString(-465560042)) ?? this.Source().GetTextAttribute(ResourceStrings.GetString(-465560129)));
        this.SetQuaternaryLabel(this.Source().GetTextAttribute(ResourceStrings.GetString(-465559836)) ?? this.Source().GetTextAttribute(ResourceStrings.GetString(-465559820)));
        this.SetFileName(this.Source().GetTextAttribute(ResourceStrings.GetString(-465559843)));
        // Both calibration flags are always false for a record built here, and their setters are
        // private, so they stay false.
        this.SetIsMassCalibrated(false);
        this.SetIsTimeCalibrated(false);
        // These four come from textVariables, not text attributes. A missing key gives the shared
        // fallback resource string; a present key gives its stored value as is.
        this.SetModel(this.Source().textVariables.ContainsKey(ResourceStrings.GetString(-465559897)) ? this.Source().textVariables[ResourceStrings.GetString(-465559897)] : ResourceStrings.GetString(-465565950));
        this.SetSerialNumber(this.Source().textVariables.ContainsKey(ResourceStrings.GetString(-465559887)) ? this.Source().textVariables[ResourceStrings.GetString(-465559887)] : ResourceStrings.GetString(-465565950));
        this.SetComment(this.Source().textVariables.ContainsKey(ResourceStrings.GetString(-465559912)) ? this.Source().textVariables[ResourceStrings.GetString(-465559912)] : ResourceStrings.GetString(-465565950));
        this.SetOperatorName(this.Source().textVariables.ContainsKey(ResourceStrings.GetString(-465559707)) ? this.Source().textVariables[ResourceStrings.GetString(-465559707)] : ResourceStrings.GetString(-465565950));
        // Same null-only fallback as the labels: the second attribute is read only when the first
        // is null.
        this.SetSourceFile(this.Source().GetTextAttribute(ResourceStrings.GetString(-465559695)) ?? this.Source().GetTextAttribute(ResourceStrings.GetString(-465559762)));
        this.SetSoftwareVersion(this.Source().GetTextAttribute(ResourceStrings.GetString(-465559794)));
        // A null polarity becomes empty for the same reason as the process method. The first
        // matching pattern decides the value, and no match gives NA.
        string polarity = this.Source().GetTextAttribute(ResourceStrings.GetString(-465559782)) ?? string.Empty;
        if (Regex.IsMatch(polarity, ResourceStrings.GetString(-465559555), RegexOptions.IgnoreCase))      { this.SetPolarity(AlroliaPolarityTypes.Positive); }
        else if (Regex.IsMatch(polarity, ResourceStrings.GetString(-465559604), RegexOptions.IgnoreCase)) { this.SetPolarity(AlroliaPolarityTypes.Negative); }
        else if (Regex.IsMatch(polarity, ResourceStrings.GetString(-465559585), RegexOptions.IgnoreCase)) { this.SetPolarity(AlroliaPolarityTypes.Both); }
        else { this.SetPolarity(AlroliaPolarityTypes.NA); }
        // These five are set to empty strings rather than left null.
        this.SetUnitName(string.Empty);
        this.SetUnitSymbol(string.Empty);
        this.SetDescription(string.Empty);
        this.SetLabel(string.Empty);
        this.SetNotes(string.Empty);
    }

    internal NetCdfDataset Source()
    {
        return this.source;
    }
    private void SetSource(NetCdfDataset dataset)
    {
        this.source = dataset;
    }
    /// <summary>
    /// The dataset is kept by reference for the record's lifetime; its setter is private and called
    /// only from the constructor.
    /// </summary>
    private NetCdfDataset source;

    internal MeasurementType MeasurementType()
    {
        return this.measurementType;
    }
    private void SetMeasurementType(MeasurementType value)
    {
        this.measurementType = value;
    }
    /// <summary>
    /// On the ms2 path this never holds PDA after remapping; whether the dataset was PDA survives
    /// only in isPda.
    /// </summary>
    private MeasurementType measurementType;

    internal ProcessMethod ProcessMethod()
    {
        return this.processMethod;
    }
    private void SetProcessMethod(ProcessMethod value)
    {
        this.processMethod = value;
    }
    private ProcessMethod processMethod;

    internal string PrimaryLabel()
    {
        return this.primaryLabel;
    }
    private void SetPrimaryLabel(string str)
    {
        this.primaryLabel = str;
    }
    private string primaryLabel;

    internal string SecondaryLabel()
    {
        return this.secondaryLabel;
    }
    private void SetSecondaryLabel(string str)
    {
        this.secondaryLabel = str;
    }
    private string secondaryLabel;

    internal string TertiaryLabel()
    {
        return this.tertiaryLabel;
    }
    private void SetTertiaryLabel(string str)
    {
        this.tertiaryLabel = str;
    }
    private string tertiaryLabel;

    internal string QuaternaryLabel()
    {
        return this.quaternaryLabel;
    }
    private void SetQuaternaryLabel(string str)
    {
        this.quaternaryLabel = str;
    }
    private string quaternaryLabel;

    internal string FileName()
    {
        return this.fileName;
    }
    private void SetFileName(string str)
    {
        this.fileName = str;
    }
    private string fileName;

    internal bool IsMassCalibrated()
    {
        return this.isMassCalibrated;
    }
    private void SetIsMassCalibrated(bool value)
    {
        this.isMassCalibrated = value;
    }
    private bool isMassCalibrated;

    internal bool IsTimeCalibrated()
    {
        return this.isTimeCalibrated;
    }
    private void SetIsTimeCalibrated(bool value)
    {
        this.isTimeCalibrated = value;
    }
    private bool isTimeCalibrated;

    internal string Model()
    {
        return this.model;
    }
    private void SetModel(string str)
    {
        this.model = str;
    }
    private string model;

    internal string SerialNumber()
    {
        return this.serialNumber;
    }
    private void SetSerialNumber(string str)
    {
        this.serialNumber = str;
    }
    private string serialNumber;

    internal string OperatorName()
    {
        return this.operatorName;
    }
    private void SetOperatorName(string str)
    {
        this.operatorName = str;
    }
    private string operatorName;

    internal string Comment()
    {
        return this.comment;
    }
    private void SetComment(string str)
    {
        this.comment = str;
    }
    private string comment;

    internal string SoftwareVersion()
    {
        return this.softwareVersion;
    }
    private void SetSoftwareVersion(string str)
    {
        this.softwareVersion = str;
    }
    private string softwareVersion;

    internal AlroliaPolarityTypes Polarity()
    {
        return this.polarity;
    }
    private void SetPolarity(AlroliaPolarityTypes polarity)
    {
        this.polarity = polarity;
    }
    private AlroliaPolarityTypes polarity;

    internal string UnitName()
    {
        return this.unitName;
    }
    private void SetUnitName(string str)
    {
        this.unitName = str;
    }
    private string unitName;

    internal string UnitSymbol()
    {
        return this.unitSymbol;
    }
    private void SetUnitSymbol(string str)
    {
        this.unitSymbol = str;
    }
    private string unitSymbol;

    internal string Description()
    {
        return this.description;
    }
    private void SetDescription(string str)
    {
        this.description = str;
    }
    private string description;

    internal string Label()
    {
        return this.label;
    }
    private void SetLabel(string str)
    {
        this.label = str;
    }
    private string label;

    internal string Notes()
    {
        return this.notes;
    }
    private void SetNotes(string str)
    {
        this.notes = str;
    }
    private string notes;

    internal string SourceFile()
    {
        return this.sourceFile;
    }
    private void SetSourceFile(string str)
    {
        this.sourceFile = str;
    }
    private string sourceFile;

    internal List<QualAnalysis> QualAnalyses()
    {
        return this.qualAnalyses;
    }
    private void SetQualAnalyses(List<QualAnalysis> baseMsPropertyList)
    {
        this.qualAnalyses = baseMsPropertyList;
    }
    private List<QualAnalysis> qualAnalyses;

    /// <summary>
    /// Returns the detector list when the dataset was not remapped from PDA. It returns null when
    /// isPda is set, and also on the non-ms2 path, where the list is never created.
    /// </summary>
    internal List<AlroliaSupplementalDetectorInfo> ScansUnlessPda()
    {
        return this.isPda ? null : this.detectorInfos;
    }
    /// <summary>
    /// Mirror of ScansUnlessPda: returns the list only when a PDA dataset was remapped, otherwise
    /// null. At most one of the two methods returns a non-null list.
    /// </summary>
    internal List<AlroliaSupplementalDetectorInfo> ScansIfPda()
    {
        return this.isPda ? this.detectorInfos : null;
    }

    /// <summary>
    /// Set only in the constructor, for a PDA dataset on the ms2 path.
    /// </summary>
    private bool isPda;
    private List<AlroliaSupplementalDetectorInfo> detectorInfos;
}
