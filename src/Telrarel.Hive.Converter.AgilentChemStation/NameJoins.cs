using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;

/// <summary>
/// The names the readers call for members the classes hold under other names.
/// </summary>
internal static class NameJoins
{
    // DadSignalParam (RawDataExporter)
    internal static double? GetWavelength(this DadSignalParam param) => param.LowValue();
    internal static double? GetBandwidth(this DadSignalParam param) => param.HighValue();
    internal static double? GetReferenceWavelength(this DadSignalParam param) => param.RangeLow();
    internal static double? GetReferenceBandwidth(this DadSignalParam param) => param.RangeHigh();

    // ChannelInfo (RawDataExporter, MsWindData)
    internal static string GetName(this ChannelInfo info) => info.GetLabel();
    internal static string GetSignal(this ChannelInfo info) => info.GetNormalizedLabel();
    internal static double GetWavelength(this ChannelInfo info) => info.GetLowerBound();
    internal static double GetBandwidth(this ChannelInfo info) => info.GetUpperBound();
    internal static double? GetReferenceWavelength(this ChannelInfo info) => info.GetLowerLimit();
    internal static double? GetReferenceBandwidth(this ChannelInfo info) => info.GetUpperLimit();

    // XML helpers (XmlAnalysisConfig, RawDataExporter)
    internal static string GetKind(this XmlConfigBase.XmlSection section) => section.GetName();
    internal static string GetName(this XmlConfigBase.XmlItem item) => item.GetKind();
    internal static string GetValue(this XmlConfigBase.XmlItem item) => item.GetValueText();
}

/// <summary>Reads the channel records of an XML channel element (XmlConfigBase.RecordParser).</summary>
internal static class ChannelReader
{
    internal static XmlConfigBase.XmlItem[][] Read(XElement element) => XmlConfigBase.RecordParser.ParseRecords(element);

    internal static ChannelInfo[] ToChannelInfo(XmlConfigBase.XmlItem[][] records) => XmlConfigBase.RecordParser.BuildSummaries(records);
}

internal static class CollectionHelper
{
    internal static void ForEach<T>(IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }
}
