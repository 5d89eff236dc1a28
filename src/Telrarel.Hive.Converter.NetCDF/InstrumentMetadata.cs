/*
 * Holds descriptive fields for an instrument and its acquisition as get/set method pairs, and
 * writes them in one pass with WriteMetadata. Every setter just stores its argument, except
 * SetAcquisitionTime, which also recomputes the separate local-time copy. A caller that wants its
 * own local value must therefore set it after the acquisition time. WriteMetadata reads the fields
 * only through their getters and emits them between two PacketTag markers in a fixed order, each
 * paired with a fixed numeric code.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;

internal sealed class InstrumentMetadata
{
    public string Title()
    {
        return this.title;
    }
    public void SetTitle(string str)
    {
        this.title = str;
    }
    private string title;

    public string ModelName()
    {
        return this.modelName;
    }
    public void SetModelName(string str)
    {
        this.modelName = str;
    }
    private string modelName;

    public string SerialNumber()
    {
        return this.serialNumber;
    }
    public void SetSerialNumber(string str)
    {
        this.serialNumber = str;
    }
    private string serialNumber;

    public string FirmwareVersion()
    {
        return this.firmwareVersion;
    }
    public void SetFirmwareVersion(string str)
    {
        this.firmwareVersion = str;
    }
    private string firmwareVersion;

    public double? LowMass()
    {
        return this.lowMass;
    }
    public void SetLowMass(double? num)
    {
        this.lowMass = num;
    }
    private double? lowMass;

    public double? HighMass()
    {
        return this.highMass;
    }
    public void SetHighMass(double? num)
    {
        this.highMass = num;
    }
    private double? highMass;

    public string ScanMode()
    {
        return this.scanMode;
    }
    public void SetScanMode(string str)
    {
        this.scanMode = str;
    }
    private string scanMode;

    public DateTime? AcquisitionTime()
    {
        return this.acquisitionTime;
    }
    public void SetAcquisitionTime(DateTime? dateTime)
    {
        this.acquisitionTime = dateTime;
        // AcquisitionTimeLocal is derived from the Kind of the stored time. Null gives null. Utc
        // is converted with ToLocalTime, so 12:00 UTC on a machine at UTC+2 becomes 14:00 with
        // Kind Local. Local keeps the same ticks but is relabelled Unspecified. Unspecified is
        // copied unchanged. Any value set earlier through SetAcquisitionTimeLocal is overwritten
        // here.
        if (this.acquisitionTime is null) { this.SetAcquisitionTimeLocal(null); }
        else if (this.acquisitionTime.Value.Kind == DateTimeKind.Utc  ) { this.SetAcquisitionTimeLocal(this.acquisitionTime.Value.ToLocalTime()); }
        else if (this.acquisitionTime.Value.Kind == DateTimeKind.Local) { this.SetAcquisitionTimeLocal(new DateTime(this.acquisitionTime.Value.Ticks, DateTimeKind.Unspecified)); }
        else                                                { this.SetAcquisitionTimeLocal(this.acquisitionTime); }
    }
    private DateTime? acquisitionTime;

    /// <summary>
    /// Returns whatever SetAcquisitionTime derived or a later direct SetAcquisitionTimeLocal
    /// stored; WriteMetadata never writes this value, only AcquisitionTime itself.
    /// </summary>
    public DateTime? AcquisitionTimeLocal()
    {
        return this.acquisitionTimeLocal;
    }
    public void SetAcquisitionTimeLocal(DateTime? dateTime)
    {
        this.acquisitionTimeLocal = dateTime;
    }
    private DateTime? acquisitionTimeLocal;

    public AlroliaInstrumentManufacturers Manufacturer()
    {
        return this.manufacturer;
    }
    public void SetManufacturer(AlroliaInstrumentManufacturers instrumentManufacturers)
    {
        this.manufacturer = instrumentManufacturers;
    }
    private AlroliaInstrumentManufacturers manufacturer;

    public string SoftwareName()
    {
        return this.softwareName;
    }
    public void SetSoftwareName(string str)
    {
        this.softwareName = str;
    }
    private string softwareName;

    public string SoftwareVendor()
    {
        return this.softwareVendor;
    }
    public void SetSoftwareVendor(string str)
    {
        this.softwareVendor = str;
    }
    private string softwareVendor;

    public string ContactName()
    {
        return this.contactName;
    }
    public void SetContactName(string str)
    {
        this.contactName = str;
    }
    private string contactName;

    public string ContactEmail()
    {
        return this.contactEmail;
    }
    public void SetContactEmail(string str)
    {
        this.contactEmail = str;
    }
    private string contactEmail;

    public string Notes()
    {
        return this.notes;
    }
    public void SetNotes(string str)
    {
        this.notes = str;
    }
    private string notes;

    public Dictionary<string, string> ExtraProperties()
    {
        return this.extraProperties;
    }
    public void SetExtraProperties(Dictionary<string, string> reference)
    {
        this.extraProperties = reference;
    }
    /// <summary>
    /// Starts as an empty dictionary, so ExtraProperties() is non-null unless SetExtraProperties is
    /// given null. The setter keeps the caller's dictionary reference, so changes the caller makes
    /// afterwards are seen when WriteMetadata runs.
    /// </summary>
    private Dictionary<string, string> extraProperties = new Dictionary<string, string>();

    public void WriteMetadata(PacketWriter writer)
    {
        // The tags here and at the end bracket the record: the title comes first with no code,
        // then codes 0x01 to 0x0D in ascending order, and 0x37 for the extra properties last.
        writer.jd((PacketTag)0x16);

        writer.jd(this.Title());
        SerializationHelpers.xx(writer, 0x01, this.ModelName());
        SerializationHelpers.xx(writer, 0x02, this.SerialNumber());
        SerializationHelpers.xx(writer, 0x03, this.FirmwareVersion());
        SerializationHelpers.xx(writer, 0x04, this.LowMass());
        SerializationHelpers.xx(writer, 0x05, this.HighMass());
        SerializationHelpers.xx(writer, 0x06, this.ScanMode());
        SerializationHelpers.xx(writer, 0x07, this.SoftwareName());
        SerializationHelpers.xx(writer, 0x08, this.SoftwareVendor());
        SerializationHelpers.xx(writer, 0x09, this.ContactName());
        SerializationHelpers.xx(writer, 0x0A, this.ContactEmail());
        // The acquisition time and manufacturer are written directly rather than through the
        // helper. The time is written only when it has a value, under code 0x0B. The manufacturer
        // is written only when it is not NA, under code 0x0C, with its enum value cast through int
        // to uint.
        if (this.AcquisitionTime().HasValue) { writer.jd(new PacketHeader(0x0B)); writer.jd(this.AcquisitionTime().Value); }
        if (this.Manufacturer() != AlroliaInstrumentManufacturers.NA) { writer.jd(new PacketHeader(0x0C)); writer.jd(new PacketHeader((uint)(int)this.Manufacturer())); }
        SerializationHelpers.xx(writer, 0x0D, this.Notes());
        SerializationHelpers.xx(writer, 0x37, this.ExtraProperties());
        writer.jd((PacketTag)0x17);
    }
}
