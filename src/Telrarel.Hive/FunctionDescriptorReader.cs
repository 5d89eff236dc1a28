/*
 * Loads one function descriptor from a data reader into one of two shapes, an extended
 * FunctionDescription or a plain AnalysisSettings, and writes whichever one it holds back out.
 * Read picks its parsing path from the reader's major format version. Version 2 decodes a tagged
 * list of fields by hand and derives settings from them. Version 3 hands the body to the chosen
 * object's own reader between begin and end block kinds. The isExtended flag, read from the
 * stream, decides which object is created and which one Write emits; for any other major version
 * Read consumes nothing and leaves the fields as they were.
 */
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Exceptions;
using System;

internal sealed class FunctionDescriptorReader
{
    private FunctionDescription extendedDescription;

    private AnalysisSettings description;

    /// <summary>
    /// Chooses between the two shapes: true means extendedDescription is filled and used, false
    /// means description is. Read sets it from the stream before creating either object.
    /// </summary>
    private bool isExtended;

    /// <summary>
    /// Acquisition mode taken from tag 17 of a version 2 extended descriptor. It stays null until
    /// such a tag is read, and it keeps its value across later Read calls on the same instance.
    /// </summary>
    protected AcquisitionMode? valueKind;

    /// <summary>
    /// Built from tags 25 and 26 of a version 2 plain descriptor. Like valueKind it is not reset at
    /// the start of Read, so a second Read on the same instance passes its values to Update on the
    /// range left by the first.
    /// </summary>
    protected ValueRange<double> valueRange;

    public FunctionDescriptorReader()
    {
    }

    public FunctionDescription GetExtendedDescription()
    {
        return extendedDescription;
    }

    public void SetExtendedDescription(FunctionDescription value)
    {
        extendedDescription = value;
    }

    public AnalysisSettings GetDescription()
    {
        return description;
    }

    public void SetDescription(AnalysisSettings value)
    {
        description = value;
    }

    public bool GetIsExtended()
    {
        return isExtended;
    }

    public void SetIsExtended(bool value)
    {
        isExtended = value;
    }

