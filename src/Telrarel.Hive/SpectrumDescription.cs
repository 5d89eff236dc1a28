/*
 * Holds the metadata of one spectrum and reads it from two layouts. ReadSpectrumDescription reads
 * the version 3 layout: numbered tag/value pairs, then optional base-peak figures.
 * ReadScanDescription reads the legacy scan descriptor. It maps some of its fields to properties
 * and stores the rest as string annotations. WriteSpectrumDescription writes the version 3 tag
 * layout back out. The annotations dictionary is created on first access, and an empty one is
 * stored as null.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.Exceptions;
using System;
using System.Collections.Generic;

internal sealed class SpectrumDescription
{
    private int spectrumIndex;

    private int msLevel;

    private AcquisitionCondition acquisitionMode;

    private int? scanNumber;

    private int[]? peakOffsets;

    private ushort? chargeState;

    private PolarityTypes polarity;

    private double? minimumMz;

    private double? maximumMz;

    private double? precursorMz;

    private bool? isProfile;

    private ValueRange<double>? isolationRange;

    private SpectrumTypes spectrumType;

    private ValueRange<double>? massRange;

    private double? retentionTime;

    private SpectrumPointCollection? profilePoints;

    private SpectrumPointCollection? centroidPoints;

    private Dictionary<string, string>? annotations;

    private bool hasBasePeak;

    private double totalIonCurrent;

    private double basePeakIntensity;

    private double basePeakMz;

    public int GetSpectrumIndex()
    {
        return spectrumIndex;
    }

    public void SetSpectrumIndex(int value)
    {
        spectrumIndex = value;
    }

    public int GetMsLevel()
    {
        return msLevel;
    }

    public void SetMsLevel(int value)
    {
        msLevel = value;
    }

    public AcquisitionCondition GetAcquisitionMode()
    {
        return acquisitionMode;
    }

    public void SetAcquisitionMode(AcquisitionCondition value)
    {
        acquisitionMode = value;
    }

    public int? GetScanNumber()
    {
        return scanNumber;
    }

    public void SetScanNumber(int? value)
    {
        scanNumber = value;
    }

    public int[]? GetPeakOffsets()
    {
        return peakOffsets;
    }

    public void SetPeakOffsets(int[]? value)
    {
        peakOffsets = value;
    }

    public ushort? GetChargeState()
    {
        return chargeState;
    }

    public void SetChargeState(ushort? value)
    {
        chargeState = value;
    }

    public PolarityTypes GetPolarity()
    {
        return polarity;
    }

    public void SetPolarity(PolarityTypes value)
    {
        polarity = value;
    }

    public double? GetMinimumMz()
    {
        return minimumMz;
    }

    public void SetMinimumMz(double? value)
    {
        minimumMz = value;
    }

    public double? GetMaximumMz()
    {
        return maximumMz;
    }

    public void SetMaximumMz(double? value)
    {
        maximumMz = value;
    }

    public double? GetPrecursorMz()
    {
        return precursorMz;
    }

    public void SetPrecursorMz(double? value)
    {
        precursorMz = value;
    }

    public bool? GetIsProfile()
    {
        return isProfile;
    }

    public void SetIsProfile(bool? value)
    {
        isProfile = value;
    }

    public ValueRange<double>? GetIsolationRange()
    {
        return isolationRange;
    }

    public void SetIsolationRange(ValueRange<double>? value)
    {
        isolationRange = value;
    }

    public SpectrumTypes GetSpectrumType()
    {
        return spectrumType;
    }

    public void SetSpectrumType(SpectrumTypes value)
    {
        spectrumType = value;
    }

    public ValueRange<double>? GetMassRange()
    {
        return massRange;
    }

    public void SetMassRange(ValueRange<double>? value)
    {
        massRange = value;
    }

    public double? GetRetentionTime()
    {
        return retentionTime;
    }

    public void SetRetentionTime(double? value)
    {
        retentionTime = value;
    }

    public SpectrumPointCollection? GetProfilePoints()
    {
        return profilePoints;
    }

    public void SetProfilePoints(SpectrumPointCollection? value)
    {
        profilePoints = value;
    }

    public SpectrumPointCollection? GetCentroidPoints()
    {
        return centroidPoints;
    }

    public void SetCentroidPoints(SpectrumPointCollection? value)
    {
        centroidPoints = value;
    }

    /// <summary>
    /// Creates and keeps an empty dictionary on first access, so this never returns null.
    /// WriteSpectrumDescription calls it too, so writing leaves an empty dictionary behind.
    /// </summary>
    public Dictionary<string, string> GetAnnotations()
    {
        return annotations ?? (annotations = new Dictionary<string, string>());
    }

    /// <summary>
    /// A null or empty dictionary is stored as null, so the next GetAnnotations returns a new
    /// dictionary rather than the caller's empty one.
    /// </summary>
    public void SetAnnotations(Dictionary<string, string>? value)
    {
        if (value != null && value.Count != 0)
        {
            annotations = value;
        }
        else
        {
            annotations = null;
        }
    }

    internal bool GetHasBasePeak()
    {
        return hasBasePeak;
    }

    internal void SetHasBasePeak(bool value)
    {
        hasBasePeak = value;
    }

    internal double GetTotalIonCurrent()
    {
        return totalIonCurrent;
    }

    internal void SetTotalIonCurrent(double value)
    {
        totalIonCurrent = value;
    }

    internal double GetBasePeakIntensity()
    {
        return basePeakIntensity;
    }

    internal void SetBasePeakIntensity(double value)
    {
        basePeakIntensity = value;
    }

    internal double GetBasePeakMz()
    {
        return basePeakMz;
    }

    internal void SetBasePeakMz(double value)
    {
        basePeakMz = value;
    }

    internal void ReadSpectrumDescription(DataReader reader)
    {
        // Other major versions return at once, without reading or changing any field.
        if (reader.GetFormatVersion().Major != 3)
        {
            return;
        }
        reader.ExpectDataKind(HiveBlockKind.BeginOfSpectrumDescription);
        // Tags may come in any order, and a repeated tag overwrites the earlier value. The loop
        // stops at the first item that is not a positive fixint.
        while (reader.IsPositiveFixInt())
        {
            uint num = reader.ReadUInt();
            switch (num)
            {
            case 1u:
                SetRetentionTime(reader.ReadDouble());
                break;
            case 2u:
                SetScanNumber(reader.ReadInt32());
                break;
            case 3u:
                SetChargeState(reader.ReadUInt16());
                break;
            case 4u:
                SetMinimumMz(reader.ReadDouble());
                break;
            case 5u:
                SetMaximumMz(reader.ReadDouble());
                break;
            case 6u:
                SetPrecursorMz(reader.ReadDouble());
                break;
            case 7u:
                SetPeakOffsets(reader.ReadAsArrayInt32());
                break;
            case 8u:
                // Polarity and spectrum type are cast from the raw integer without any range
                // check.
                SetPolarity((PolarityTypes)(int)reader.ReadUInt());
                break;
            case 9u:
                SetSpectrumType((SpectrumTypes)(byte)reader.ReadUInt());
                break;
            case 10u:
                // C# evaluates arguments from left to right, so the first double read is Min and
                // the second is Max, the same order WriteSpectrumDescription writes them.
                SetMassRange(new ValueRange<double>(reader.ReadDouble(), reader.ReadDouble()));
                break;
            case 11u:
                SetIsolationRange(new ValueRange<double>(reader.ReadDouble(), reader.ReadDouble()));
                break;
            case 12u:
                SetIsProfile(reader.ReadBool());
                break;
            case 13u:
                SetMsLevel(reader.ReadInt32());
                break;
            case 55u:
                // The string is parsed into key/value pairs, and an empty result is stored as null
                // by SetAnnotations.
                SetAnnotations(MeasurementHelpers.ParseKeyValuePairs(reader.ReadString()));
                break;
            default:
                // The value of an unknown tag is read and discarded, so the fields that follow it
                // still line up.
                reader.ReadTypedValue(out _);
                break;
            }
        }
        // The base-peak figures are in the order total ion current, intensity, m/z. They are
        // doubles for versions newer than 3.2 and singles, widened to double, for older ones.
        SetHasBasePeak(reader.ReadBool());
        if (GetHasBasePeak())
        {
            if (VersionHelper.IsNewerVersion(reader.GetFormatVersion(), new Version(3, 2)))
            {
                SetTotalIonCurrent(reader.ReadDouble());
                SetBasePeakIntensity(reader.ReadDouble());
                SetBasePeakMz(reader.ReadDouble());
            }
            else
            {
                SetTotalIonCurrent(reader.ReadSingle());
                SetBasePeakIntensity(reader.ReadSingle());
                SetBasePeakMz(reader.ReadSingle());
            }
        }
        reader.ExpectDataKind(HiveBlockKind.EndOfSpectrumDescription);
    }

    /// <summary>
    /// Reads the legacy scan descriptor. The first uint32 goes into the annotations as text, the
    /// second is consumed and not kept, and a single supplies the minimum m/z.
    /// </summary>
    internal void ReadScanDescription(DataReader reader)
    {
        float? lowMass = null;
        float? highMass = null;
        reader.ExpectMarker(BlockMarker.BeginOfScanDescriptor);
        uint num = reader.ReadUInt32();
        reader.ReadUInt32();
        SetMinimumMz(reader.ReadSingle());
        // Each key added to this dictionary can appear only once, because Dictionary.Add throws
        // ArgumentException if a tag that adds a key is repeated.
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add(StringTable.Lookup(-591051841), num.ToString());
        ScanSelectionMode selection = ScanSelectionMode.NoSelection;
        // The loop ends when the next item is neither a positive fixint nor a map header, or at
        // the end-of-descriptor marker. Any other marker is consumed and the loop goes on.
        while (true)
        {
            if (reader.IsPositiveFixInt())
            {
                uint num2 = reader.ReadUInt();
                if (num2 == 1)
                {
                    SetPolarity((PolarityTypes)(int)reader.ReadUInt());
                    continue;
                }
                if (num2 == 2)
                {
                    // The selection mode is kept locally and turned into a charge state or an
                    // annotation after the loop.
                    selection = (ScanSelectionMode)(byte)reader.ReadUInt();
                    continue;
                }
                if (num2 == 3)
                {
                    SetPrecursorMz(reader.ReadSingle());
                    continue;
                }
                if (num2 == 4)
                {
                    dictionary.Add(StringTable.Lookup(-591051872), ((AcquisitionMode)(byte)reader.ReadUInt()).ToString());
                    continue;
                }
                if (num2 == 5)
                {
                    // The low and high mass are kept aside, because they form a range only if both
                    // are present.
                    lowMass = reader.ReadSingle();
                    continue;
                }
                if (num2 == 6)
                {
                    highMass = reader.ReadSingle();
                    continue;
                }
                if (num2 == 7)
                {
                    SetMaximumMz(reader.ReadSingle());
                    continue;
                }
                if (num2 == 8)
                {
                    dictionary.Add(StringTable.Lookup(-591051893), reader.ReadUInt32().ToString());
                    continue;
                }
                if (num2 == 9)
                {
                    Dictionary<string, string> dictionary2 = dictionary;
                    string key = StringTable.Lookup(-591052685);
                    float num5 = reader.ReadSingle();
                    dictionary2.Add(key, num5.ToString());
                    continue;
                }
                if (num2 == 10)
                {
                    Dictionary<string, string> dictionary3 = dictionary;
                    string key2 = StringTable.Lookup(-591052718);
                    float num5 = reader.ReadSingle();
                    dictionary3.Add(key2, num5.ToString());
                    continue;
                }
                reader.ReadTypedValue(out _);
            }
            else
            {
                if (!reader.IsMapHeader())
                {
                    break;
                }
                BlockMarker marker = reader.ReadMarker();
                if (marker == BlockMarker.BlockDescriptorForTotalAndBasePeak)
                {
                    SetHasBasePeak(true);
                    // The legacy base-peak block stores total ion current, m/z, intensity, then a
                    // fourth single that is read and dropped. This order differs from the version
                    // 3 layout.
                    SetTotalIonCurrent(reader.ReadSingle());
                    SetBasePeakMz(reader.ReadSingle());
                    SetBasePeakIntensity(reader.ReadSingle());
                    reader.ReadSingle();
                }
                else if (marker == BlockMarker.EndOfScanDescriptor)
                {
                    break;
                }
            }
        }
        // MS1 modes set charge state 1 and MS2 modes set 2. The MSG3 and MSG4 modes are kept as an
        // annotation, and any other mode leaves the charge state unchanged.
        switch (selection)
        {
            case ScanSelectionMode.MS1Only:
            case ScanSelectionMode.MS1Preferable:
                SetChargeState(1);
                break;
            case ScanSelectionMode.MS2Only:
            case ScanSelectionMode.MS2Preferable:
                SetChargeState(2);
                break;
            case ScanSelectionMode.MSG3Only:
            case ScanSelectionMode.MSG3Preferable:
            case ScanSelectionMode.MSG4Only:
                dictionary.Add(StringTable.Lookup(-591052751), selection.ToString());
                break;
        }
        if (lowMass.HasValue && highMass.HasValue)
        {
            SetMassRange(new ValueRange<double>(lowMass.Value, highMass.Value));
        }
        // The dictionary always holds at least the first uint32 entry, so the annotations are
        // never null after this call.
        SetAnnotations(dictionary);
    }

    /// <summary>
    /// Steps over a spectrum-index descriptor: a uint32 and two singles between its begin and end
    /// markers.
    /// </summary>
    internal void ReadSpectrumIndexDescription(DataReader reader)
    {
        reader.ExpectMarker(BlockMarker.BeginOfSpectrumIndexDescriptor);
        reader.ReadUInt32();
        float num = reader.ReadSingle();
        float num2 = reader.ReadSingle();
        new ValueRange<double>(num, num2);
        reader.ExpectMarker(BlockMarker.EndOfSpectrumIndexDescriptor);
    }

    /// <summary>
    /// Tags 1 to 6 are passed to MeasurementHelpers.WriteField along with their nullable values.
    /// The other tags are written only when set: non-empty peak offsets, non-zero polarity or
    /// spectrum type, non-null ranges (Min then Max), and an IsProfile that has a value.
    /// </summary>
    internal void WriteSpectrumDescription(AnnotationWriter writer)
    {
        writer.Write(HiveBlockKind.BeginOfSpectrumDescription);
        MeasurementHelpers.WriteField(writer, 1u, GetRetentionTime());
        MeasurementHelpers.WriteField(writer, 2u, GetScanNumber());
        MeasurementHelpers.WriteField(writer, 3u, GetChargeState());
        MeasurementHelpers.WriteField(writer, 4u, GetMinimumMz());
        MeasurementHelpers.WriteField(writer, 5u, GetMaximumMz());
        MeasurementHelpers.WriteField(writer, 6u, GetPrecursorMz());
        if (GetPeakOffsets()?.Length > 0)
        {
            writer.Write(new FixedUInt(7u));
            writer.Write(GetPeakOffsets());
        }
        // A polarity of zero is treated as unset and omitted, and so is a spectrum type of zero
        // below.
        if (GetPolarity() != 0)
        {
            writer.Write(new FixedUInt(8u));
            writer.Write(new FixedUInt((uint)GetPolarity()));
        }
        if (GetSpectrumType() != 0)
        {
            writer.Write(new FixedUInt(9u));
            writer.Write(new FixedUInt((uint)GetSpectrumType()));
        }
        if (GetMassRange() != null)
        {
            writer.Write(new FixedUInt(10u));
            writer.Write(GetMassRange()!.Min);
            writer.Write(GetMassRange()!.Max);
        }
        if (GetIsolationRange() != null)
        {
            writer.Write(new FixedUInt(11u));
            writer.Write(GetIsolationRange()!.Min);
            writer.Write(GetIsolationRange()!.Max);
        }
        if (GetIsProfile().HasValue)
        {
            MeasurementHelpers.WriteField(writer, 12u, GetIsProfile()!.Value);
        }
        // As with polarity, an MS level of zero is treated as unset and omitted.
        if (GetMsLevel() != 0)
        {
            MeasurementHelpers.WriteField(writer, 13u, GetMsLevel());
        }
        MeasurementHelpers.WriteField(writer, 55u, GetAnnotations());
        // The base-peak figures are always written as doubles, and ReadSpectrumDescription reads
        // doubles only when the reader's version is newer than 3.2.
        writer.Write(GetHasBasePeak());
        if (GetHasBasePeak())
        {
            writer.Write(GetTotalIonCurrent());
            writer.Write(GetBasePeakIntensity());
            writer.Write(GetBasePeakMz());
        }
        writer.Write(HiveBlockKind.EndOfSpectrumDescription);
    }

}
