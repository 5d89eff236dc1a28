/*
 * Collects position and descriptor pairs for one kind of index, then serializes them through a
 * file writer's pack in the order they were added. The constructors fix the index type and start
 * an empty list. The add methods append entries, and WriteIndex emits a begin marker, then a
 * position and a descriptor for each entry, then an end marker, and flushes. While writing a
 * function index, functionPositionSlots records the file offset of each zero placeholder, keyed by
 * the entry's id number. Entries must be added before WriteIndex is called, because it only writes
 * what the list already holds.
 */
using Zenronex; using System; using System.Collections.Generic; using System.Linq; using System.Text; namespace Zenronex.Abf.V2 { public class VersatileDataIndexWriter : VersatileDataIndex { internal Dictionary<int, long> functionPositionSlots;

public VersatileDataIndexWriter(VersatileDataIndex.VersatileDataIndexTypes indexType)
{
    _indexType = indexType;
    _positionValuePairsList = new List<VdxPositionValuePair>();
    functionPositionSlots = new Dictionary<int, long>();
}

/// <summary>
/// Only a measurement index can be copied, and any other type throws NotSupportedException. Each
/// copied entry keeps its descriptor but gets a position of long.MaxValue, so the caller has to
/// supply positions again.
/// </summary>
public VersatileDataIndexWriter(VersatileDataIndex baseIndex)
{
    if (baseIndex.getIndexTypeForDerivativeOnly() != VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex)
    {
        throw new NotSupportedException(StringLookup.GetString(-782574027));
    }

    _indexType = VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex;
    // The double cast throws InvalidCastException if a descriptor is not a
    // VdpMeasurementDescriptorWriter.
    _positionValuePairsList = new List<VdxPositionValuePair>(baseIndex.getPositionValuePairsListForDerivativeOnly().Select((VdxPositionValuePair p) => new VdxPositionValuePair(long.MaxValue, (VdpMeasurementDescriptorWriter)(VdxEntryDescriptor)p.Value)));
    functionPositionSlots = new Dictionary<int, long>();
}

/// <summary>
/// This works for every index type except a spectrum index, which throws ArgumentException.
/// Duplicates are kept, and list order is the order in which entries are written.
/// </summary>
public void AddDescriptorIndexEntry(long position, IVdxEntryDescriptor descriptor)
{
    if (_indexType == VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex)
    {
        throw new ArgumentException();
    }

    var vdxPositionValuePair = new VdxPositionValuePair(position, descriptor);
    _positionValuePairsList.Add(vdxPositionValuePair);
}

/// <summary>
/// This works only for a spectrum index. The returned descriptor writer is the same object stored
/// in the list, so changes the caller makes to it before WriteIndex are written out.
/// </summary>
public VdxSpectrumIndexDescriptorWriter AddSpectrumIndexEntry(long position, uint scanSerialNumber, float startMz)
{
    if (_indexType != VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex)
    {
        throw new ArgumentException();
    }

    var descriptorWriter = new VdxSpectrumIndexDescriptorWriter(scanSerialNumber, startMz);
    var vdxPositionValuePair = new VdxPositionValuePair(position, descriptorWriter);
    _positionValuePairsList.Add(vdxPositionValuePair);
    return descriptorWriter;
}

public void WriteIndex(VersatileDataFileWriter fileWriter, long originForRelativePosition)
{
    originOfRelativePosition = originForRelativePosition;
    switch (_indexType)
    {
    case VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfMeasurementIndexBlock);
        // The begin marker is flushed so that Position gives the exact offset after it. That
        // offset then replaces the caller's origin in both the field and the parameter. For
        // example, with a flushed position of 140, an entry at 1000 is written as 860 in relative
        // mode.
        fileWriter.WriteBufferAndClear();
        originOfRelativePosition = originForRelativePosition = fileWriter.Position;
        if (UseNewIndexOrignMarkers)
        {
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.AbsolutePositionIndex);
            isIndexPositionAbsolute = true;
        }
        else
        {
            // In the older form, the origin value follows its marker in the output.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.OriginOfRelativeAddress);
            fileWriter.VDP.PackData(originForRelativePosition);
        }
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfFunctionIndexBlock);
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.ScanIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanIndexBlock);
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfSpectrumIndexBlock);
        break;
    }

    foreach (var positionValuePair in _positionValuePairsList)
    {
        // For a function entry at position 0, the buffer is flushed first so that Position is the
        // placeholder's true offset. Dictionary.Add throws ArgumentException if two such entries
        // share an id number.
        if (positionValuePair.Position == 0L && _indexType == VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex)
        {
            fileWriter.WriteBufferAndClear();
            functionPositionSlots.Add((int)((IVdxEntryDescriptor)positionValuePair.Value).IdNumber, fileWriter.Position);
            fileWriter.VDP.PackData(0L);
        }
        else if (_indexType == VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex)
        {
            // Provisional measurement positions are adjusted against the origin before either form
            // is written.
            if (positionValuePair is VdxPositionValuePairForMeasurement pvpfm && pvpfm.IsNotValidPositionAsAbsolute)
            {
                pvpfm.AdjustProvisionalPosition(originForRelativePosition);
                if (isIndexPositionAbsolute)
                {
                    fileWriter.VDP.PackData(pvpfm.Position);
                }
                else
                {
                    fileWriter.VDP.PackData(pvpfm.RawRelativePosition);
                }
            }
            else if (isIndexPositionAbsolute)
            {
                fileWriter.VDP.PackData(positionValuePair.Position);
            }
            else
            {
                fileWriter.VDP.PackData(positionValuePair.Position - originForRelativePosition);
            }
        }
        else
        {
            // Function, scan and spectrum positions are always written relative to the origin the
            // caller passed in.
            fileWriter.VDP.PackData(positionValuePair.Position - originForRelativePosition);
        }

        // The descriptor always follows its position, and its cast has to match the index type.
        switch (_indexType)
        {
        case VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex:
            ((VdpMeasurementDescriptorWriter)(VdxEntryDescriptor)positionValuePair.Value).WriteDescription(fileWriter);
            break;
        case VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex:
            ((VdpFunctionDescriptorWriter)(VdxEntryDescriptor)positionValuePair.Value).WriteDescription(fileWriter);
            break;
        case VersatileDataIndex.VersatileDataIndexTypes.ScanIndex:
            // A scan entry without a descriptor is written as a packed null.
            if (positionValuePair.Value == null)
            {
                fileWriter.VDP.PackDataNull();
            }
            else
            {
                ((VdpScanDescriptorWriter)(VdxEntryDescriptor)positionValuePair.Value).WriteDescription(fileWriter, true);
            }
            break;
        case VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex:
            ((VdxSpectrumIndexDescriptorWriter)(VdxEntryDescriptor)positionValuePair.Value).WriteIndexDescriptor(fileWriter);
            break;
        }
    }

    switch (_indexType)
    {
    case VersatileDataIndex.VersatileDataIndexTypes.MeasurementIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementIndexBlock);
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.FunctionIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfFunctionIndexBlock);
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.ScanIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanIndexBlock);
        break;
    case VersatileDataIndex.VersatileDataIndexTypes.SpectrumIndex:
        fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfSpectrumIndexBlock);
        break;
    }

    // The final flush sends the end marker and any packed data still buffered.
    fileWriter.WriteBufferAndClear();
} } }