    /// <summary>
    /// Expects the reader at the start of a descriptor block; the Expect calls at both ends check
    /// the opening and closing block markers around the body.
    /// </summary>
    internal void Read(DataReader reader)
    {
        switch (reader.GetFormatVersion().Major)
        {
            case 2:
                {
                    reader.ExpectMarker(BlockMarker.BeginOfFunctionDescriptor);
                    // This 32-bit value, and the boolean read after the extended flag, are read
                    // only to move past them; their values are not kept.
                    reader.ReadInt32();
                    // The data type decides the analysis kind assigned after the tag loop, in both
                    // branches.
                    DataType dataType = (DataType)reader.ReadMediumUInt();
                    double dayAverageValueLimitMin = reader.ReadDouble();
                    double dayAverageValueLimitMax = reader.ReadDouble();
                    new ValueRange<double>(dayAverageValueLimitMin, dayAverageValueLimitMax);
                    // Stored before the branch, so the check below and a later Write both see the
                    // same choice.
                    SetIsExtended(reader.ReadBool());
                    reader.ReadBool();
                    if (GetIsExtended())
                    {
                        SetExtendedDescription(new FunctionDescription());
                        // Tag/value loop: it runs while the next item is a positive fix-int, reads
                        // that item as the tag, then reads the value in the form the tag needs.
                        // Unlisted tags fall to ReadTypedValue, which consumes their value so the
                        // next tag is read from the right place.
                        while (reader.IsPositiveFixInt())
                        {
                            switch (reader.ReadUInt())
                            {
                                case 1u:
                                    GetExtendedDescription().GetAttributes().Add(StringTable.Lookup(-591047571), reader.ReadString());
                                    break;
                                case 2u:
                                    GetExtendedDescription().GetAttributes().Add(StringTable.Lookup(-591047592), reader.ReadString());
                                    break;
                                case 3u:
                                    GetExtendedDescription().GetAttributes().Add(StringTable.Lookup(-591047605), reader.ReadString());
                                    break;
                                case 17u:
                                    // Kept in the field rather than on the description because it
                                    // only matters after the loop, where DIA adds an extra
                                    // attribute.
                                    valueKind = (AcquisitionMode)reader.ReadUInt();
                                    break;
                                default:
                                    {
                                        reader.ReadTypedValue(out _);
                                        break;
                                    }
                            }
                        }
                        // Checked in order: numeric types first, then date types, then Text, with
                        // Default for everything else; for example a data type of Integer gives
                        // Numeric.
                        if (dataType.IsNumericType())
                        {
                            GetExtendedDescription().SetFunctionType(AnalysisKind.Numeric);
                        }
                        else if (dataType.IsDateType())
                        {
                            GetExtendedDescription().SetFunctionType(AnalysisKind.DateTime);
                        }
                        else if (dataType == DataType.Text)
                        {
                            GetExtendedDescription().SetFunctionType(AnalysisKind.Text);
                        }
                        else
                        {
                            GetExtendedDescription().SetFunctionType(AnalysisKind.Default);
                        }
                        // A nullable comparison, so a descriptor with no tag 17 (valueKind still
                        // null) never gets this attribute.
                        if (valueKind == AcquisitionMode.DIA)
                        {
                            GetExtendedDescription().GetAttributes().Add(StringTable.Lookup(-591047622), StringTable.Lookup(-591047634));
                        }
                    }
                    else
                    {
                        // Plain branch: some tags are held in locals because their meaning depends
                        // on other tags and can only be decided after the loop.
                        SetDescription(new AnalysisSettings());
                        // Starts empty so the StartsWith check below has a string to test when tag
                        // 23 never appears, and that empty string is what gets stored at the end.
                        string text = string.Empty;
                        // primaryValue (tag 4) and value (tag 5) stay null when absent; which of
                        // them are set decides the quantitation type chosen after the loop.
                        double? primaryValue = default;
                        double? value = default;
                        while (reader.IsPositiveFixInt())
                        {
                            switch (reader.ReadUInt())
                            {
                                case 1u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047571), reader.ReadString());
                                    break;
                                case 2u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047592), reader.ReadString());
                                    break;
                                case 3u:
                                    GetDescription().SetPolarityFromName(reader.ReadString());
                                    break;
                                case 4u:
                                    primaryValue = reader.ReadDouble();
                                    break;
                                case 5u:
                                    value = reader.ReadDouble();
                                    break;
                                case 6u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047651), reader.ReadDouble().ToString());
                                    break;
                                case 7u:
                                    GetDescription().SetTitle(reader.ReadString());
                                    break;
                                case 8u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047673), reader.ReadString());
                                    break;
                                case 9u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047437), reader.ReadString());
                                    break;
                                case 10u:
                                    GetDescription().SetEndTime(reader.ReadDouble());
                                    break;
                                case 11u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047461), reader.ReadString());
                                    break;
                                case 12u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047484), reader.ReadString());
                                    break;
                                case 13u:
                                    // Tags 13 to 16 and 19 to 21 hold 16-bit integers that are
                                    // stored as their decimal text.
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047493), reader.ReadInt16().ToString());
                                    break;
                                case 14u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047513), reader.ReadInt16().ToString());
                                    break;
                                case 15u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047535), reader.ReadInt16().ToString());
                                    break;
                                case 16u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047297), reader.ReadInt16().ToString());
                                    break;
                                case 18u:
                                    GetDescription().SetEnabled(reader.ReadBool());
                                    break;
                                case 19u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047323), reader.ReadInt16().ToString());
                                    break;
                                case 20u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047343), reader.ReadInt16().ToString());
                                    break;
                                case 21u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047363), reader.ReadInt16().ToString());
                                    break;
                                case 22u:
                                    GetDescription().SetStartMz(reader.ReadDouble());
                                    break;
                                case 23u:
                                    text = reader.ReadString();
                                    break;
                                case 24u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047383), reader.ReadString());
                                    break;
                                case 25u:
                                    // Tags 25 and 26 are handled identically: whichever comes
                                    // first creates the range from one value, and any later one
                                    // passes its value to Update.
                                    if (valueRange == null)
                                    {
                                        valueRange = new ValueRange<double>(reader.ReadDouble());
                                    }
                                    else
                                    {
                                        valueRange.Update(reader.ReadDouble());
                                    }
                                    break;
                                case 26u:
                                    if (valueRange == null)
                                    {
                                        valueRange = new ValueRange<double>(reader.ReadDouble());
                                    }
                                    else
                                    {
                                        valueRange.Update(reader.ReadDouble());
                                    }
                                    break;
                                case 27u:
                                    // Any value other than 2 marks the description enabled, and 2
                                    // disables it. When both tag 18 and tag 27 appear, whichever
                                    // comes later wins.
                                    GetDescription().SetEnabled(2 != reader.ReadUInt());
                                    break;
                                case 28u:
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047401), reader.ReadDouble().ToString());
                                    break;
                                default:
                                    {
                                        reader.ReadTypedValue(out _);
                                        break;
                                    }
                            }
                        }
                        // A text starting with the looked-up prefix takes precedence over the
                        // value rules below. It selects GOP, records the primary value as the
                        // offset even when that is null, and parses the comma-separated settings
                        // out of the text.
                        if (text.StartsWith(StringTable.Lookup(-591047180)))
                        {
                            GetDescription().SetQuanAnalysisType(QuanAnalysisTypes.GOP);
                            GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047206), true.ToString());
                            GetDescription().SetOffset(primaryValue);
                            string[] parts = text.Split(',');
                            // The first segment must contain '='; the part after the first '=' is
                            // trimmed and parsed, and if it is not a number the threshold is left
                            // unset.
                            if (double.TryParse(parts[0].Split('=')[1].Trim(), out var result))
                            {
                                GetDescription().SetThreshold(result);
                            }
                            GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047232), StringTable.Lookup(-591047259));
                            // Segments after the first are matched by content; one that contains
                            // neither looked-up token is ignored.
                            for (int i = 1; i < parts.Length; i++)
                            {
                                if (parts[i].Contains(StringTable.Lookup(-591047276)))
                                {
                                    // Takes the segment from the first occurrence of a start
                                    // token, removes that token and a second one, and splits what
                                    // remains on '-'.
                                    string[] bounds = parts[i].Substring(parts[i].IndexOf(StringTable.Lookup(-591046905))).Replace(StringTable.Lookup(-591046905), string.Empty).Replace(StringTable.Lookup(-591047281), string.Empty)
                                        .Split('-');
                                    // Only a clean pair is stored. A split that yields other than
                                    // two pieces, such as a negative bound adding an extra '-', or
                                    // a piece that fails to parse, adds nothing.
                                    if (bounds.Length == 2 && double.TryParse(bounds[0], out var result2) && double.TryParse(bounds[1], out var result3))
                                    {
                                        GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591047289), result2.ToString());
                                        GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591046033), result3.ToString());
                                    }
                                }
                                else if (parts[i].Contains(StringTable.Lookup(-591046057)))
                                {
                                    GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591046087), parts[i].Replace(StringTable.Lookup(-591046105), string.Empty));
                                }
                            }
                        }
                        else if (primaryValue.HasValue && (!value.HasValue || value == 0.0))
                        {
                            // Without the prefix, a primary value with no second value, or a
                            // second value of 0.0, selects GOP with the primary as offset; for
                            // example primary 5 with tag 5 absent gives GOP with offset 5.
                            GetDescription().SetQuanAnalysisType(QuanAnalysisTypes.GOP);
                            GetDescription().SetOffset(primaryValue);
                        }
                        else if (primaryValue.HasValue)
                        {
                            // A primary value with a nonzero second value selects OI instead;
                            // primary 5 with second value 2 gives upper limit 5 and scale factor
                            // 2. With no primary value at all, no quantitation type is set.
                            GetDescription().SetQuanAnalysisType(QuanAnalysisTypes.OI);
                            GetDescription().SetUpperLimit(primaryValue);
                            GetDescription().SetScaleFactor(value);
                        }
                        // Same data-type mapping as the extended branch, stored here as the data
                        // mode.
                        if (dataType.IsNumericType())
                        {
                            GetDescription().SetDataMode(AnalysisKind.Numeric);
                        }
                        else if (dataType.IsDateType())
                        {
                            GetDescription().SetDataMode(AnalysisKind.DateTime);
                        }
                        else if (dataType == DataType.Text)
                        {
                            GetDescription().SetDataMode(AnalysisKind.Text);
                        }
                        else
                        {
                            GetDescription().SetDataMode(AnalysisKind.Default);
                        }
                        // The raw tag 23 text is kept whether or not it was parsed above, and it
                        // is empty when the tag was missing.
                        GetDescription().GetExtraParameters().Add(StringTable.Lookup(-591046134), text);
                    }
                    // The loop stops at the first item that is not a positive fix-int, and that
                    // item is expected to be this end marker.
                    reader.ExpectMarker(BlockMarker.EndOfFunctionDescriptor);
                    break;
                }
            case 3:
                // Version 3 wraps the flag and body in begin/end block kinds and lets
                // FunctionDescription or AnalysisSettings read their own fields, so none of the
                // version 2 tag handling or derived settings apply.
                reader.ExpectDataKind(HiveBlockKind.BeginOfFunctionDescription);
                SetIsExtended(reader.ReadBool());
                if (GetIsExtended())
                {
                    SetExtendedDescription(new FunctionDescription());
                    GetExtendedDescription().ReadFunctionDescription(reader);
                }
                else
                {
                    SetDescription(new AnalysisSettings());
                    GetDescription().ReadFrom(reader);
                }
                reader.ExpectDataKind(HiveBlockKind.EndOfFunctionDescription);
                break;
        }
    }

    /// <summary>
    /// Writes the extended description when the flag is set and it exists; otherwise it writes the
    /// plain one, even if the flag is set. With neither available it throws HiveException.
    /// </summary>
    public void Write(AnnotationWriter writer)
    {
        if (GetIsExtended() && GetExtendedDescription() != null)
        {
            GetExtendedDescription().WriteFunctionDescription(writer);
        }
        else if (GetDescription() != null)
        {
            GetDescription().WriteTo(writer);
        }
        else
        {
            throw new HiveException(StringTable.Lookup(-591045900));
        }
    }
}
