/*
 * Reads the index of function chunks that follows a file's header, in one of two layouts chosen by
 * the reader's major version. Version 2 reads marker-framed entries for as long as a particular
 * byte value follows. Version 3 reads a count and an array of offsets, then reads the entries
 * inside a compressed block. Each entry holds its offset relative to a section origin, and the
 * origin is added to make it absolute. For any other major version the table stays empty.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.Exceptions;
using System;
using System.Collections.Generic;

internal sealed class FunctionIndexTable
{
    /// <summary>
    /// The origin for entry offsets: the position just after the index's begin tag, or, in version
    /// 2, an explicit value stored in the file.
    /// </summary>
    private long sectionOffset;

    private List<ChunkInfo> entries = new List<ChunkInfo>();

    private List<ChunkInfo> GetEntries()
    {
        return entries;
    }

    private void SetEntries(List<ChunkInfo> value)
    {
        entries = value;
    }

    internal int GetEntryCount()
    {
        return GetEntries().Count;
    }

    internal ChunkInfo this[int index] => GetEntries()[index];

    internal long GetSectionOffset()
    {
        return sectionOffset;
    }

    internal void SetSectionOffset(long value)
    {
        sectionOffset = value;
    }

    internal void ReadIndex(DataReader reader)
    {
        if (reader.GetFormatVersion().Major == 2)
        {
            reader.ExpectMarker(BlockMarker.BeginOfFunctionIndicesSection);
            SetSectionOffset(reader.GetAbsolutePosition());
            // CurrentPositionAsRelativeOrigin keeps the position already saved;
            // OriginOfRelativeAddress replaces it with a stored Int64; any other marker throws.
            BlockMarker marker = reader.ReadMarker();
            new List<int>();
            if (marker != BlockMarker.CurrentPositionAsRelativeOrigin)
            {
                if (marker != BlockMarker.OriginOfRelativeAddress)
                {
                    throw new Exception(StringTable.Lookup(-591045945));
                }
                SetSectionOffset(reader.ReadInt64());
            }
            reader.ExpectMarker(BlockMarker.BeginOfFunctionIndexBlock);
            // The loop reads entries for as long as ReadRawByte(false) returns 196.
            while (reader.ReadRawByte(false) == 196)
            {
                ChunkInfo chunk = new ChunkInfo();
                long num = reader.ReadInt64();
                // The stored offset is relative, so a stored 100 with an origin of 4096 gives an
                // absolute offset of 4196.
                chunk.SetOffset((int)num + GetSectionOffset());
                chunk.GetInfo().Read(reader);
                GetEntries().Add(chunk);
            }
            reader.ExpectMarker(BlockMarker.EndOfFunctionIndexBlock);
        }
        else if (reader.GetFormatVersion().Major == 3)
        {
            reader.ExpectDataKind(HiveBlockKind.BeginOfFunctionIndexBlock);
            SetSectionOffset(reader.GetAbsolutePosition());
            uint num2 = reader.ReadCompactUInt32();
            long[] array = reader.ReadAsArrayInt64();
            // A count of zero, or a count larger than the offset array, throws. Array elements
            // beyond the count are ignored.
            if (num2 == 0 || array == null || num2 > array.Length)
            {
                throw new HiveException(StringTable.Lookup(-591045974));
            }
            reader.EnterCompressedBlock();
            for (int i = 0; i < num2; i++)
            {
                ChunkInfo chunk2 = new ChunkInfo();
                chunk2.GetInfo().Read(reader);
                // The entries are matched to the offset array by position: entry i takes array[i].
                chunk2.SetOffset(array[i] + GetSectionOffset());
                GetEntries().Add(chunk2);
            }
            reader.ExitCompressedBlock();
            reader.ExpectDataKind(HiveBlockKind.EndOfFunctionIndexBlock);
        }
    }

    public override string ToString()
    {
        return StringTable.Lookup(-591045788) + GetEntryCount() + StringTable.Lookup(-591045819);
    }
}
