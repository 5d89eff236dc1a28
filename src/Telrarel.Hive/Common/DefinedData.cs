namespace Telrarel.Hive.Common;

/// <summary>
/// Keys of a legacy spectrum's properties that name the raw-data format it was converted from.
/// </summary>
internal static class DefinedData
{
    internal const string Format_AgilentDotD = "Format_AgilentDotD";
    internal const string Format_ThermoFisherRaw = "Format_ThermoFisherRaw";
    internal const string Format_WatersRaw = "Format_WatersRaw";
}
