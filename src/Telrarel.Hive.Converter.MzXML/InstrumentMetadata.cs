/*
 * Holds the descriptive values of one instrument or acquisition record as get/set pairs, and
 * writes them as tagged fields through Serialize. SetTimestamp also fills in a normalized copy of
 * the timestamp, which Serialize does not write. Serialize writes RecordTag.File and the
 * identifier, then numbered fields 1 to 10, the optional tags 11 and 12, fields 13 and 55, and
 * finally RecordTag.FileTop. Those field numbers and their order define the written layout.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class InstrumentMetadata
{
    private string identifier;
    private string title;
    private string description;
    /// <summary>保存日時</summary>
    private string category;
    /// <summary>開始時刻 [min]</summary>
    private double? minValue;
    /// <summary>終了時刻 [min]</summary>
    private double? maxValue;
    private string unit;
    /// <summary>分析開始日時</summary>
    private DateTime? timestamp;
    /// <summary>
    /// Derived by SetTimestamp; calling SetNormalizedTimestamp directly can leave it out of step
    /// with the timestamp.
    /// </summary>
    private DateTime? normalizedTimestamp;
    private AlroliaInstrumentManufacturers manufacturer;
    private string model;
    private string firmware;
    private string serialNumber;
    private string location;
    private string operatorName;

    /// <summary>
    /// Starts as an empty dictionary, so Serialize has attributes to pass even when none were set.
    /// </summary>
    private Dictionary<string, string> attributes = new Dictionary<string, string>();

    public string GetIdentifier() => this.identifier;
    public void SetIdentifier(string value) => this.identifier = value;

    public string GetTitle() => this.title;
    public void SetTitle(string value) => this.title = value;

    public string GetDescription() => this.description;
    public void SetDescription(string value) => this.description = value;

    public string GetCategory() => this.category;
    public void SetCategory(string value) => this.category = value;

    public double? GetMinValue() => this.minValue;
    public void SetMinValue(double? value) => this.minValue = value;

    public double? GetMaxValue() => this.maxValue;
    public void SetMaxValue(double? value) => this.maxValue = value;

    public string GetUnit() => this.unit;
    public void SetUnit(string value) => this.unit = value;

    public DateTime? GetTimestamp() => this.timestamp;
    /// <summary>
    /// UTC values become local time, which has Kind Local. Local values keep their ticks but become
    /// Unspecified, so local 10:00 stays 10:00. Unspecified values are copied unchanged, and null
    /// clears the normalized value.
    /// </summary>
    public void SetTimestamp(DateTime? value)
    {
        this.timestamp = value;

        if(timestamp == null)
        {
            this.SetNormalizedTimestamp(null);
        }
        else
        {
            if(timestamp.Value.Kind == DateTimeKind.Utc)
            {
                this.SetNormalizedTimestamp(timestamp.Value.ToLocalTime());
            }
            else if(timestamp.Value.Kind == DateTimeKind.Local)
            {
                this.SetNormalizedTimestamp(new DateTime(timestamp.Value.Ticks, DateTimeKind.Unspecified));
            }
            else
            {
                if(timestamp.HasValue)
                {
                    this.SetNormalizedTimestamp(timestamp);
                }
            }
        }
    }

    public DateTime? GetNormalizedTimestamp() => this.normalizedTimestamp;
    public void SetNormalizedTimestamp(DateTime? value) => this.normalizedTimestamp = value;

    public AlroliaInstrumentManufacturers GetManufacturer() => this.manufacturer;
    public void SetManufacturer(AlroliaInstrumentManufacturers value) => this.manufacturer = value;

    public string GetModel() => this.model;
    public void SetModel(string value) => this.model = value;

    public string GetFirmware() => this.firmware;
    public void SetFirmware(string value) => this.firmware = value;

    public string GetSerialNumber() => this.serialNumber;
    public void SetSerialNumber(string value) => this.serialNumber = value;

    public string GetLocation() => this.location;
    public void SetLocation(string value) => this.location = value;

    public string GetOperatorName() => this.operatorName;
    public void SetOperatorName(string value) => this.operatorName = value;

    public Dictionary<string, string> GetAttributes() => this.attributes;
    public void SetAttributes(Dictionary<string, string> value) => this.attributes = value;

    /// <summary>
    /// Writes the fields in a fixed order between the File and FileTop tags, passing nullable or
    /// string fields to KeyValueCodec.WriteField with their field number.
    /// </summary>
    public void Serialize(ChunkWriter zj)
    {
        // OBJTYPE_FILE_TOP
        zj.btq(RecordTag.File);

        // ID
        zj.btq(this.GetIdentifier());
        // ProgramVision
        KeyValueCodec.WriteField(zj, 1, this.GetTitle());
        // Software
        KeyValueCodec.WriteField(zj, 2, this.GetDescription());
        // SaveDate
        KeyValueCodec.WriteField(zj, 3, this.GetCategory());
        // StartTime
        KeyValueCodec.WriteField(zj, 4, this.GetMinValue());
        // EndTime
        KeyValueCodec.WriteField(zj, 5, this.GetMaxValue());

        // FileName
        KeyValueCodec.WriteField(zj, 6, this.GetUnit());
        // Operator
        KeyValueCodec.WriteField(zj, 7, this.GetModel());
        // SampleName
        KeyValueCodec.WriteField(zj, 8, this.GetFirmware());
        // SeqFileName
        KeyValueCodec.WriteField(zj, 9, this.GetSerialNumber());
        // DataFileName
        KeyValueCodec.WriteField(zj, 10, this.GetLocation());

        // AnalysisStartTime
        if(this.GetTimestamp().HasValue)
        {
            // Tag 11 and the raw timestamp, not the normalized one, are written only when a
            // timestamp is set.
            zj.btq(new Tag(11));
            zj.btq(this.GetTimestamp().Value);
        }

        // InstrumentManufacturer
        if(this.GetManufacturer() != default(AlroliaInstrumentManufacturers))
        {
            // The manufacturer is skipped when it equals the enum's default; otherwise tag 12 is
            // written, followed by the enum's numeric value wrapped in a Tag.
            zj.btq(new Tag(12));
            zj.btq(new Tag((uint)this.GetManufacturer()));
        }

        // TuneFileName
        KeyValueCodec.WriteField(zj, 13, this.GetOperatorName());
        // Contents
        KeyValueCodec.WriteField(zj, 55, this.GetAttributes());

        // OBJTYPE_FILE_TOP
        zj.btq(RecordTag.FileTop);
    }
}
