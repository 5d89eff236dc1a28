/*
 * Parses a method XML file, whose path is given to the constructor, into a list of ScanEntry. The
 * parse is one forward pass in which flags track which block, group, entry or segment element is
 * open. Numbers and values read in enclosing elements carry into entries as they are created. Load
 * runs in the constructor, so GetItems is filled once construction ends. PrintItems writes the
 * list to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal sealed class MethodFile
{
private string xmlContent;

private List<ScanEntry> items;
public MethodFile(string path)
{
SetXmlContent(path);
Load();
}
public string GetXmlContent()
{
return xmlContent;

}
private void SetXmlContent(string value)
{
xmlContent = value;
}
public List<ScanEntry> GetItems()
{
return items;
}
private void SetItems(List<ScanEntry> value)
{
items = value;
}
private void Load()
{
string name;
XmlReader reader;
ScanEntry entry = null;
Segment segment = null;
bool inBlock = false;
bool inGroup = false;
bool inEntry = false;
bool inSegment = false;
double? primaryValue = null;
double? secondaryValue = null;
int blockNumber = 0;
int groupNumber = 0;
int segmentNumber = 0;
bool? blockFlag = null;
List<ScanEntry> entries = new List<ScanEntry>();

// The stored string is passed to XmlTextReader as a location, so it names the file to read rather
// than holding XML text. DTDs are ignored.
XmlTextReader textReader = new XmlTextReader(GetXmlContent());
textReader.DtdProcessing = DtdProcessing.Ignore;
try
{

XmlReaderSettings settings;
settings = new XmlReaderSettings();
reader = XmlReader.Create(textReader, settings);
while (reader.Read())
{
// The first branch only sets or clears context flags. End tags reset carried numbers and values so
// they do not leak into the next block or segment.
if (reader.NodeType == XmlNodeType.Element)
{
name = reader.LocalName;

if (name == StringLookup.GetString(-72656254))
{
inBlock = true;
}
else if (name == StringLookup.GetString(-72656240))
{
inGroup = true;
}
else if (name == StringLookup.GetString(-72656282))
{
inEntry = true;
}
else if (name == StringLookup.GetString(-72656268))
{
inSegment = true;
}
}
else if (reader.NodeType == XmlNodeType.EndElement)
{
name = reader.LocalName;

if (name == StringLookup.GetString(-72656254))
{
secondaryValue = null;
primaryValue = secondaryValue;
blockNumber = 0;
inBlock = false;
blockFlag = null;
}
else if (name == StringLookup.GetString(-72656240))
{
groupNumber = 0;
inGroup = false;
}
else if (name == StringLookup.GetString(-72656282))
{
inEntry = false;
}
else if (name == StringLookup.GetString(-72656268))
{
secondaryValue = null;
primaryValue = secondaryValue;
segmentNumber = 0;
inSegment = false;
}
}

// Everything below reads element content only. ReadString consumes the element's text.
if (reader.NodeType != XmlNodeType.Element)
{
continue;
}

name = reader.LocalName;

if (name == StringLookup.GetString(-72656320))
{
int number = 0;

if (int.TryParse(reader.ReadString(), out number))
{
// A number goes to the innermost open context, in the order entry, group, block, segment. An entry
// number also stamps the current group and block numbers on that entry.
if (inEntry)
{
entry.SetNumber(number);
entry.SetGroup(groupNumber);
entry.SetBlock(blockNumber);
}
else if (inGroup)
{
groupNumber = number;
}
else if (inBlock)
{
blockNumber = number;
}
else if (inSegment)
{
// The segment number is also saved so a segment created later in the pass reuses it.
segment.SetNumber(segmentNumber = number);
}
}
}
else if (name == StringLookup.GetString(-72656292))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
// A parsed primary value is kept for the next entry's time and copied to the open segment.
primaryValue = value;

if (inSegment)
{
segment.SetPrimary(value);
}
}
}
else if (name == StringLookup.GetString(-72656340))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
secondaryValue = value;

if (inSegment)
{
segment.SetSecondary(value);
}
}
}
else if (name == StringLookup.GetString(-72656282))
{
// Each entry start creates and lists a new entry. It takes the last primary value as its time and
// the block flag if one was read.
entry = new ScanEntry();
entries.Add(entry);
entry.SetTime(primaryValue);

if (blockFlag.HasValue)
{
entry.SetActive(blockFlag.Value);
}
}
else if (name == StringLookup.GetString(-72656268))
{
// A segment starts with the currently carried number and values. Elements inside it can override
// them.
Segment created = new Segment();
created.SetNumber(segmentNumber);
created.SetPrimary(primaryValue);
created.SetSecondary(secondaryValue);
segment = created;
}
else if (name == StringLookup.GetString(-72656322))
{
bool flag;

if (bool.TryParse(reader.ReadString(), out flag))
{
// The flag is kept only inside a block and applies to entries created after it.
if (inBlock)
{
blockFlag = flag;
}
}
}

// Inside an entry, primary, secondary, energy, extra and flag fall back to 0 or false when parsing
// fails. The stop, step and value fields are left unset instead.
if (inEntry)
{
name = reader.LocalName;

if (name == StringLookup.GetString(-72656372))
{
entry.SetName(reader.ReadString());
}
else if (name == StringLookup.GetString(-72656365))
{
double value = 0d;
double.TryParse(reader.ReadString(), out value);
entry.SetPrimary(value);
}
else if (name == StringLookup.GetString(-72656414))
{
double value = 0d;
double.TryParse(reader.ReadString(), out value);
entry.SetSecondary(value);
}
else if (name == StringLookup.GetString(-72656387))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
entry.SetPrimaryStop(value);
}
}
else if (name == StringLookup.GetString(-72656435))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
entry.SetSecondaryStop(value);
}
}
else if (name == StringLookup.GetString(-72656419))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
entry.SetPrimaryStep(value);
}
}
else if (name == StringLookup.GetString(-72656477))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
entry.SetSecondaryStep(value);
}
}
else if (name == StringLookup.GetString(-72656463))
{
double value = 0d;
double.TryParse(reader.ReadString(), out value);
entry.SetEnergy(value);
}
else if (name == StringLookup.GetString(-72656485))
{
double value = 0d;
double.TryParse(reader.ReadString(), out value);
entry.SetExtra(value);
}
else if (name == StringLookup.GetString(-72656489))
{
bool value = false;
bool.TryParse(reader.ReadString(), out value);
entry.SetFlag(value);
}
else if (name == StringLookup.GetString(-72656544))
{
double value;

if (double.TryParse(reader.ReadString(), out value))
{
entry.SetValue(value);
}
}
}

if (inSegment && reader.LocalName == StringLookup.GetString(-72656526))
{
int point;

// Each parsable point is appended to the current segment's list.
if (int.TryParse(reader.ReadString(), out point))
{
segment.GetPoints().Add(point);
}
}

}

reader.Close();

}
finally
{
// The text reader is disposed even if parsing throws.
textReader.Dispose();

}

// Drops entries whose GetActive() is false. Sorts by GetTime ascending, then GetPrimary and GetSecondary descending.
SetItems(entries.Where(item => item.GetActive() != false).OrderBy(item => item.GetTime()).ThenByDescending(item => item.GetPrimary()).ThenByDescending(item => item.GetSecondary()).ToList());

}
/// <summary>
/// Prints every item, then the count, and blocks on Console.ReadLine until input arrives.
/// </summary>
internal void PrintItems()
{
Console.WriteLine(StringLookup.GetString(-72656570));

foreach (ScanEntry entry in GetItems())
{
Console.WriteLine(entry.ToString());
}

Console.WriteLine(StringLookup.GetString(-72656596), GetItems().Count);
Console.Write(StringLookup.GetString(-72656615));
Console.ReadLine();

}
}
