global using VendorType = SourceKind;
global using ScanKind = ConditionKind;
global using AcquisitionRecord = ConditionRecord;
using System;

// The types that the reader's files name but that were not shipped with them. Several of them are
// the same thing that another file calls by another name; the aliases above join those names.

/// <summary>
/// Kind of a function (analysis). The numbers follow the function types of the version 2 format:
/// 10 and 15 to 17 mass spectrometry, 20 photodiode array, 30 to 34 analog; other is 50, since the
/// value is stored as a one-byte fix int (0 to 55).
/// </summary>
internal enum AnalysisKind : byte
{
    UNDEFINED = 0,
    MassSpectrometry = 10,
    Numeric = MassSpectrometry,
    Xic = 17,
    Text = 20,
    DateTime = 30,
    Default = 50,
}

/// <summary>
/// Function type number of a version 2 function descriptor (see <see cref="AnalysisKind"/>);
/// TypeExtensions tests the ranges 15 to 17 and 30 to 34.
/// </summary>
internal enum DataType : uint
{
    None = 0,
    Integer = 10,
    Text = 20,
}

[Flags]
internal enum OptionFlags
{
    None = 0,
    First = 1,
    Second = 2,
    Third = 4,
}

/// <summary>
/// Vendor of the instrument-specific part of an acquisition condition (also named VendorType).
/// Selected, Isolation and Mobility are the kinds a legacy record is given by its format key,
/// in the order Agilent, ThermoFisher, Waters.
/// </summary>
internal enum SourceKind : byte
{
    None = 0,
    Agilent = 1,
    Sciex = 2,
    Shimadzu = 3,
    ThermoFisher = 4,
    Waters = 5,
    Selected = Agilent,
    Isolation = ThermoFisher,
    Mobility = Waters,
}

/// <summary>
/// Scan mode of the scan-specific part of an acquisition condition (also named ScanKind).
/// </summary>
internal enum ConditionKind : byte
{
    None = 0,
    PrecursorIonScan = 1,
    ProductIonScan = 2,
    NeutralLossScan = 3,
    NeutralGainScan = 4,
}

/// <summary>
/// An unsigned number written as a one-byte positive fix int (0 to 55).
/// </summary>
internal readonly struct FixedUInt
{
    private readonly uint value;

    public FixedUInt(uint value)
    {
        this.value = value;
    }

    public uint GetValue() => value;
}

/// <summary>Type of a decimal value with a marker byte (0xd1) and no payload.</summary>
internal struct DecimalMarker
{
}

/// <summary>Type of an extension value with a marker byte (0xd4) and no payload.</summary>
internal struct ExtensionMarker
{
}

/// <summary>
/// Names of the version 2 function descriptor values.
/// </summary>
internal static class Constants
{
    internal static class CompoundTypes
    {
        internal const string CARBOHYDRATE = "Carbohydrate";
        internal const string PROTEIN = "Protein";
    }

    internal static class PolarityTypes
    {
        internal const string POSITIVE = "Positive";
        internal const string NEGATIVE = "Negative";
    }

    internal static class EnrichmentAnalysisDetailTags
    {
        internal const string CAN_ROUTE = "CanRoute";
        internal const string CAN_ROUTE_YES = "Yes";
        internal const string CAN_ROUTE_NO = "No";
    }
}
