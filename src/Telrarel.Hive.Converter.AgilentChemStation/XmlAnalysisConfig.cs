/*
 * Reads an XML analysis configuration in the constructor and keeps three arrays from it. It finds
 * the first element with a given local name and walks every namespaced section below it. Sections
 * whose kind starts with one prefix supply channel info and entries, and sections with another
 * prefix supply alternate entries. Any array with no matching source stays null, and a later
 * matching section overwrites an earlier one.
 */
using System.Linq;
using System.Xml.Linq;

sealed class XmlAnalysisConfig : XmlConfigBase
{
    private readonly XmlItem[] entries;
    private readonly ChannelInfo[] channelInfo;
    private readonly XmlItem[] alternateEntries;

    internal XmlAnalysisConfig(string path) : base(path)
    {
        XElement root;

        // Matching on LocalName ignores the namespace and takes the first such element in document
        // order.
        root = document.Descendants().FirstOrDefault(element => element.Name.LocalName == StringLookup.Get(-1660148167));
        if (root == null)
        {
            // A missing root leaves all three arrays null.
            return;
        }

        foreach (XElement element in root.Descendants(Namespace + StringLookup.Get(-1660148103)))
        {
            XmlSection section = new XmlSection(element);

            if (section.GetKind().StartsWith(StringLookup.Get(-1660148032)) == true)
            {
                // Every step is null-conditional, so a missing nested section or element yields
                // null and leaves channelInfo unchanged.
                XElement channelElement = section.GetElement().Descendants(Namespace + StringLookup.Get(-1660148103))?.Select(child => new XmlSection(child))?.FirstOrDefault(child => child.GetKind() == StringLookup.Get(-1660148207))?.GetElement()?.Descendants(Namespace + StringLookup.Get(-1660148022))?.FirstOrDefault();
                if (channelElement != null)
                {
                    channelInfo = ChannelReader.ToChannelInfo(ChannelReader.Read(channelElement));
                }
                // An existing section with no item elements yields an empty array, not null, and
                // that empty array replaces earlier entries.
                XmlItem[] items = (from child in section.GetElement().Descendants(Namespace + StringLookup.Get(-1660148103)) select new XmlSection(child))?.FirstOrDefault(child => child.GetKind() == StringLookup.Get(-1660147993))?.GetElement()?.Descendants(Namespace + StringLookup.Get(-1660143479))?.Select(item => new XmlItem(item))?.ToArray();
                if (items != null)
                {
                    entries = items;
                }
            }
            else if (section.GetKind().StartsWith(StringLookup.Get(-1660148002)) == true)
            {
                // Unlike the entries lookup, this nested section is picked by GetName rather than
                // GetKind.
                XmlItem[] items = (from child in section.GetElement().Descendants(Namespace + StringLookup.Get(-1660148103)) select new XmlSection(child))?.FirstOrDefault(child => child.GetName() == StringLookup.Get(-1660147980))?.GetElement()?.Descendants(Namespace + StringLookup.Get(-1660143479))?.Select(item => new XmlItem(item))?.ToArray();
                if (items != null)
                {
                    alternateEntries = items;
                }
            }
        }
    }

    internal XmlItem[] GetEntries()
    {
        // Returns the stored array itself, which may be null.
        return entries;
    }

    internal ChannelInfo[] GetChannelInfo()
    {
        return channelInfo;
    }

    internal XmlItem[] GetAlternateEntries()
    {
        return alternateEntries;
    }
}
