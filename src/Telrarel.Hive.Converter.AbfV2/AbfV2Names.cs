using System.Globalization;

/// <summary>
/// Property names the ABF V2 plug-in writes into the Hive measurement and volume records, and the text
/// markers it reads from SIM descriptions.
/// </summary>
internal static class AbfV2Names
{
    public const string ABFCustomAttribute = "ABFCustom.";
    public const string AcquisitionEndTime = "AcquisitionEndTime";
    public const string AcquisitionMethod = "AcquisitionMethod";
    public const string AcquisitionStartTime = "AcquisitionStartTime";
    public const string BarCode = "BarCode";
    public const string BatchName = "BatchName";
    public const string ChannelNo = "ChannelNo";
    public const string CollisionEnergy = "CollisionEnergy";
    public const string CompoundIStdGroup = "CompoundIStdGroup";
    public const string CompoundIdNos = "CompoundIdNos";
    public const string CompoundIdentRelativeInt = "CompoundIdentRelativeInt";
    public const string CompoundName = "CompoundName";
    public const string CompoundRetentionTime = "CompoundRetentionTime";
    public const string CompoundRtRangeHi = "CompoundRtRangeHi";
    public const string CompoundRtRangeLow = "CompoundRtRangeLow";
    public const string CompoundType = "CompoundType";
    public const string Description = "Description";
    public const string DilutionFactor = "DilutionFactor";
    public const string EventId = "EventId";
    public const string ExtensionCh = "ExtensionCh";
    public const string InjectionVolume = "InjectionVolume";
    public const string InstrumentIdentifier = "InstrumentIdentifier";
    public const string InstrumentMaker = "InstrumentMaker";
    public const string InstrumentName = "InstrumentName";
    public const string IsSim = "IsSim";
    public const string MRMPolarity = "MRMPolarity";
    public const string MeasurementDate = "MeasurementDate";
    public const string MeasurementDateTime = "MeasurementDateTime";
    public const string MeasurementPolarity = "MeasurementPolarity";
    public const string MessMsAcquisitionTypeString = "MsMsAcquisitionType";
    public const string MsScanModeString = "MsScanMode";
    public const string MsScanTypeString = "MsScanType";
    public const string Operator = "Operator";
    public const string OriginalFileName = "OriginalFileName";
    public const string PlateCode = "PlateCode";
    public const string PlatePosition = "PlatePosition";
    public const string ProcessMethod = "ProcessMethod";
    public const string Q1 = "Q1";
    public const string Q3 = "Q3";
    public const string RackCode = "RackCode";
    public const string RackPosition = "RackPosition";
    public const string SampleComment = "SampleComment";
    public const string SampleId = "SampleId";
    public const string SampleName = "SampleName";
    public const string SampleType = "SampleType";
    public const string SegmentId = "SegmentId";
    public const string SimBuffer = "SimBuffer";
    public const string SimTargetCenterMass = "SimTargetCenterMass";
    public const string SimTargetHighMass = "SimTargetHighMass";
    public const string SimTargetIons = "SimTargetIons";
    public const string SimTargetLowMass = "SimTargetLowMass";
    public const string SoftwareSetQ3 = "SoftwareSetQ3";
    public const string SoftwareVersion = "SoftwareVersion";
    public const string TransitionId = "TransitionId";
    public const string TrayName = "TrayName";
    public const string VialPosition = "VialPosition";

    /// <summary>The fragmentation type a volume gets when one of its precursor spectra is MSE (data independent).</summary>
    public const string FragmentationType = "MSE";

    /// <summary>Markers in a SIM description such as "P, window 100-200 unit, center 150".</summary>
    public const string ScanWindowsMiddle = "window";
    public const string ScanWindowsUnit = "unit";
    public const string SIMCenter = "center";
    public const string DeleteCenter = "center";
}

/// <summary>Names of the record items every data set carries.</summary>
internal static class RdID
{
    public const string DefaultSetName = "Name";
}

/// <summary>
/// The texts RawObjectWriter passes to RawDataAccessException in the places of its additional message,
/// caller member name and caller path.
/// </summary>
internal static class AnalysisPatternNames
{
    public const string DYAbfRawDataFileOpenFailed = "The ABF file cannot be opened.";
    public const string DYRawDataAccessExceptionAbfCurrentPathKey = "OpenFile";
    public const string DYParentAnalysisFilePath = "SetDataModels";
    public const string AnalysisPatternFolder = "RawObjectWriter.cs";
}

/// <summary>One x/y point of a spectrum or chromatogram.</summary>
internal readonly struct PeakPoint
{
    private readonly double x;
    private readonly double y;

    public PeakPoint(double x, double y)
    {
        this.x = x;
        this.y = y;
    }

    public double GetX() => this.x;

    public double GetY() => this.y;
}

/// <summary>
/// Adds a named value to a record (data set or volume) as a page item; a null value is not written.
/// </summary>
internal static class ValueWriter
{
    public static void Set<T>(IPageSource target, string name, T value)
    {
        if (value == null)
        {
            return;
        }
        target.AddItem(new ValueItem(name, value));
    }

    /// <summary>A named value; its text is the invariant-culture form (round-trip form for times).</summary>
    private sealed class ValueItem : IPageItem
    {
        public ValueItem(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        public string ValueText() => this.Value is System.DateTime time
            ? time.ToString("o", CultureInfo.InvariantCulture)
            : System.Convert.ToString(this.Value, CultureInfo.InvariantCulture);
    }
}

/// <summary>Adds a value of a declared type (a date, a number, an enum) to a record.</summary>
internal static class TypedValueWriter
{
    public static void Set<T>(IPageSource target, string name, T value) => ValueWriter.Set<object>(target, name, value);
}
