/*
 * Holds descriptive metadata for one recorded data set as plain get/set pairs plus a free-form
 * string dictionary, and writes it into a properties chunk of a CompressedHiveWriter. WriteTo
 * writes a start marker and the format tag, then each field under a fixed numeric section tag (1
 * to 13, then 55 for the dictionary), then an end marker, so the tag numbers and their order
 * define the written layout. SetRecordedAt also derives the normalized time, so the two stay
 * linked unless SetNormalizedTime is called afterwards. WriteTo does not write the normalized
 * time.
 */
using System;
using System.Collections.Generic;

using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal sealed partial class HeaderMetadata
{
    private string formatTag;
    private string title;
    private string operatorName;
    private string deviceModel;
    private double? lowFrequency;
    private double? highFrequency;
    private string unit;
    private DateTime? recordedAt;
    private DateTime? normalizedTime;
    private AlroliaInstrumentManufacturers manufacturer;
    private string sensorId;
    private string channelName;
    private string description;
    private string comments;
    private string notes;
    /// <summary>
    /// Starts out empty, so GetProperties returns a non-null dictionary until SetProperties
    /// replaces it, possibly with null.
    /// </summary>
    private Dictionary<string, string> properties = new Dictionary<string, string>();

    public HeaderMetadata()
    {
    }

    public string GetFormatTag() { return formatTag; }
    public void SetFormatTag(string value) { formatTag = value; }

    public string GetTitle() { return title; }
    public void SetTitle(string value) { title = value; }

    public string GetOperatorName() { return operatorName; }
    public void SetOperatorName(string value) { operatorName = value; }

    public string GetDeviceModel() { return deviceModel; }
    public void SetDeviceModel(string value) { deviceModel = value; }

    public double? GetLowFrequency() { return lowFrequency; }
    public void SetLowFrequency(double? value) { lowFrequency = value; }

    public double? GetHighFrequency() { return highFrequency; }
    public void SetHighFrequency(double? value) { highFrequency = value; }

    public string GetUnit() { return unit; }
    public void SetUnit(string value) { unit = value; }

    /// <summary>
    /// 分析日時(設定時に基準時間も一緒に設定する)
    /// </summary>
    public DateTime? GetRecordedAt() { return recordedAt; }
    /// <summary>
    /// Normalization rules: null clears the normalized time; a UTC value is converted to local time
    /// (Kind Local); a Local value keeps its ticks but is relabelled Unspecified; an Unspecified
    /// value is copied unchanged. Example: 09:00 Local becomes 09:00 Unspecified, while 09:00 UTC
    /// becomes the same instant in the machine's local zone.
    /// </summary>
    public void SetRecordedAt(DateTime? value)
    {
        recordedAt = value;
        if (!recordedAt.HasValue) { SetNormalizedTime(null); return; }
        if (recordedAt.Value.Kind == DateTimeKind.Utc) { SetNormalizedTime(recordedAt.Value.ToLocalTime()); return; }
        if (recordedAt.Value.Kind == DateTimeKind.Local)
        {
            SetNormalizedTime(new DateTime(recordedAt.Value.Ticks, DateTimeKind.Unspecified)); return;
        }
        SetNormalizedTime(recordedAt);
    }

    public DateTime? GetNormalizedTime() { return normalizedTime; }
    /// <summary>
    /// Every later SetRecordedAt call overwrites this, so call it after setting the recorded time
    /// if a different value is needed.
    /// </summary>
    public void SetNormalizedTime(DateTime? value) { normalizedTime = value; }

    /// <summary>
    /// 製造元
    /// </summary>
    public AlroliaInstrumentManufacturers GetManufacturer() { return manufacturer; }
    public void SetManufacturer(AlroliaInstrumentManufacturers value) { manufacturer = value; }

    public string GetSensorId() { return sensorId; }
    public void SetSensorId(string value) { sensorId = value; }

    public string GetChannelName() { return channelName; }
    public void SetChannelName(string value) { channelName = value; }

    public string GetDescription() { return description; }
    public void SetDescription(string value) { description = value; }

    public string GetComments() { return comments; }
    public void SetComments(string value) { comments = value; }

    public string GetNotes() { return notes; }
    public void SetNotes(string value) { notes = value; }

    /// <summary>
    /// Returns the stored dictionary itself, so edits made by a caller change what WriteTo later
    /// writes.
    /// </summary>
    public Dictionary<string, string> GetProperties() { return this.properties; }
    public void SetProperties(Dictionary<string, string> value) { this.properties = value; }

    /// <summary>
    /// The format tag is written without a condition and before any section tag.
    /// </summary>
    public void WriteTo(CompressedHiveWriter src)
    {
        src.Write(ChunkId.PropertiesStart);
        src.WriteString(GetFormatTag());
        MetadataCodec.WriteOptionalField(src, 1u, GetTitle());
        MetadataCodec.WriteOptionalField(src, 2u, GetOperatorName());
        MetadataCodec.WriteOptionalField(src, 3u, GetDeviceModel());
        MetadataCodec.WriteOptionalField(src, 4u, GetLowFrequency());
        MetadataCodec.WriteOptionalField(src, 5u, GetHighFrequency());
        MetadataCodec.WriteOptionalField(src, 6u, GetUnit());
        MetadataCodec.WriteOptionalField(src, 7u, GetSensorId());
        MetadataCodec.WriteOptionalField(src, 8u, GetChannelName());
        MetadataCodec.WriteOptionalField(src, 9u, GetDescription());
        MetadataCodec.WriteOptionalField(src, 10u, GetComments());
        // The recorded time is written as tag 11 followed by the DateTime value, and only when one
        // is set.
        if (GetRecordedAt().HasValue) {
            src.Write(new SectionTag(11u));
            src.Write(GetRecordedAt().Value);
        }
        // Manufacturer NA is skipped. Any other value is written as tag 12 followed by a second
        // SectionTag that carries the enum's numeric value.
        if (GetManufacturer() != AlroliaInstrumentManufacturers.NA) {
            src.Write(new SectionTag(12u));
            src.Write(new SectionTag((UInt32)GetManufacturer()));
        }
        MetadataCodec.WriteOptionalField(src, 13u, GetNotes());
        // Tag 55 carries the property dictionary and is the last field before the end marker.
        MetadataCodec.WriteOptionalField(src, 55u, GetProperties());
        src.Write(ChunkId.PropertiesEnd);
    }
}
