/*
 * Holds where a file's global jump table header sits, where the jump table starts, and the first
 * and last jump target values. ReadFrom fills these from a version 2 or version 3 stream. WriteV2
 * or WriteV3 later seek back to the recorded header offset and rewrite the header in place, so the
 * header offset must be set before either write.
 */
using Telrarel.Hive.Exceptions;

internal sealed class JumpTableHeader
{
    private long headerOffset;

    private long jumpTableOffset;

    private long firstJumpTarget;

    private long lastJumpTarget;

    public JumpTableHeader()
    {
    }

    internal long GetHeaderOffset()
    {
        return headerOffset;
    }

    internal void SetHeaderOffset(long value)
    {
        headerOffset = value;
    }

    internal long GetJumpTableOffset()
    {
        return jumpTableOffset;
    }

    internal void SetJumpTableOffset(long value)
    {
        jumpTableOffset = value;
    }

    internal long GetFirstJumpTarget()
    {
        return firstJumpTarget;
    }

    internal void SetFirstJumpTarget(long value)
    {
        firstJumpTarget = value;
    }

    internal long GetLastJumpTarget()
    {
        return lastJumpTarget;
    }

    internal void SetLastJumpTarget(long value)
    {
        lastJumpTarget = value;
    }

    internal void ReadFrom(DataReader reader)
    {
        // In version 2 the header is at the current position and no jump table offset is recorded;
        // major versions other than 2 and 3 set nothing.
        if (reader.GetFormatVersion().Major == 2)
        {
            SetHeaderOffset(reader.GetAbsolutePosition());
            reader.ExpectMarker(BlockMarker.GlobalJumpTable);
            SetFirstJumpTarget(reader.ReadInt64());
            SetLastJumpTarget(reader.ReadInt64());
        }
        else if (reader.GetFormatVersion().Major == 3)
        {
            // From minor 3 on, the jump table starts at the current position and the header is
            // reached by seeking from the stream length minus 20. Before minor 3, the header is
            // read at the current position and the table is taken to start 20 bytes after it.
            if (reader.GetFormatVersion().Minor >= 3)
            {
                SetJumpTableOffset(reader.GetAbsolutePosition());
                reader.Seek(reader.GetLength() - 20, 64);
            }
            else
            {
                SetJumpTableOffset(reader.GetAbsolutePosition() + 20);
            }
            // Taken after any seek, so it points at the header and not at the table.
            SetHeaderOffset(reader.GetAbsolutePosition());
            reader.ExpectDataKind(HiveBlockKind.GlobalJumpTable);
            SetFirstJumpTarget(reader.ReadInt64());
            SetLastJumpTarget(reader.ReadInt64());
        }
    }

    internal void WriteV3(AnnotationWriter writer)
    {
        writer.Seek(GetHeaderOffset());
        writer.Write(HiveBlockKind.GlobalJumpTable);
        writer.Write(GetFirstJumpTarget());
        writer.Write(GetLastJumpTarget());
    }

    /// <summary>
    /// Same layout as WriteV3, except that the header begins with the version 2 marker instead of a
    /// block kind.
    /// </summary>
    internal void WriteV2(AnnotationWriter writer)
    {
        writer.Seek(GetHeaderOffset());
        writer.Write(BlockMarker.GlobalJumpTable);
        writer.Write(GetFirstJumpTarget());
        writer.Write(GetLastJumpTarget());
    }
}
