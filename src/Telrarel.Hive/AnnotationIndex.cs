/*
 * Keeps a table of byte ranges for blocks stored after an index block in a seekable file: one
 * first entry plus a fixed number of further entries, each an offset and a length, where offset 0
 * marks an empty slot. Load reads the table, or for layouts without an index treats the tail of
 * the file as the first entry. The write methods then insert, rewrite, remove or compact blocks
 * through an AnnotationWriter, sliding later bytes with MoveBlock and shifting the other offsets
 * to match. Any change to an offset or length is followed by WriteIndex, which rewrites the table
 * at indexOffset and the trailer through the JumpTableHeader in the cache, so SetCache must be
 * called before any write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class AnnotationIndex
{
    /// <summary>
    /// Byte position where the index block starts; when the constructor gets 0, Load puts it at the
    /// start of the trailer.
    /// </summary>
    private long indexOffset;
    /// <summary>
    /// Position just after the index block's end marker, where entry data begins; set by Load and
    /// by WriteIndex when it writes a whole block.
    /// </summary>
    private long dataOffset;
    /// <summary>
    /// Slot 0 of the stored offset and length arrays; slots 1 onward hold entries in list order.
    /// </summary>
    private IndexEntry2 firstEntry;
    private List<IndexEntry2> entries;
    /// <summary>
    /// True once a complete index block exists at indexOffset; until then WriteIndex writes the
    /// whole block instead of patching the arrays.
    /// </summary>
    private bool indexWritten;
    private bool pending;
    /// <summary>
    /// Must be assigned before Flush is called; nothing in this class sets it.
    /// </summary>
    internal FileHeader flusher;
    private JumpTableHeader cache;
    /// <summary>
    /// Bytes reserved for the trailer at the end of the file; 20 is also the only value for which
    /// RecordIndexIfNeeded rewrites the trailer.
    /// </summary>
    private int trailerSize = 20;

    /// <summary>
    /// Builds entryCount empty entries beside the first entry; an offset of 0 makes Load place the
    /// index at the trailer of the file it loads.
    /// </summary>
    public AnnotationIndex(int entryCount, long offset)
    {
        SetFirstEntry(new IndexEntry2());
        SetEntries((from _ in Enumerable.Range(0, entryCount)
                    select new IndexEntry2()).ToList<IndexEntry2>());
        indexOffset = offset;
    }

    public IndexEntry2 GetFirstEntry()
    {
        return firstEntry;
    }

    private void SetFirstEntry(IndexEntry2 value)
    {
        firstEntry = value;
    }

    public List<IndexEntry2> GetEntries()
    {
        return entries;
    }

    private void SetEntries(List<IndexEntry2> value)
    {
        entries = value;
    }

    public bool IsIndexWritten()
    {
        return indexWritten;
    }

    private void SetIndexWritten(bool value)
    {
        indexWritten = value;
    }

    public bool IsPending()
    {
        return pending;
    }

    public void SetPending(bool value)
    {
        pending = value;
    }

    public JumpTableHeader GetCache()
    {
        return cache;
    }

    public void SetCache(JumpTableHeader value)
    {
        cache = value;
    }

    public int GetTrailerSize()
    {
        return trailerSize;
    }

    public void SetTrailerSize(int value)
    {
        trailerSize = value;
    }

    internal void Load(DataReader reader)
    {
        SetPending(reader.IsReadOnly());
        // With no known index offset, Load only records where a new index would go and leaves
        // every entry empty.
        if (indexOffset == 0L)
        {
            indexOffset = reader.GetLength() - (long)GetTrailerSize();
            return;
        }
        reader.Seek(indexOffset, 0);
        // Major version 2 has no index block: everything after the annotated block becomes the
        // first entry.
        if (reader.GetFormatVersion().Major == 2)
        {
            reader.ReadAnnotatedBlock();
            GetFirstEntry().SetOffset(reader.GetAbsolutePosition());
            GetFirstEntry().SetLength((int)(reader.GetLength() - reader.GetAbsolutePosition()));
            return;
        }
        if (reader.GetFormatVersion().Major >= 3)
        {
            // A version 3 file without the begin marker has no index yet, so the bytes from
            // indexOffset to the end become the first entry.
            if (!reader.IsMapStart())
            {
                GetFirstEntry().SetOffset(indexOffset);
                GetFirstEntry().SetLength((int)(reader.GetLength() - indexOffset));
                return;
            }
            reader.ExpectDataKind(HiveBlockKind.BeginOfAnnotationIndexBlock);
            // Slot n of each array belongs to entries[n-1]; the arrays must hold at least
            // entries.Count + 1 items, so with 3 entries indexes 0 to 3 are read.
            long[] offsets = reader.ReadAsArrayInt64();
            int[] lengths = reader.ReadAsArrayInt32();
            GetFirstEntry().SetOffset(offsets[0]);
            GetFirstEntry().SetLength(lengths[0]);
            int index = 1;
            foreach (IndexEntry2 entry in GetEntries())
            {
                entry.SetOffset(offsets[index]);
                entry.SetLength(lengths[index]);
                index++;
            }
            reader.ExpectDataKind(HiveBlockKind.EndOfAnnotationIndexBlock);
            dataOffset = reader.GetAbsolutePosition();
            SetIndexWritten(true);
        }
    }

    public void Flush(AnnotationWriter writer)
    {
        flusher.WriteFlags(writer, 2);
    }

    /// <summary>
    /// Writes data as the first entry. Without an index, the first entry is emptied and an index
    /// block is written; if old bytes lay between indexOffset and the trailer, the file is cut at
    /// dataOffset so they are dropped.
    /// </summary>
    public void WriteNewEntry(AnnotationWriter writer, byte[] data)
    {
        if (!IsIndexWritten())
        {
            GetFirstEntry().SetOffset(0L);
            GetFirstEntry().SetLength(0);
            if (indexOffset < writer.GetLength() - (long)GetTrailerSize())
            {
                WriteIndex(writer);
                writer.GetStream().SetLength(dataOffset);
            }
            else
            {
                WriteIndex(writer);
            }
        }
        // WriteEntry returns true only when the entry's offset or length changed, and only then
        // are the stored arrays rewritten.
        if (WriteEntry(writer, data, GetFirstEntry()))
        {
            WriteIndex(writer);
        }
    }

    public void WriteExistingEntry(AnnotationWriter writer, int index, byte[] data)
    {
        if (!IsIndexWritten())
        {
            // Bytes after indexOffset are copied out before WriteIndex overwrites that range, then
            // written back after the index as the first entry; for a 1,000-byte file with
            // indexOffset 900, the 100 bytes land at dataOffset and the first entry becomes
            // (dataOffset, 100).
            if (indexOffset < writer.GetLength())
            {
                int length = (int)(writer.GetLength() - indexOffset);
                byte[] buffer = new byte[length];
                writer.GetStream().Seek(indexOffset, System.IO.SeekOrigin.Begin);
                writer.GetStream().Read(buffer, 0, length);
                WriteIndex(writer);
                GetFirstEntry().SetOffset(dataOffset);
                GetFirstEntry().SetLength(length);
                writer.GetStream().Seek(dataOffset, System.IO.SeekOrigin.Begin);
                writer.GetStream().Write(buffer, 0, length);
            }
            else
            {
                WriteIndex(writer);
            }
        }
        // index selects from entries, not the first entry; a value outside 0 to Count - 1 throws.
        if (WriteEntry(writer, data, GetEntries()[index]))
        {
            WriteIndex(writer);
        }
    }

    /// <summary>
    /// Without an index the file is cut at indexOffset and the first entry emptied; with one, only
    /// the first entry's block is removed and the entries after it move down.
    /// </summary>
    public void Truncate(AnnotationWriter writer)
    {
        if (!IsIndexWritten())
        {
            writer.GetStream().SetLength(indexOffset);
            GetFirstEntry().SetOffset(0L);
            GetFirstEntry().SetLength(0);
            return;
        }
        RemoveEntry(writer, GetFirstEntry());
        WriteIndex(writer);
    }

    /// <summary>
    /// Has no effect until an index block exists, since only then do entries hold stored ranges.
    /// </summary>
    public void ClearEntry(AnnotationWriter writer, int index)
    {
        if (!IsIndexWritten())
        {
            return;
        }
        RemoveEntry(writer, GetEntries()[index]);
        WriteIndex(writer);
    }

    /// <summary>
    /// Zeroes the range of every entry except the first without moving bytes, then keeps only the
    /// first entry's block by placing it at dataOffset and cutting the file after it.
    /// </summary>
    public void CompactEntries(AnnotationWriter writer)
    {
        if (!IsIndexWritten())
        {
            return;
        }
        bool cleared = false;
        foreach (IndexEntry2 entry in GetEntries())
        {
            if (entry.GetOffset() != 0L)
            {
                cleared = true;
                entry.SetOffset(0L);
                entry.SetLength(0);
            }
        }
        if (!cleared)
        {
            return;
        }
        // When the first entry already starts at dataOffset, cutting the file just after it
        // removes every other block before the index is rewritten.
        if (GetFirstEntry().GetOffset() == dataOffset)
        {
            writer.GetStream().SetLength(GetFirstEntry().GetOffset() + (long)GetFirstEntry().GetLength());
            WriteIndex(writer);
            return;
        }
        if (GetFirstEntry().GetLength() > 0)
        {
            // The first entry's bytes are read into memory before SetLength(dataOffset), because
            // that cut would discard them when they lie past dataOffset.
            byte[] buffer = new byte[GetFirstEntry().GetLength()];
            writer.GetStream().Seek(GetFirstEntry().GetOffset(), System.IO.SeekOrigin.Begin);
            writer.GetStream().Read(buffer, 0, GetFirstEntry().GetLength());
            writer.GetStream().SetLength(dataOffset);
            writer.GetStream().Seek(dataOffset, System.IO.SeekOrigin.Begin);
            writer.GetStream().Write(buffer, 0, GetFirstEntry().GetLength());
            GetFirstEntry().SetOffset(dataOffset);
        }
        else
        {
            writer.GetStream().SetLength(dataOffset);
        }
        WriteIndex(writer);
    }

    /// <summary>
    /// Places the compressed data for entry and reports whether its offset or length changed. An
    /// empty slot is written at the trailer position, and a block that is the only one or the last
    /// before the trailer is rewritten, each followed by cutting the file at the block's new end; a
    /// block whose compressed size is unchanged is overwritten in place and false is returned.
    /// </summary>
    private bool WriteEntry(AnnotationWriter writer, byte[] data, IndexEntry2 entry)
    {
        if (entry.GetOffset() == 0L)
        {
            entry.SetOffset(writer.GetLength() - (long)GetTrailerSize());
            entry.SetLength(writer.CompressAt(data, entry.GetOffset()));
            writer.GetStream().SetLength(entry.GetEndOffset());
            return true;
        }
        if (entry.GetOffset() == dataOffset && entry.GetEndOffset() == writer.GetLength() - (long)GetTrailerSize())
        {
            entry.SetLength(writer.CompressAt(data, entry.GetOffset()));
            writer.GetStream().SetLength(entry.GetEndOffset());
            return true;
        }
        byte[] encoded = writer.Compress(data);
        if (entry.GetLength() == encoded.Length)
        {
            writer.GetStream().Seek(entry.GetOffset(), System.IO.SeekOrigin.Begin);
            writer.GetStream().Write(encoded, 0, encoded.Length);
            return false;
        }
        if (entry.GetEndOffset() == writer.GetLength() - (long)GetTrailerSize())
        {
            writer.GetStream().Seek(entry.GetOffset(), System.IO.SeekOrigin.Begin);
            writer.GetStream().Write(encoded, 0, encoded.Length);
            entry.SetLength(encoded.Length);
            writer.GetStream().SetLength(entry.GetEndOffset());
        }
        else
        {
            // For a block in the middle, the bytes after it move to its new end first, then every
            // later entry moves by delta; a 100-byte block at 500 growing to 140 bytes moves the
            // bytes from 600 to 640 and adds 40 to each offset above 500.
            writer.MoveBlock(entry.GetEndOffset(), entry.GetOffset() + (long)encoded.Length);
            writer.GetStream().Seek(entry.GetOffset(), System.IO.SeekOrigin.Begin);
            writer.GetStream().Write(encoded, 0, encoded.Length);
            int delta = encoded.Length - entry.GetLength();
            entry.SetLength(encoded.Length);
            ShiftEntries(entry, delta);
            // The trailer bytes are cut here; on the true result the caller runs WriteIndex, which
            // writes the trailer again through RecordIndexIfNeeded when trailerSize is 20.
            writer.GetStream().SetLength(writer.GetStream().Length - (long)GetTrailerSize());
        }
        return true;
    }

    /// <summary>
    /// A block ending at the trailer is removed by cutting the file at its start; any other block
    /// is closed up by moving the following bytes down onto it.
    /// </summary>
    private void RemoveEntry(AnnotationWriter writer, IndexEntry2 entry)
    {
        if (entry.GetOffset() == 0L)
        {
            return;
        }
        if (entry.GetEndOffset() == writer.GetLength() - (long)GetTrailerSize())
        {
            writer.GetStream().SetLength(entry.GetOffset());
            entry.SetOffset(0L);
            entry.SetLength(0);
            return;
        }
        writer.MoveBlock(entry.GetEndOffset(), entry.GetOffset());
        // Shifting runs before the entry is cleared, since ShiftEntries compares against its
        // current offset and the negative delta uses its current length.
        ShiftEntries(entry, -entry.GetLength());
        entry.SetOffset(0L);
        entry.SetLength(0);
        writer.GetStream().SetLength(writer.GetStream().Length - (long)GetTrailerSize());
    }

    /// <summary>
    /// Adds delta to every entry, the first included, whose offset lies above changed's offset;
    /// empty slots keep offset 0 because 0 is never above a stored offset, and changed itself is
    /// not moved.
    /// </summary>
    private void ShiftEntries(IndexEntry2 changed, int delta)
    {
        if (changed.GetOffset() < GetFirstEntry().GetOffset())
        {
            IndexEntry2 first = GetFirstEntry();
            first.SetOffset(first.GetOffset() + (long)delta);
        }
        foreach (IndexEntry2 entry in GetEntries())
        {
            if (changed.GetOffset() < entry.GetOffset())
            {
                entry.SetOffset(entry.GetOffset() + (long)delta);
            }
        }
    }

    public void WriteIndex(AnnotationWriter writer)
    {
        if (IsIndexWritten())
        {
            // Only the two arrays are overwritten, starting 2 bytes past indexOffset, where the
            // full-block branch below writes them after the begin marker.
            writer.Seek(indexOffset + 2L);
            long[] offsets = GetOffsets();
            int[] lengths = GetLengths();
            writer.Write(offsets);
            writer.Write(lengths);
            RecordIndexIfNeeded(writer);
            writer.Flush();
            return;
        }
        writer.Seek(indexOffset);
        writer.Write(HiveBlockKind.BeginOfAnnotationIndexBlock);
        long[] blockOffsets = GetOffsets();
        int[] blockLengths = GetLengths();
        writer.Write(blockOffsets);
        writer.Write(blockLengths);
        writer.Write(HiveBlockKind.EndOfAnnotationIndexBlock);
        writer.Flush();
        // dataOffset is taken from where the end marker finished, so the first data block starts
        // right after the index.
        dataOffset = writer.GetPosition();
        // The jump table header points at indexOffset; with a nonzero trailer its header offset is
        // also set to the current stream length before WriteV3.
        if (GetTrailerSize() == 0)
        {
            GetCache().SetLastJumpTarget(indexOffset);
            GetCache().WriteV3(writer);
        }
        else
        {
            GetCache().SetHeaderOffset(writer.GetStream().Length);
            GetCache().SetLastJumpTarget(indexOffset);
            GetCache().WriteV3(writer);
        }
        writer.Flush();
        SetIndexWritten(true);
    }

    /// <summary>
    /// Rewrites the trailer with the current stream length and indexOffset, only when trailerSize
    /// has its default of 20.
    /// </summary>
    public void RecordIndexIfNeeded(AnnotationWriter writer)
    {
        if (GetTrailerSize() == 20)
        {
            GetCache().SetHeaderOffset(writer.GetStream().Length);
            GetCache().SetLastJumpTarget(indexOffset);
            GetCache().WriteV3(writer);
        }
    }

    /// <summary>
    /// Builds the array in the slot order Load reads: slot 0 for the first entry, then entries in
    /// list order; GetLengths does the same for lengths.
    /// </summary>
    private long[] GetOffsets()
    {
        long[] offsets = new long[GetEntries().Count + 1];
        offsets[0] = GetFirstEntry().GetOffset();
        int index = 1;
        foreach (IndexEntry2 entry in GetEntries())
        {
            offsets[index++] = entry.GetOffset();
        }
        return offsets;
    }

    private int[] GetLengths()
    {
        int[] lengths = new int[GetEntries().Count + 1];
        lengths[0] = GetFirstEntry().GetLength();
        int index = 1;
        foreach (IndexEntry2 entry in GetEntries())
        {
            lengths[index++] = entry.GetLength();
        }
        return lengths;
    }
}
