/*
 * Keeps a table of byte ranges for a stream reached through ChunkWriter.bsq(): one head entry plus
 * a fixed number of block entries. Each OffsetValue pairs a start position (GetValue, where 0
 * means empty) with a size in bytes (GetOffset). The table lives at baseOffset. The first Commit
 * writes the begin tag, both arrays, the end tag and the journal, records rootOffset and sets
 * committed; later commits only overwrite the two arrays. WriteHead and WriteBlock commit first if
 * needed, place the data through WriteEntry, and commit again whenever WriteEntry reports that a
 * position or size changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class ChangeLogWriter
{
    /// <summary>
    /// Index 0 of both tabled arrays. After WriteBlock's first commit it can hold the bytes that
    /// had been written past baseOffset.
    /// </summary>
    private OffsetValue head;
    /// <summary>
    /// Filled with blockCount empty entries. Every table has Count + 1 slots, so later commits
    /// overwrite arrays of the length the first commit wrote; for example, 3 blocks give 4 offsets
    /// and 4 sizes.
    /// </summary>
    private List<OffsetValue> blocks;
    private long baseOffset;
    /// <summary>
    /// Taken from writer.bsr() right after the first commit's end tag and before the journal.
    /// WriteHead, WriteBlock, WriteEntry and Compact compare against it or truncate to it.
    /// </summary>
    private long rootOffset;
    private bool committed;
    private bool dirty;
    /// <summary>
    /// Must be assigned before the first Commit, which sets its Checksum to baseOffset and writes
    /// it.
    /// </summary>
    internal ChunkHeader journal;
    /// <summary>
    /// Must be assigned before ApplyBlockSize is called.
    /// </summary>
    internal FileHeader allocator;
    /// <summary>
    /// Stays 2 until SetBlockSize changes it; ApplyBlockSize writes whichever value is current.
    /// </summary>
    private ushort blockSize = 2;

    public ChangeLogWriter(int blockCount, long offset)
    {
        SetHead(new OffsetValue());
        SetBlocks(Enumerable.ToList(Enumerable.Select(Enumerable.Range(0, blockCount), (int index) =>
        {
            return new OffsetValue();
        })));
        baseOffset = offset;
    }

    public OffsetValue GetHead()
    {
        return head;
    }

    private void SetHead(OffsetValue value)
    {
        head = value;
    }

    public List<OffsetValue> GetBlocks()
    {
        return blocks;
    }

    private void SetBlocks(List<OffsetValue> value)
    {
        blocks = value;
    }

    public bool IsCommitted()
    {
        return committed;
    }

    private void SetCommitted(bool value)
    {
        committed = value;
    }

    public bool IsDirty()
    {
        return dirty;
    }

    public void SetDirty(bool value)
    {
        dirty = value;
    }

    internal ushort GetBlockSize()
    {
        return blockSize;
    }

    internal void SetBlockSize(ushort value)
    {
        blockSize = value;
    }

    /// <summary>
    /// Writes the current block size through allocator.WriteFooter and returns that same value.
    /// </summary>
    public ushort ApplyBlockSize(ChunkWriter writer)
    {
        allocator.WriteFooter(writer, GetBlockSize());
        return GetBlockSize();
    }

    public void WriteHead(ChunkWriter writer, byte[] data)
    {
        // Before the first commit, head is emptied, so the first table records position 0 and size
        // 0 for it.
        if (!IsCommitted())
        {
            GetHead().SetValue(0L);
            GetHead().SetOffset(0);
            // If writer.bst() is past baseOffset, the stream is truncated to rootOffset after
            // committing, which drops every byte beyond that position.
            if (baseOffset < writer.bst())
            {
                Commit(writer);
                writer.bsq().SetLength(rootOffset);
            }
            else
            {
                Commit(writer);
            }
        }
        // WriteEntry returns false for an overwrite of equal size, so no table rewrite happens in
        // that case.
        if (WriteEntry(writer, data, GetHead()))
        {
            Commit(writer);
        }
    }

    public void WriteBlock(ChunkWriter writer, int index, byte[] data)
    {
        if (!IsCommitted())
        {
            // Bytes already past baseOffset would be overwritten by the table. They are read into
            // a buffer before the commit and written again at rootOffset as the head entry. For
            // example, baseOffset 100 and bst() 150 move 50 bytes and give head a size of 50.
            if (baseOffset < writer.bst())
            {
                int length = (int)(writer.bst() - baseOffset);
                byte[] buffer = new byte[length];
                writer.bsq().Seek(baseOffset, SeekOrigin.Begin);
                writer.bsq().Read(buffer, 0, length);
                Commit(writer);
                GetHead().SetValue(rootOffset);
                GetHead().SetOffset(length);
                writer.bsq().Seek(rootOffset, SeekOrigin.Begin);
                writer.bsq().Write(buffer, 0, length);
            }
            else
            {
                Commit(writer);
            }
        }
        // index must lie inside the list built by the constructor; List indexing throws otherwise.
        if (WriteEntry(writer, data, GetBlocks()[index]))
        {
            Commit(writer);
        }
    }

    public void Reset(ChunkWriter writer)
    {
        // With no table written yet, the stream is simply cut back to baseOffset and head is
        // emptied, with no commit.
        if (!IsCommitted())
        {
            writer.bsq().SetLength(baseOffset);
            GetHead().SetValue(0L);
            GetHead().SetOffset(0);
            return;
        }
        ClearEntry(writer, GetHead());
        Commit(writer);
    }

    public void RemoveBlock(ChunkWriter writer, int index)
    {
        // Before the first commit there is no table to update, so the call does nothing.
        if (!IsCommitted())
        {
            return;
        }
        ClearEntry(writer, GetBlocks()[index]);
        Commit(writer);
    }

    /// <summary>
    /// Zeroes every non-empty block entry, then removes their bytes by truncation. If head starts
    /// at rootOffset, the stream ends at head's end. Otherwise head's bytes are copied to
    /// rootOffset and the stream ends right after them. Does nothing before the first commit or
    /// when all blocks are already empty.
    /// </summary>
    public void Compact(ChunkWriter writer)
    {
        if (!IsCommitted())
        {
            return;
        }
        bool cleared = false;
        foreach (OffsetValue current in GetBlocks())
        {
            if (current.GetValue() != 0L)
            {
                cleared = true;
                current.SetValue(0L);
                current.SetOffset(0);
            }
        }
        if (!cleared)
        {
            return;
        }

        if (GetHead().GetValue() == rootOffset)
        {
            writer.bsq().SetLength(GetHead().GetValue() + GetHead().GetOffset());
            Commit(writer);
            return;
        }
        // Head's bytes are read before SetLength because truncating to rootOffset can cut away the
        // region head points at.
        byte[] buffer = new byte[GetHead().GetOffset()];
        writer.bsq().Seek(GetHead().GetValue(), SeekOrigin.Begin);
        writer.bsq().Read(buffer, 0, GetHead().GetOffset());
        writer.bsq().SetLength(rootOffset);
        writer.bsq().Seek(rootOffset, SeekOrigin.Begin);
        writer.bsq().Write(buffer, 0, GetHead().GetOffset());
        GetHead().SetValue(rootOffset);
        Commit(writer);
    }

    /// <summary>
    /// Returns true when the entry's position or size changed, which means the caller must Commit.
    /// </summary>
    private bool WriteEntry(ChunkWriter writer, byte[] data, OffsetValue entry)
    {
        // An empty entry is placed at writer.bst(), and its size is whatever btn returns for
        // writing at that position.
        if (entry.GetValue() == 0L)
        {
            entry.SetValue(writer.bst());
            entry.SetOffset(writer.btn(data, entry.GetValue()));
            return true;
        }
        // An entry that starts at rootOffset and ends exactly at bst() is rewritten in place by
        // btn. The stream is cut to the new end only when the size changed; for example, 40 bytes
        // shrinking to 30 trims 10.
        if (entry.GetValue() == rootOffset && entry.GetEndValue() == writer.bst())
        {
            int previousSize = entry.GetOffset();
            entry.SetOffset(writer.btn(data, entry.GetValue()));
            if (entry.GetOffset() != previousSize)
            {
                writer.bsq().SetLength(entry.GetEndValue());
                return true;
            }
            return false;
        }
        byte[] encoded = writer.btm(data);

        // Same encoded length: overwrite in place; no position or size changes.
        if (entry.GetOffset() == encoded.Length)
        {
            writer.bsq().Seek(entry.GetValue(), SeekOrigin.Begin);
            writer.bsq().Write(encoded, 0, encoded.Length);
            return false;
        }
        // The entry ends at bst(), so it can grow or shrink by rewriting it and setting the stream
        // length to its new end.
        if (entry.GetEndValue() == writer.bst())
        {
            writer.bsq().Seek(entry.GetValue(), SeekOrigin.Begin);
            writer.bsq().Write(encoded, 0, encoded.Length);
            entry.SetOffset(encoded.Length);
            writer.bsq().SetLength(entry.GetEndValue());
        }
        else
        {
            // Otherwise btp receives the old end and the new end before the write, and each entry
            // that starts after this one shifts by the size difference; for example, 20 bytes
            // becoming 28 gives delta 8.
            writer.btp(entry.GetEndValue(), entry.GetValue() + encoded.Length);
            writer.bsq().Seek(entry.GetValue(), SeekOrigin.Begin);
            writer.bsq().Write(encoded, 0, encoded.Length);
            int delta = encoded.Length - entry.GetOffset();
            entry.SetOffset(encoded.Length);
            ShiftOffsets(entry, delta);
        }
        return true;
    }

    /// <summary>
    /// An empty entry is left alone. An entry ending at bst() is removed by truncating at its
    /// start. Any other entry calls btp from its end to its start and moves later entries back by
    /// its size.
    /// </summary>
    private void ClearEntry(ChunkWriter writer, OffsetValue entry)
    {
        if (entry.GetValue() == 0L)
        {
            return;
        }
        if (entry.GetEndValue() == writer.bst())
        {
            writer.bsq().SetLength(entry.GetValue());
            entry.SetValue(0L);
            entry.SetOffset(0);
            return;
        }
        writer.btp(entry.GetEndValue(), entry.GetValue());
        ShiftOffsets(entry, -entry.GetOffset());
        entry.SetValue(0L);
        entry.SetOffset(0);
    }

    /// <summary>
    /// Only entries that start strictly after changed move, so changed itself and empty entries at
    /// 0 keep their positions. For example, changed at 500 with delta -20 moves an entry at 700 to
    /// 680 and leaves one at 300.
    /// </summary>
    private void ShiftOffsets(OffsetValue changed, int delta)
    {
        if (changed.GetValue() < GetHead().GetValue())
        {
            OffsetValue current = GetHead();
            current.SetValue(current.GetValue() + delta);
        }
        foreach (OffsetValue block in GetBlocks())
        {
            if (changed.GetValue() < block.GetValue())
            {
                block.SetValue(block.GetValue() + delta);
            }
        }
    }

    public void Commit(ChunkWriter writer)
    {
        if (IsCommitted())
        {
            // Later commits rewrite only the two arrays, starting two bytes past baseOffset; the
            // tags and journal from the first commit are not written again.
            writer.bsu(baseOffset + 2L);
            long[] offsets = GetOffsets();
            int[] sizes = GetSizes();
            writer.btq(offsets);
            writer.btq(sizes);
            writer.bsz();
            return;
        }
        writer.bsu(baseOffset);
        writer.btq(RecordTag.ChangeLogBegin);
        long[] newOffsets = GetOffsets();
        int[] newSizes = GetSizes();
        writer.btq(newOffsets);
        writer.btq(newSizes);
        writer.btq(RecordTag.ChangeLogEnd);
        writer.bsz();
        // Captured before the journal is written, so rootOffset marks the end of the end tag.
        rootOffset = writer.bsr();
        journal.Checksum = baseOffset;
        journal.WriteTo(writer);
        SetCommitted(true);
    }

    /// <summary>
    /// Slot 0 is head and slot i + 1 is block i; GetSizes uses the same order.
    /// </summary>
    private long[] GetOffsets()
    {
        long[] offsets = new long[GetBlocks().Count + 1];
        offsets[0] = GetHead().GetValue();
        int index = 1;
        foreach (OffsetValue block in GetBlocks())
        {
            offsets[index++] = block.GetValue();
        }
        return offsets;
    }

    private int[] GetSizes()
    {
        int[] sizes = new int[GetBlocks().Count + 1];
        sizes[0] = GetHead().GetOffset();
        int index = 1;
        foreach (OffsetValue block in GetBlocks())
        {
            sizes[index++] = block.GetOffset();
        }
        return sizes;
    }
}
