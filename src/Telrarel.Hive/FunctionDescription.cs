/*
 * Holds one function description decoded from tagged fields: a function type, a coefficient array,
 * condition entries, links that refer to entries by index, and string attributes.
 * ReadFunctionDescription fills the fields from a DataReader and then binds each link to its
 * entry, so links carry their conditions only after that read completes. WriteFunctionDescription
 * emits the type, coefficients and attributes between begin and end kinds, using the same tag
 * numbers 2, 1 and 55 that the read accepts.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Exceptions;
using System.Collections.Generic;

internal sealed class FunctionDescription
{
    private AnalysisKind functionType;

    /// <summary>
    /// Starts as an empty dictionary, so GetAttributes returns a non-null value until SetAttributes
    /// replaces it.
    /// </summary>
    private Dictionary<string, string> attributes = new Dictionary<string, string>();

    private float[]? coefficients;

    private List<ConditionEntry>? entries;

    private List<ConditionRecord>? links;

    public AnalysisKind GetFunctionType()
    {
        return functionType;
    }

    public void SetFunctionType(AnalysisKind value)
    {
        functionType = value;
    }

    public Dictionary<string, string> GetAttributes()
    {
        return attributes;
    }

    public void SetAttributes(Dictionary<string, string>? value)
    {
        // A null value is stored as given, so GetAttributes then returns null.
        attributes = value;
    }

    public float[]? GetCoefficients()
    {
        return coefficients;
    }

    public void SetCoefficients(float[]? value)
    {
        coefficients = value;
    }

    public List<ConditionEntry>? GetEntries()
    {
        return entries;
    }

    public void SetEntries(List<ConditionEntry>? value)
    {
        entries = value;
    }

    public List<ConditionRecord>? GetLinks()
    {
        return links;
    }

    public void SetLinks(List<ConditionRecord>? value)
    {
        links = value;
    }

    /// <summary>
    /// Reads tagged fields until the first non-tag value; unknown tags are skipped. Links then
    /// point into the entries by index.
    /// </summary>
    public void ReadFunctionDescription(DataReader reader)
    {
        while (reader.IsPositiveFixInt())
        {
            uint num = reader.ReadUInt();
            switch (num)
            {
            case 1u:
                SetCoefficients(reader.ReadAsArrayFloat());
                break;
            case 2u:
                // The value is narrowed to a byte before the cast, so a stored 258 becomes kind 2.
                SetFunctionType((AnalysisKind)(byte)reader.ReadUInt());
                break;
            case 3u:
                {
                    // A count of zero or less leaves an empty list, and a repeated tag 3 replaces
                    // the earlier list rather than appending to it.
                    int num7 = reader.ReadInt32();
                    SetEntries(new List<ConditionEntry>());
                    int num3 = 0;
                    while (num3 < num7)
                    {
                        ConditionEntry entry = new ConditionEntry();
                        entry.ReadFrom(reader);
                        GetEntries()!.Add(entry);
                        num3++;
                    }
                    break;
                }
            case 4u:
                {
                    int num4 = reader.ReadInt32();
                    // Same rules as the entries: a non-positive count gives an empty list, and a
                    // repeated tag 4 replaces the earlier list.
                    SetLinks(new List<ConditionRecord>());
                    int num5 = 0;
                    while (num5 < num4)
                    {
                        ConditionRecord link = new ConditionRecord();
                        link.ReadFrom(reader);
                        GetLinks()!.Add(link);
                        num5++;
                    }
                    break;
                }
            case 55u:
                SetAttributes(MeasurementHelpers.ParseKeyValuePairs(reader.ReadString()));
                break;
            default:
                // The value is read and discarded only so the reader lands on the next tag.
                reader.ReadTypedValue(out _);
                break;
            }
        }
        // Links are resolved only when both lists are present; a file with links but no entries
        // keeps its links unresolved.
        if (GetLinks() == null || GetEntries() == null)
        {
            return;
        }
        foreach (ConditionRecord item in GetLinks()!)
        {
            // The priority serves as the zero-based position in the entries list; for example, a
            // value of 2 with three entries binds the third entry.
            var entryIndex = item.GetPriority();
            // An index outside the entries list is reported as a format error instead of an index
            // exception.
            if (entryIndex < 0 || entryIndex >= GetEntries()!.Count)
            {
                throw new HiveException(StringTable.Lookup(-591045945));
            }
            item.SetCondition(GetEntries()![entryIndex]);
        }
    }

    public void WriteFunctionDescription(AnnotationWriter writer)
    {
        writer.Write(HiveBlockKind.BeginOfFunctionDescription);
        // Entries and links are not written back; only the function type, the coefficients and the
        // attributes are written.
        writer.Write(true);
        // A function type of zero is omitted, so it reads back as the default.
        if (GetFunctionType() != 0)
        {
            writer.Write(new FixedUInt(2u));
            writer.Write(new FixedUInt((uint)GetFunctionType()));
        }
        // A null or empty coefficient array is omitted entirely rather than written as an empty
        // array.
        if (GetCoefficients()?.Length > 0)
        {
            writer.Write(new FixedUInt(1u));
            writer.WriteSingleArray(GetCoefficients());
        }
        // Tag 55 matches the read side, which parses the attributes back with ParseKeyValuePairs.
        MeasurementHelpers.WriteField(writer, 55u, GetAttributes());
        writer.Write(HiveBlockKind.EndOfFunctionDescription);
    }
}
