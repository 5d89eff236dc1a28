/*
 * Holds the metadata describing one measurement and moves it to and from the hive stream format.
 * Read parses the layout for the stream's major format version. Version 2 gathers tagged strings
 * into fields and a preset-property dictionary, then fills empty fields, the start time, the
 * limits and the extra properties from that dictionary. Version 3 maps each tag straight onto a
 * field. Write always emits the version 3 layout with the tag numbers Read accepts, so a version 2
 * descriptor is rewritten as version 3.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class MeasurementDescriptor
{
    private string _uid;
    private string _name;
    private string _comment;
    private string _operatorName;
    private double? _lowerLimit;
    private double? _upperLimit;
    private string _instrumentModel;
    private DateTime? _startTime;
    /// <summary>
    /// Filled by SetStartTime from the start time; see there for how each DateTimeKind is mapped.
    /// </summary>
    private DateTime? _startTimeUtc;
    private InstrumentManufacturers _manufacturer;
    private string _serialNumber;
    private string _sampleName;
    private string _sampleId;
    private string _vialNumber;
    private string _batchName;
    /// <summary>
    /// This field through _timestampTicks hold version 2 inputs that Read turns into the public
    /// fields; Write emits none of them.
    /// </summary>
    private string _otherInfo;
    private string _instrumentName;
    private string _timestampText;
    private long? _timestampTicks;
    /// <summary>
    /// Starts empty and is replaced, not merged, by SetExtraProperties. The getter returns this
    /// same dictionary, so changes made through it affect what Write emits.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> _extraProperties = new System.Collections.Generic.Dictionary<string, string>();
    /// <summary>
    /// Keyed by the lookup names used in Read. Add throws ArgumentException on a repeated key, so a
    /// version 2 stream that repeats one of those tags makes Read throw.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> _presetProperties = new System.Collections.Generic.Dictionary<string, string>();
    public MeasurementDescriptor()
    {
    }
    public string GetUid()
    {
        return _uid;
    }
    public void SetUid(string value)
    {
        _uid = value;
    }
    public string GetName()
    {
        return _name;
    }
    public void SetName(string value)
    {
        _name = value;
    }
    public string GetComment()
    {
        return _comment;
    }
    public void SetComment(string value)
    {
        _comment = value;
    }
    public string GetOperatorName()
    {
        return _operatorName;
    }
    public void SetOperatorName(string value)
    {
        _operatorName = value;
    }
    public double? GetLowerLimit()
    {
        return _lowerLimit;
    }
    public void SetLowerLimit(double? value)
    {
        _lowerLimit = value;
    }
    public double? GetUpperLimit()
    {
        return _upperLimit;
    }
    public void SetUpperLimit(double? value)
    {
        _upperLimit = value;
    }
    public string GetInstrumentModel()
    {
        return _instrumentModel;
    }
    public void SetInstrumentModel(string value)
    {
        _instrumentModel = value;
    }
    public DateTime? GetStartTime()
    {
        return _startTime;
    }
    public void SetStartTime(DateTime? value)
    {
        _startTime = value;
        // _startTimeUtc follows the kind of the value. A UTC value is converted to local time, a
        // local value keeps its ticks but is relabelled Unspecified, and an Unspecified value or
        // null is copied unchanged.
        if (_startTime.HasValue == false)
        {
            SetStartTimeUtc(null);
            return;
        }
        if (_startTime.Value.Kind == DateTimeKind.Utc)
        {
            SetStartTimeUtc(_startTime.Value.ToLocalTime());
            return;
        }
        if (_startTime.Value.Kind == DateTimeKind.Local)
        {
            SetStartTimeUtc(new DateTime(_startTime.Value.Ticks, DateTimeKind.Unspecified));
            return;
        }
        SetStartTimeUtc(_startTime);
    }
    public DateTime? GetStartTimeUtc()
    {
        return _startTimeUtc;
    }
    public void SetStartTimeUtc(DateTime? value)
    {
        _startTimeUtc = value;
    }
    public InstrumentManufacturers GetManufacturer()
    {
        return _manufacturer;
    }
    public void SetManufacturer(InstrumentManufacturers value)
    {
        _manufacturer = value;
    }
    public string GetSerialNumber()
    {
        return _serialNumber;
    }
    public void SetSerialNumber(string value)
    {
        _serialNumber = value;
    }
    public string GetSampleName()
    {
        return _sampleName;
    }
    public void SetSampleName(string value)
    {
        _sampleName = value;
    }
    public string GetSampleId()
    {
        return _sampleId;
    }
    public void SetSampleId(string value)
    {
        _sampleId = value;
    }
    public string GetVialNumber()
    {
        return _vialNumber;
    }
    public void SetVialNumber(string value)
    {
        _vialNumber = value;
    }
    public string GetBatchName()
    {
        return _batchName;
    }
    public void SetBatchName(string value)
    {
        _batchName = value;
    }
    public Dictionary<string, string> GetExtraProperties()
    {
        return _extraProperties;
    }
    public void SetExtraProperties(Dictionary<string, string> value)
    {
        _extraProperties = value;
    }

    private InstrumentManufacturers EnumerateManufacturer(string name)
    {
        if (string.IsNullOrEmpty(name) == true)
        {
            return (InstrumentManufacturers)(0);
        }
        // Skips the first two values in Enum.GetValues order, which is ascending by value. It
        // returns the first remaining member whose name occurs anywhere in the name, ignoring
        // case, after spaces become underscores. With no match, FirstOrDefault yields the zero
        // value.
        InstrumentManufacturers result = Enum.GetValues(typeof(InstrumentManufacturers)).Cast<InstrumentManufacturers>().Skip(2).FirstOrDefault(m => 0 <= name.Replace(' ', '_').IndexOf(m.ToString(), StringComparison.OrdinalIgnoreCase));
        if (result == (InstrumentManufacturers)(0))
        {
            // When no member name matched, three exact names, compared ignoring case, map to fixed
            // values.
            if (name.Equals("AIRIS_Mini", StringComparison.OrdinalIgnoreCase) == true)
            {
                result = (InstrumentManufacturers)(6);
            } else if (name.Equals("Panna_cotta", StringComparison.OrdinalIgnoreCase) == true)
            {
                result = (InstrumentManufacturers)(1);
            } else if (name.Equals("Tinaroma", StringComparison.OrdinalIgnoreCase) == true)
            {
                result = (InstrumentManufacturers)(1);
            }
        }
        return result;
    }
    private void SetInstrumentName(string value)
    {
        _instrumentName = value;
        // Setting the instrument name also recomputes the manufacturer; this is the only way the
        // version 2 path sets one, as it has no manufacturer tag.
        SetManufacturer(EnumerateManufacturer(_instrumentName));
    }
    private void AddPresetProperty(string key, string value)
    {
        _presetProperties.Add(key, value);
    }
    public void Read(HiveStreamReader reader)
    {
        // Only major versions 2 and 3 are parsed; for any other version nothing is read from the
        // stream and the object is left unchanged.
        if (reader.GetFormatVersion().Major == 2)
        {
            reader.ExpectBlockMarker(FormatSymbols.BeginOfMeasurementDescriptor);
            // An Int32 after the marker is read and discarded.
            reader.ReadInt32();
            // The title is used only as the fallback for an empty instrument model.
            string title = reader.ReadString();
            uint tag;
            string text;
            // Tags repeat until the next value is not a positive fixint, which ends the list
            // before the closing marker.
            while (reader.IsPositiveFixInt())
            {
                tag = reader.ReadSmallUInt();
                switch (tag)
                {
                    case 30: {
                        // Tag 30 is the only tag followed by an Int64 rather than a string.
                        _timestampTicks = reader.ReadInt64();
                        break;
                    }
                    default: {
                        // The string is read before the tag is checked, so it is the value of an
                        // unknown tag too.
                        text = reader.ReadString();
                        switch (tag)
                        {
                            case 1: {
                                SetInstrumentModel(text);
                                break;
                            }
                            case 2: {
                                SetSerialNumber(text);
                                break;
                            }
                            case 3: {
                                SetInstrumentName(text);
                                break;
                            }
                            case 4: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057067), text);
                                break;
                            }
                            case 5: {
                                SetSampleName(text);
                                break;
                            }
                            case 6: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057073), text);
                                break;
                            }
                            case 7: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057108), text);
                                break;
                            }
                            case 8: {
                                _timestampText = text;
                                break;
                            }
                            case 9: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057144), text);
                                break;
                            }
                            case 10: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056919), text);
                                break;
                            }
                            case 11: {
                                SetComment(text);
                                break;
                            }
                            case 12: {
                                SetName(text);
                                break;
                            }
                            case 13: {
                                SetVialNumber(text);
                                break;
                            }
                            case 14: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056951), text);
                                break;
                            }
                            case 15: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056967), text);
                                break;
                            }
                            case 16: {
                                SetSampleId(text);
                                break;
                            }
                            case 17: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057004), text);
                                break;
                            }
                            case 18: {
                                AddPresetProperty(StringDecoder.Lookup(-1765057024), text);
                                break;
                            }
                            case 19: {
                                SetOperatorName(text);
                                break;
                            }
                            case 20: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056784), text);
                                break;
                            }
                            case 21: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056789), text);
                                break;
                            }
                            case 22: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056827), text);
                                break;
                            }
                            case 23: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056834), text);
                                break;
                            }
                            case 24: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056855), text);
                                break;
                            }
                            case 25: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056889), text);
                                break;
                            }
                            case 26: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056650), text);
                                break;
                            }
                            case 27: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056662), text);
                                break;
                            }
                            case 28: {
                                AddPresetProperty(StringDecoder.Lookup(-1765056701), text);
                                break;
                            }
                            case 29: {
                                _otherInfo = text;
                                break;
                            }
                            default: {
                                // Unknown tags are skipped; their value was already read above.
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            // The fallbacks run only after every tag is read, so a direct tag always beats a
            // preset value, whatever order the tags came in.
            if (string.IsNullOrEmpty(this.GetInstrumentModel()) == true)
            {
                this.SetInstrumentModel(title);
            }
            // When tag 5 gave no sample name, the tag 6 preset is used, else the tag 7 preset.
            if (string.IsNullOrEmpty(this.GetSampleName()) == true)
            {
                if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765057073), out string sampleName) == true)
                {
                    this.SetSampleName(sampleName);
                }
                else if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765057108), out sampleName) == true)
                {
                    this.SetSampleName(sampleName);
                }
            }
            // Timestamp text from tag 8 wins; otherwise the tag 9 preset is used, then the tag 10
            // preset.
            if (string.IsNullOrEmpty(_timestampText) == true)
            {
                if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765057144), out string timestampText) == true)
                {
                    _timestampText = timestampText;
                }
                else if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765056919), out timestampText) == true)
                {
                    _timestampText = timestampText;
                }
            }
            // With both ticks and text present, the ticks win and the text is never parsed.
            if (_timestampTicks.HasValue == true)
            {
                // Ticks are taken as UTC, so SetStartTime stores their local-time equivalent in
                // _startTimeUtc.
                this.SetStartTime(new DateTime(_timestampTicks.Value, DateTimeKind.Utc));
            }
            else if (string.IsNullOrEmpty(_timestampText) == false)
            {
                DateTime parsed;
                // Formats are tried in order, ending with a TryParse that uses the current
                // culture. Text with an offset or Z matched by K or zzz parses as Local kind,
                // while the literal 'Z' format and the underscore-separated format give
                // Unspecified.
                if (DateTime.TryParseExact(_timestampText, new string[] { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", "yyyy-MM-dd' 'HH:mm:ss.fffffffzzz" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed)
                    || DateTime.TryParseExact(_timestampText, "yyyy-MM-dd'T'HH:mm:ss.FFFF'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed)
                    || DateTime.TryParseExact(_timestampText, "ddd_MMM__d_HH_mm_ss_yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed)
                    || DateTime.TryParse(_timestampText, out parsed))
                {
                    // A Local result is converted to UTC, and any result outside the two special
                    // cases keeps its parsed kind. The manufacturer test below depends on tag 3,
                    // since only an instrument name sets the manufacturer on this path.
                    if (parsed.Kind == DateTimeKind.Local)
                    {
                        this.SetStartTime(parsed.ToUniversalTime());
                    }
                    else if (this.GetManufacturer() == (InstrumentManufacturers)(6))
                    {
                        // [NOTE]
                        // バージョン2までのHMDにタイムスタンプが記録される際のタイムゾーンの不一致問題に対応するための暫定処置。
                        this.SetStartTime(new DateTime(parsed.Ticks, DateTimeKind.Utc));
                    }
                    else
                    {
                        this.SetStartTime(parsed);
                    }
                }
            }
            // Limits come only from the tag 21 and 22 presets, parsed with the invariant culture
            // and thousands separators, so "1,234.5" becomes 1234.5. Text that fails to parse
            // stores null, and an absent preset leaves the limit untouched.
            if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765056789), out string lowerText) == true)
            {
                if (double.TryParse(lowerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double lower) == true)
                {
                    this.SetLowerLimit(lower);
                }
                else
                {
                    this.SetLowerLimit(null);
                }
            }
            if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765056827), out string upperText) == true)
            {
                if (double.TryParse(upperText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double upper) == true)
                {
                    this.SetUpperLimit(upper);
                }
                else
                {
                    this.SetUpperLimit(null);
                }
            }
            // When tag 16 gave no sample ID, the tag 14 preset is used, then the tag 15 preset.
            if (string.IsNullOrEmpty(this.GetSampleId()) == true)
            {
                if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765056951), out string sampleId) == true)
                {
                    this.SetSampleId(sampleId);
                }
                else if (_presetProperties.TryGetValue(StringDecoder.Lookup(-1765056967), out sampleId) == true)
                {
                    this.SetSampleId(sampleId);
                }
            }
            // Extra properties start from the pairs parsed from the tag 29 text.
            this.SetExtraProperties(StringCodec.ParsePairs(_otherInfo));
            // Adds every preset whose key the parsed pairs lack, so on a shared key the tag 29
            // value wins, and presets already used for fields above are copied too. The filter
            // sees the parsed pairs because the new dictionary is stored only after ToDictionary
            // has finished.
            this.SetExtraProperties(this.GetExtraProperties().Concat(_presetProperties.Where(IsContainsOtherInfo)).ToDictionary((kv) => kv.Key, (kv) => kv.Value));
            // The end marker must follow the tag list directly; the fallback steps above read
            // nothing from the stream.
            reader.ExpectBlockMarker(FormatSymbols.EndOfMeasurementDescriptor);
            return;
        }
        if (reader.GetFormatVersion().Major == 3)
        {
            // Version 3 uses HiveSymbols markers instead of the version 2 block markers.
            reader.ExpectSymbol(HiveSymbols.BeginOfMeasurementDescription);
            // A version 3 description begins with the UID string, before any tag.
            this.SetUid(reader.ReadString());
            uint tag;
            while (reader.IsPositiveFixInt())
            {
                tag = reader.ReadSmallUInt();
                switch (tag)
                {
                    case 1: {
                        this.SetName(reader.ReadString());
                        break;
                    }
                    case 2: {
                        this.SetComment(reader.ReadString());
                        break;
                    }
                    case 3: {
                        this.SetOperatorName(reader.ReadString());
                        break;
                    }
                    case 4: {
                        this.SetLowerLimit(reader.ReadDouble());
                        break;
                    }
                    case 5: {
                        this.SetUpperLimit(reader.ReadDouble());
                        break;
                    }
                    case 6: {
                        this.SetInstrumentModel(reader.ReadString());
                        break;
                    }
                    case 7: {
                        this.SetSerialNumber(reader.ReadString());
                        break;
                    }
                    case 8: {
                        this.SetSampleName(reader.ReadString());
                        break;
                    }
                    case 9: {
                        this.SetSampleId(reader.ReadString());
                        break;
                    }
                    case 10: {
                        this.SetVialNumber(reader.ReadString());
                        break;
                    }
                    case 11: {
                        // The start time keeps whatever kind ReadDateTime returns, and
                        // SetStartTime derives _startTimeUtc from it.
                        this.SetStartTime(reader.ReadDateTime());
                        break;
                    }
                    case 12: {
                        // The value passes through a byte cast, so only its low 8 bits select the
                        // manufacturer.
                        this.SetManufacturer((InstrumentManufacturers)(byte)reader.ReadSmallUInt());
                        break;
                    }
                    case 13: {
                        this.SetBatchName(reader.ReadString());
                        break;
                    }
                    case 55: {
                        // Replaces any extra properties already set rather than merging into them.
                        this.SetExtraProperties(StringCodec.ParseSymbolPairs(reader.ReadString()));
                        break;
                    }
                    default: {
                        object ignored;
                        // Unrecognized tags are skipped by reading their typed value, so they do
                        // not stop parsing.
                        reader.ReadTypedValue(out ignored);
                        break;
                    }
                }
            }
            // The closing symbol must come right after the last tag.
            reader.ExpectSymbol(HiveSymbols.EndOfMeasurementDescription);
        }
    }
    public void Write(HiveWriter writer)
    {
        writer.WriteSymbol(HiveSymbols.BeginOfMeasurementDescription);
        // The UID is written unconditionally and without a tag, at the position Read expects it.
        writer.WriteString(this.GetUid());
        // Field tags 1 to 10, 13 and 55 match the version 3 cases in Read.
        StringCodec.WriteField(writer, 1u, this.GetName());
        StringCodec.WriteField(writer, 2u, this.GetComment());
        StringCodec.WriteField(writer, 3u, this.GetOperatorName());
        StringCodec.WriteField(writer, 4u, this.GetLowerLimit());
        StringCodec.WriteField(writer, 5u, this.GetUpperLimit());
        StringCodec.WriteField(writer, 6u, this.GetInstrumentModel());
        StringCodec.WriteField(writer, 7u, this.GetSerialNumber());
        StringCodec.WriteField(writer, 8u, this.GetSampleName());
        StringCodec.WriteField(writer, 9u, this.GetSampleId());
        StringCodec.WriteField(writer, 10u, this.GetVialNumber());
        // The start time is emitted only when present, as tag header 11 followed by the value.
        if (this.GetStartTime().HasValue == true)
        {
            writer.WriteLengthHeader(new BoundedValue(11u));
            // Writes the start time itself, not _startTimeUtc.
            writer.WriteDateTime(this.GetStartTime().Value);
        }
        // The zero value, which EnumerateManufacturer returns when nothing matches, is not
        // written; otherwise the value goes out through the same WriteLengthHeader call used for
        // tags.
        if (this.GetManufacturer() != (InstrumentManufacturers)(0))
        {
            writer.WriteLengthHeader(new BoundedValue(12u));
            writer.WriteLengthHeader(new BoundedValue((uint)this.GetManufacturer()));
        }
        StringCodec.WriteField(writer, 13u, this.GetBatchName());
        StringCodec.WriteField(writer, 55u, this.GetExtraProperties());
        writer.WriteSymbol(HiveSymbols.EndOfMeasurementDescription);
    }
    /// <summary>
    /// Returns true when the key is absent from the current extra properties, so Where keeps only
    /// presets that add a new key.
    /// </summary>
    private bool IsContainsOtherInfo(KeyValuePair<string, string> kv)
    {
        return this.GetExtraProperties().ContainsKey(kv.Key) == false;
    }
}
