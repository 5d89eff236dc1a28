/*
 * Mutable description of an instrument: its identity, value limits, versions, acquisition time,
 * manufacturer and free-form properties. WriteTo serializes all of this as one tagged record
 * between InstrumentBegin and InstrumentEnd. Setting AcquisitionTime also recomputes
 * UtcAcquisitionTime. To give UtcAcquisitionTime a value of its own, set it after AcquisitionTime,
 * because setting AcquisitionTime later overwrites it.
 */
using System;
using System.Collections.Generic;

using Telrarel.ALROLIA.Common;

internal sealed class InstrumentRecord
{
    private string m_id;

    private string m_name;

    private string m_code;

    private string m_model;

    private double? m_minimumValue;

    private double? m_maximumValue;

    private string m_comment;

    private DateTime? m_acquisitionTime;

    private DateTime? m_utcAcquisitionTime;

    private AlroliaInstrumentManufacturers m_manufacturer;

    private string m_vendor;

    private string m_softwareVersion;

    private string m_firmwareVersion;

    private string m_serialNumber;

    private string m_description;

    /// <summary>
    /// Starts empty rather than null, so callers can add entries at once unless they replace the
    /// dictionary through the setter.
    /// </summary>
    private Dictionary<string, string> m_properties = new Dictionary<string, string>();

    public InstrumentRecord()
    {
    }

    public string Id
    {
        get => this.m_id;
        set => this.m_id = value;
    }

    public string Name
    {
        get => this.m_name;
        set => this.m_name = value;
    }

    public string Code
    {
        get => this.m_code;
        set => this.m_code = value;
    }

    public string Model
    {
        get => this.m_model;
        set => this.m_model = value;
    }

    public double? MinimumValue
    {
        get => this.m_minimumValue;
        set => this.m_minimumValue = value;
    }

    public double? MaximumValue
    {
        get => this.m_maximumValue;
        set => this.m_maximumValue = value;
    }

    public string Comment
    {
        get => this.m_comment;
        set => this.m_comment = value;
    }

    public DateTime? AcquisitionTime
    {
        get => this.m_acquisitionTime;
        set
        {
            // UtcAcquisitionTime is derived from the new value by its Kind. Null clears it, Utc is
            // passed through ToLocalTime, Local keeps the same ticks relabelled Unspecified, and
            // Unspecified is copied unchanged. For example, Utc 12:00 on a machine at UTC+9 stores
            // 21:00.
            this.m_acquisitionTime = value;
            if (!this.m_acquisitionTime.HasValue)
            {
                this.UtcAcquisitionTime = null;
                return;
            }
            if (this.m_acquisitionTime.Value.Kind == DateTimeKind.Utc)
            {
                this.UtcAcquisitionTime = new DateTime?(this.m_acquisitionTime.Value.ToLocalTime());
                return;
            }
            if (this.m_acquisitionTime.Value.Kind == DateTimeKind.Local)
            {
                this.UtcAcquisitionTime = new DateTime?(new DateTime(this.m_acquisitionTime.Value.Ticks, DateTimeKind.Unspecified));
                return;
            }
            this.UtcAcquisitionTime = this.m_acquisitionTime;
        }
    }

    public DateTime? UtcAcquisitionTime
    {
        get => this.m_utcAcquisitionTime;
        set => this.m_utcAcquisitionTime = value;
    }

    public AlroliaInstrumentManufacturers Manufacturer
    {
        get => this.m_manufacturer;
        set => this.m_manufacturer = value;
    }

    public string Vendor
    {
        get => this.m_vendor;
        set => this.m_vendor = value;
    }

    public string SoftwareVersion
    {
        get => this.m_softwareVersion;
        set => this.m_softwareVersion = value;
    }

    public string FirmwareVersion
    {
        get => this.m_firmwareVersion;
        set => this.m_firmwareVersion = value;
    }

    public string SerialNumber
    {
        get => this.m_serialNumber;
        set => this.m_serialNumber = value;
    }

    public string Description
    {
        get => this.m_description;
        set => this.m_description = value;
    }

    public Dictionary<string, string> Properties
    {
        get => this.m_properties;
        set => this.m_properties = value;
    }

    /// <summary>
    /// Id is written untagged straight after the begin tag. Each remaining field carries a fixed
    /// numeric tag, 1 to 13 and 55 for Properties, which readers of the record depend on.
    /// UtcAcquisitionTime is not serialized.
    /// </summary>
    public void WriteTo(IRecordWriter writer)
    {
        writer.Write(RecordTag.InstrumentBegin);
        writer.Write(this.Id);
        BinaryHelpers.WriteTagged(writer, 1u, this.Name);
        BinaryHelpers.WriteTagged(writer, 2u, this.Code);
        BinaryHelpers.WriteTagged(writer, 3u, this.Model);
        BinaryHelpers.WriteTagged(writer, 4u, this.MinimumValue);
        BinaryHelpers.WriteTagged(writer, 5u, this.MaximumValue);
        BinaryHelpers.WriteTagged(writer, 6u, this.Comment);
        BinaryHelpers.WriteTagged(writer, 7u, this.Vendor);
        BinaryHelpers.WriteTagged(writer, 8u, this.SoftwareVersion);
        BinaryHelpers.WriteTagged(writer, 9u, this.FirmwareVersion);
        BinaryHelpers.WriteTagged(writer, 10u, this.SerialNumber);

        if (this.AcquisitionTime.HasValue)
        {
            // Tags 11 and 12 are written by hand as a tag wire value followed by the value, and
            // only when there is something to write.
            writer.Write(new WireValue(11u));
            writer.Write(this.AcquisitionTime.Value);
        }

        // NA is treated as absent and omitted; any other manufacturer is written as its enum value
        // cast to uint.
        if (this.Manufacturer != AlroliaInstrumentManufacturers.NA)
        {
            writer.Write(new WireValue(12u));
            writer.Write(new WireValue((uint)(int)this.Manufacturer));
        }

        BinaryHelpers.WriteTagged(writer, 13u, this.Description);
        BinaryHelpers.WriteTagged(writer, 55u, this.Properties);
        writer.Write(RecordTag.InstrumentEnd);
    }
}
