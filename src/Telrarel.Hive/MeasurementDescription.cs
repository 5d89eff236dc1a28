/*
 * Holds the descriptive metadata of one measurement and moves it between a stream and typed
 * properties. Read accepts two layouts chosen by the reader's major format version. Version 2
 * stores numbered text fields, many of which go into a private legacy map and become properties
 * only after the whole list is read; version 3 stores typed numbered fields read straight into the
 * properties, and any other version reads nothing. Write always emits the version 3 layout.
 * Setting the timestamp also derives the local timestamp, and setting the manufacturer name
 * derives the manufacturer value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.Hive.DataAccess;

internal sealed class MeasurementDescription
{
    /// <summary>
    /// First string of a version 3 block, read before any numbered field.
    /// </summary>
    private string header;
    private string title;
    private string unit;
    private string source;
    private double? minimumValue;
    private double? maximumValue;
    private string description;
    private DateTime? timestamp;
    /// <summary>
    /// Derived from timestamp by SetTimestamp; it is never written and is rebuilt whenever
    /// timestamp is set.
    /// </summary>
    private DateTime? localTimestamp;
    private InstrumentManufacturers manufacturer;
    private string model;
    private string serialNumber;
    private string operatorName;
    private string location;
    private string comment;
    /// <summary>
    /// Replaced as a whole, not merged, by SetAttributes and by version 3 key 55.
    /// </summary>
    private Dictionary<string, string> attributes = new Dictionary<string, string>();
    /// <summary>
    /// Raw text of version 2 key 29, parsed into attributes at the end of Read.
    /// </summary>
    private string legacyAttributesText;
    /// <summary>
    /// Raw version 2 manufacturer text, kept beside the value derived from it.
    /// </summary>
    private string manufacturerName;
    /// <summary>
    /// Version 2 timestamp text from key 8 or a legacy attribute, parsed only when no tick count
    /// was read.
    /// </summary>
    private string timestampText;
    /// <summary>
    /// Version 2 key 30 tick count; when present it wins over any timestamp text and is taken as
    /// UTC.
    /// </summary>
    private long? timestampTicks;
    /// <summary>
    /// Version 2 values stored under names from StringTable; nothing here clears the map, so it
    /// keeps what earlier Read calls added.
    /// </summary>
    private Dictionary<string, string> legacyAttributes = new Dictionary<string, string>();

    public MeasurementDescription()
    {
    }

    public string GetHeader()
    {
        return header;
    }

    public void SetHeader(string value)
    {
        header = value;
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetTitle(string value)
    {
        title = value;
    }

    public string GetUnit()
    {
        return unit;
    }

    public void SetUnit(string value)
    {
        unit = value;
    }

    public string GetSource()
    {
        return source;
    }

    public void SetSource(string value)
    {
        source = value;
    }

    public double? GetMinimumValue()
    {
        return minimumValue;
    }

    public void SetMinimumValue(double? value)
    {
        minimumValue = value;
    }

    public double? GetMaximumValue()
    {
        return maximumValue;
    }

    public void SetMaximumValue(double? value)
    {
        maximumValue = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public DateTime? GetTimestamp()
    {
        return timestamp;
    }

    /// <summary>
    /// Keeps localTimestamp in step: a UTC value is converted to the machine's local time, a Local
    /// value keeps its ticks but becomes Unspecified, and an Unspecified value or null is copied as
    /// is.
    /// </summary>
    public void SetTimestamp(DateTime? value)
    {
        timestamp = value;
        if (!timestamp.HasValue)
        {
            SetLocalTimestamp(null);
            return;
        }
        if (timestamp.Value.Kind == DateTimeKind.Utc)
        {
            SetLocalTimestamp(new DateTime?(timestamp.Value.ToLocalTime()));
            return;
        }
        if (timestamp.Value.Kind == DateTimeKind.Local)
        {
            SetLocalTimestamp(new DateTime?(new DateTime(timestamp.Value.Ticks, DateTimeKind.Unspecified)));
            return;
        }
        SetLocalTimestamp(timestamp);
    }

    public DateTime? GetLocalTimestamp()
    {
        return localTimestamp;
    }

    public void SetLocalTimestamp(DateTime? value)
    {
        localTimestamp = value;
    }

    public InstrumentManufacturers GetManufacturer()
    {
        return manufacturer;
    }

    public void SetManufacturer(InstrumentManufacturers value)
    {
        manufacturer = value;
    }

    public string GetModel()
    {
        return model;
    }

    public void SetModel(string value)
    {
        model = value;
    }

    public string GetSerialNumber()
    {
        return serialNumber;
    }

    public void SetSerialNumber(string value)
    {
        serialNumber = value;
    }

    public string GetOperatorName()
    {
        return operatorName;
    }

    public void SetOperatorName(string value)
    {
        operatorName = value;
    }

    public string GetLocation()
    {
        return location;
    }

    public void SetLocation(string value)
    {
        location = value;
    }

    public string GetComment()
    {
        return comment;
    }

    public void SetComment(string value)
    {
        comment = value;
    }

    public Dictionary<string, string> GetAttributes()
    {
        return attributes;
    }

    public void SetAttributes(Dictionary<string, string> value)
    {
        attributes = value;
    }

    /// <summary>
    /// Maps free text to a manufacturer; empty or null text gives None.
    /// </summary>
    private InstrumentManufacturers ParseManufacturer(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return InstrumentManufacturers.None;
        }
        // After spaces become underscores, the first member in enum value order, past the first
        // two, whose name occurs in the text in any case wins; text containing "hioki" gives Hioki
        // when that member is past the first two and no earlier member's name also occurs.
        InstrumentManufacturers result = Enum.GetValues(typeof(InstrumentManufacturers)).Cast<InstrumentManufacturers>().Skip<InstrumentManufacturers>(2).FirstOrDefault<InstrumentManufacturers>((InstrumentManufacturers candidate) => 0 <= name.Replace(' ', '_').IndexOf(candidate.ToString(), StringComparison.OrdinalIgnoreCase));
        // With no name found, FirstOrDefault yields the enum's zero value; only when that equals
        // None are three exact names from StringTable compared, two of them mapping to Hioki.
        if (result == InstrumentManufacturers.None)
        {
            if (name.Equals(StringTable.Lookup(-591052768), StringComparison.OrdinalIgnoreCase))
            {
                result = InstrumentManufacturers.Oest;
            }
            else if (name.Equals(StringTable.Lookup(-591052779), StringComparison.OrdinalIgnoreCase))
            {
                result = InstrumentManufacturers.Hioki;
            }
            else if (name.Equals(StringTable.Lookup(-591052792), StringComparison.OrdinalIgnoreCase))
            {
                result = InstrumentManufacturers.Hioki;
            }
        }
        return result;
    }

    private string GetManufacturerName()
    {
        return manufacturerName;
    }

    private void SetManufacturerName(string value)
    {
        manufacturerName = value;
        // The value is re-derived on every call, so manufacturer follows the last name set.
        SetManufacturer(ParseManufacturer(manufacturerName));
    }

    private void AddLegacyAttribute(string key, string value)
    {
        // Dictionary.Add throws ArgumentException when the name is already present, such as a key
        // repeated in one descriptor or a second version 2 Read on the same object.
        legacyAttributes.Add(key, value);
    }

    public void Read(DataReader reader)
    {
        uint key;
        string text;
        uint fieldKey;
        if (reader.GetFormatVersion().Major == 2)
        {
            // The int32 after the begin marker is read only to step past it; the string after it
            // is the description used when key 1 is absent or empty.
            reader.ExpectMarker(BlockMarker.BeginOfMeasurementDescriptor);
            reader.ReadInt32();
            string fallbackDescription = reader.ReadString();
            // Fields continue while IsPositiveFixInt reports a key next; key 30 carries an int64
            // tick count and every other key a string.
            while (reader.IsPositiveFixInt())
            {
                key = reader.ReadUInt();
                if (key == 30u)
                {
                    timestampTicks = new long?(reader.ReadInt64());
                }
                else
                {
                    text = reader.ReadString();
                    // Keys 1 to 3, 5, 11 to 13, 16 and 19 set properties directly, 8 and 29 keep
                    // raw text for later parsing, and the rest are stored as legacy attributes; a
                    // later value for a directly set key replaces an earlier one.
                    if (key == 1u)
                    {
                        SetDescription(text);
                    }
                    else if (key == 2u)
                    {
                        SetModel(text);
                    }
                    else if (key == 3u)
                    {
                        SetManufacturerName(text);
                    }
                    else if (key == 4u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052547), text);
                    }
                    else if (key == 5u)
                    {
                        SetSerialNumber(text);
                    }
                    else if (key == 6u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052565), text);
                    }
                    else if (key == 7u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052602), text);
                    }
                    else if (key == 8u)
                    {
                        timestampText = text;
                    }
                    else if (key == 9u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052638), text);
                    }
                    else if (key == 10u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052671), text);
                    }
                    else if (key == 11u)
                    {
                        SetUnit(text);
                    }
                    else if (key == 12u)
                    {
                        SetTitle(text);
                    }
                    else if (key == 13u)
                    {
                        SetLocation(text);
                    }
                    else if (key == 14u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052447), text);
                    }
                    else if (key == 15u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052463), text);
                    }
                    else if (key == 16u)
                    {
                        SetOperatorName(text);
                    }
                    else if (key == 17u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052482), text);
                    }
                    else if (key == 18u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052502), text);
                    }
                    else if (key == 19u)
                    {
                        SetSource(text);
                    }
                    else if (key == 20u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052518), text);
                    }
                    else if (key == 21u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052537), text);
                    }
                    else if (key == 22u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052307), text);
                    }
                    else if (key == 23u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052332), text);
                    }
                    else if (key == 24u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052351), text);
                    }
                    else if (key == 25u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052365), text);
                    }
                    else if (key == 26u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052388), text);
                    }
                    else if (key == 27u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591052416), text);
                    }
                    else if (key == 28u)
                    {
                        AddLegacyAttribute(StringTable.Lookup(-591051153), text);
                    }
                    else if (key == 29u)
                    {
                        legacyAttributesText = text;
                    }
                    else
                    {
                        // Unknown keys are skipped; their value was already read as text above,
                        // so the next key is read from the right position.
                    }
                }
            }
            // Fallbacks run only after the whole list, so field order in the stream does not
            // matter; in particular key 3 has already set the manufacturer that the timestamp rule
            // below checks.
            if (string.IsNullOrEmpty(GetDescription()))
            {
                SetDescription(fallbackDescription);
            }
            // A missing serial number falls back to the attribute stored from key 6, then key 7.
            if (string.IsNullOrEmpty(GetSerialNumber()))
            {
                string serialText;
                if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052565), out serialText))
                {
                    SetSerialNumber(serialText);
                }
                else
                {
                    string serialAlternative;
                    if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052602), out serialAlternative))
                    {
                        SetSerialNumber(serialAlternative);
                    }
                }
            }
            // Timestamp text falls back to the attribute from key 9, then key 10.
            if (string.IsNullOrEmpty(timestampText))
            {
                string dateText;
                if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052638), out dateText))
                {
                    timestampText = dateText;
                }
                else
                {
                    string dateAlternative;
                    if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052671), out dateAlternative))
                    {
                        timestampText = dateAlternative;
                    }
                }
            }
            // A tick count is taken as UTC; otherwise the text is tried against three exact
            // formats, then two single formats, all in invariant culture, and finally
            // DateTime.TryParse with the current culture.
            if (timestampTicks != null)
            {
                SetTimestamp(new DateTime?(new DateTime(timestampTicks.Value, DateTimeKind.Utc)));
            }
            else if (!string.IsNullOrEmpty(timestampText))
            {
                DateTime parsed;
                if (DateTime.TryParseExact(timestampText, new string[]
                {
                    StringTable.Lookup(-591051170),
                    StringTable.Lookup(-591051198),
                    StringTable.Lookup(-591051229)
                }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out parsed) || DateTime.TryParseExact(timestampText, StringTable.Lookup(-591051261), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out parsed) || DateTime.TryParseExact(timestampText, StringTable.Lookup(-591051029), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out parsed) || DateTime.TryParse(timestampText, out parsed))
                {
                    // A Local result is converted to UTC, for Oest the wall-clock value is
                    // relabelled UTC with the same ticks, and any other result keeps the kind
                    // parsing gave it; text that fails every attempt sets no timestamp.
                    if (parsed.Kind == DateTimeKind.Local)
                    {
                        SetTimestamp(new DateTime?(parsed.ToUniversalTime()));
                    }
                    else if (GetManufacturer() == InstrumentManufacturers.Oest)
                    {
                        SetTimestamp(new DateTime?(new DateTime(parsed.Ticks, DateTimeKind.Utc)));
                    }
                    else
                    {
                        SetTimestamp(new DateTime?(parsed));
                    }
                }
            }
            // Minimum and maximum come from the attributes of keys 21 and 22, parsed in invariant
            // culture with thousands separators, so "1,234.5" gives 1234.5; unparsable text sets
            // null, and an absent attribute leaves the value unchanged.
            string minimumText;
            if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052537), out minimumText))
            {
                double minimum;
                if (double.TryParse(minimumText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out minimum))
                {
                    SetMinimumValue(new double?(minimum));
                }
                else
                {
                    SetMinimumValue(null);
                }
            }
            string maximumText;
            if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052307), out maximumText))
            {
                double maximum;
                if (double.TryParse(maximumText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out maximum))
                {
                    SetMaximumValue(new double?(maximum));
                }
                else
                {
                    SetMaximumValue(null);
                }
            }
            // A missing operator name falls back to the attribute from key 14, then key 15.
            if (string.IsNullOrEmpty(GetOperatorName()))
            {
                string operatorText;
                if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052447), out operatorText))
                {
                    SetOperatorName(operatorText);
                }
                else
                {
                    string operatorAlternative;
                    if (legacyAttributes.TryGetValue(StringTable.Lookup(-591052463), out operatorAlternative))
                    {
                        SetOperatorName(operatorAlternative);
                    }
                }
            }
            // Attributes become the pairs parsed from the key 29 text plus every legacy attribute
            // whose name is not already among them, so on a clash the parsed pair wins and
            // ToDictionary never sees a duplicate; legacy values used by the fallbacks above stay
            // in the map too.
            SetAttributes(MeasurementHelpers.ParseControlPairs(legacyAttributesText));
            SetAttributes(GetAttributes().Concat(from pair in legacyAttributes
                                                 where !GetAttributes().ContainsKey(pair.Key)
                                                 select pair).ToDictionary((KeyValuePair<string, string> pair) => pair.Key, (KeyValuePair<string, string> pair) => pair.Value));
            reader.ExpectMarker(BlockMarker.EndOfMeasurementDescriptor);
            return;
        }
        if (reader.GetFormatVersion().Major == 3)
        {
            // Version 3 has a fixed type per key: 4 and 5 are doubles, 11 a date-time, 12 an
            // unsigned manufacturer code, 55 key-value text, and the other known keys strings.
            reader.ExpectDataKind(HiveBlockKind.BeginOfMeasurementDescription);
            SetHeader(reader.ReadString());
            while (reader.IsPositiveFixInt())
            {
                fieldKey = reader.ReadUInt();
                if (fieldKey == 1u)
                {
                    SetTitle(reader.ReadString());
                }
                else if (fieldKey == 2u)
                {
                    SetUnit(reader.ReadString());
                }
                else if (fieldKey == 3u)
                {
                    SetSource(reader.ReadString());
                }
                else if (fieldKey == 4u)
                {
                    SetMinimumValue(new double?(reader.ReadDouble()));
                }
                else if (fieldKey == 5u)
                {
                    SetMaximumValue(new double?(reader.ReadDouble()));
                }
                else if (fieldKey == 6u)
                {
                    SetDescription(reader.ReadString());
                }
                else if (fieldKey == 7u)
                {
                    SetModel(reader.ReadString());
                }
                else if (fieldKey == 8u)
                {
                    SetSerialNumber(reader.ReadString());
                }
                else if (fieldKey == 9u)
                {
                    SetOperatorName(reader.ReadString());
                }
                else if (fieldKey == 10u)
                {
                    SetLocation(reader.ReadString());
                }
                else if (fieldKey == 11u)
                {
                    // Going through SetTimestamp also fills localTimestamp.
                    SetTimestamp(new DateTime?(reader.ReadDateTime()));
                }
                else if (fieldKey == 12u)
                {
                    // The code is narrowed to a byte before the cast, so only its low 8 bits
                    // count: 257 becomes 1.
                    SetManufacturer((InstrumentManufacturers)(byte)reader.ReadUInt());
                }
                else if (fieldKey == 13u)
                {
                    SetComment(reader.ReadString());
                }
                else if (fieldKey == 55u)
                {
                    // Replaces any attributes already held rather than adding to them.
                    SetAttributes(MeasurementHelpers.ParseKeyValuePairs(reader.ReadString()));
                }
                else
                {
                    object ignored;
                    // Values under unknown keys are read as whatever type they carry and
                    // discarded, keeping the reader aligned for the next key.
                    reader.ReadTypedValue(out ignored);
                }
            }
            reader.ExpectDataKind(HiveBlockKind.EndOfMeasurementDescription);
        }
    }

    /// <summary>
    /// Writes the version 3 layout whatever version was read, using the keys Read's version 3
    /// branch expects; the local timestamp and the version 2 raw texts are not written.
    /// </summary>
    public void Write(AnnotationWriter writer)
    {
        writer.Write(HiveBlockKind.BeginOfMeasurementDescription);
        writer.Write(GetHeader());
        MeasurementHelpers.WriteField(writer, 1u, GetTitle());
        MeasurementHelpers.WriteField(writer, 2u, GetUnit());
        MeasurementHelpers.WriteField(writer, 3u, GetSource());
        MeasurementHelpers.WriteField(writer, 4u, GetMinimumValue());
        MeasurementHelpers.WriteField(writer, 5u, GetMaximumValue());
        MeasurementHelpers.WriteField(writer, 6u, GetDescription());
        MeasurementHelpers.WriteField(writer, 7u, GetModel());
        MeasurementHelpers.WriteField(writer, 8u, GetSerialNumber());
        MeasurementHelpers.WriteField(writer, 9u, GetOperatorName());
        MeasurementHelpers.WriteField(writer, 10u, GetLocation());
        // Timestamp and manufacturer are written only when set, None counting as unset, each as a
        // FixedUInt key followed by its value.
        if (GetTimestamp() != null)
        {
            writer.Write(new FixedUInt(11u));
            writer.Write(GetTimestamp().Value);
        }
        if (GetManufacturer() != InstrumentManufacturers.None)
        {
            writer.Write(new FixedUInt(12u));
            writer.Write(new FixedUInt((uint)GetManufacturer()));
        }
        MeasurementHelpers.WriteField(writer, 13u, GetComment());
        MeasurementHelpers.WriteField(writer, 55u, GetAttributes());
        writer.Write(HiveBlockKind.EndOfMeasurementDescription);
    }

    // The measurement properties that Measurement exposes, on the keys that the program's writer (015's
    // MeasurementDescriptor) gives them; keys 1, 2, 7 and 13 carry properties the writer names no field for.
    internal string GetHash() => GetHeader();

    internal string GetSampleName() => GetSerialNumber();

    internal string GetSampleId() => GetOperatorName();

    internal string GetAcquisitionMethodFileName() => GetTitle();

    internal double? GetDilutionFactor() => GetMinimumValue();

    internal double? GetInjectionVolume() => GetMaximumValue();

    internal string GetOriginalFilePath() => GetUnit();

    internal string GetInstrumentProductName() => GetDescription();

    internal string GetPlateCode() => GetModel();

    internal string GetMeasurementUserName() => GetSource();

    internal string GetWellCode() => GetLocation();

    /// <summary>
    /// Returns the stored timestamp, not the derived local one.
    /// </summary>
    internal DateTime? GetMeasurementDateTime() => GetTimestamp();

    internal InstrumentManufacturers GetInstrumentManufacturer() => GetManufacturer();

    internal string GetSourceFileDefinition() => GetComment();

    /// <summary>
    /// Returns the attributes dictionary itself behind a read-only interface, so changes made
    /// through GetAttributes show through it, while a later SetAttributes leaves a view taken
    /// earlier on the old dictionary.
    /// </summary>
    internal IReadOnlyDictionary<string, string> GetSupplementalProperties() => GetAttributes();
}
