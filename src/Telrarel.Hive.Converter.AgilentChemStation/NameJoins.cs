using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Telrarel.ALROLIA.AgilentChemStationReader;

/// <summary>
/// The names the readers call for members the classes hold under other names.
/// </summary>
internal static class NameJoins
{
    // ChannelInfo (RawDataExporter, MsWindData)
    internal static string GetName(this ChannelInfo info) => info.GetLabel();
    internal static string GetSignal(this ChannelInfo info) => info.GetNormalizedLabel();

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
