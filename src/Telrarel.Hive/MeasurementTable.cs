using System.Collections.Generic;

/// <summary>
/// The measurement index block: for each measurement the offset of its function index and its
/// description. The jump table's first target points at it.
/// </summary>
internal sealed class MeasurementTable
{
    private readonly List<MeasurementRecord> records = new List<MeasurementRecord>();

    internal int MeasurementCount() => records.Count;

    internal MeasurementRecord this[int index] => records[index];

    /// <summary>
    /// Version 2 lists the records until the end marker, with absolute or relative offsets;
    /// version 3 gives the count and holds the records in a compressed block.
    /// </summary>
    internal void Load(DataReader reader)
    {
        records.Clear();
        if (reader.GetFormatVersion().Major == 2)
        {
            reader.ExpectMarker(BlockMarker.BeginOfMeasurementIndexBlock);
            long origin = 0;
            if (reader.ReadMarker() == BlockMarker.OriginOfRelativeAddress)
            {
                origin = reader.ReadInt64();
            }
            while (!reader.IsMapHeader())
            {
                records.Add(MeasurementRecord.Read(reader, origin));
            }
            reader.ExpectMarker(BlockMarker.EndOfMeasurementIndexBlock);
            return;
        }
        reader.ExpectDataKind(HiveBlockKind.BeginOfMeasurementIndexBlock);
        uint count = reader.ReadCompactUInt32();
        reader.EnterCompressedBlock();
        for (int i = 0; i < count; i++)
        {
            records.Add(MeasurementRecord.Read(reader, 0));
        }
        reader.ExitCompressedBlock();
        reader.ExpectDataKind(HiveBlockKind.EndOfMeasurementIndexBlock);
    }
}

/// <summary>
/// One entry of the measurement index: where its function index starts, and its description.
/// </summary>
internal sealed class MeasurementRecord
{
    private long analysisIndexes;
    private MeasurementDescription property = new MeasurementDescription();

    internal static MeasurementRecord Read(DataReader reader, long origin)
    {
        var record = new MeasurementRecord();
        record.analysisIndexes = reader.ReadInt64() + origin;
        record.property.Read(reader);
        return record;
    }

    internal long GetAnalysisIndexes() => analysisIndexes;

    internal MeasurementDescription GetMeasurementFileProperty() => property;
}
