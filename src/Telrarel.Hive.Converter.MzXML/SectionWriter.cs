/*
 * Writes data blocks through a ChunkWriter, then writes index sections that point back at those
 * blocks. Each Write* data method stores writer.bsr() into its BinaryChunk or ChunkRecord before
 * writing, then calls RestorePendingBlock. WriteGroupSection moves the parent item's position to
 * its own section, so group sections must be written before WriteItemsSection for the item index
 * to point at them. In both section kinds, the offset tables are relative to the position just
 * after the section's leading tag. ComputeFingerprint builds a string from the metadata, the items
 * and the groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class SectionWriter
{
    /// <summary>ヘッダ</summary>
    private SpectrumEntry metadata = new SpectrumEntry();

    /// <summary>BinaryChunkのリスト</summary>
    private List<BinaryChunk> items = new List<BinaryChunk>();

    /// <summary>最初の BinaryChunk</summary>
    private BinaryChunk primaryItem;

    /// <summary>ChunkRecordのリスト</summary>
    private List<ChunkRecord> pendingGroup;

    /// <summary>
    /// Set only when the constructor receives a block; cleared after the first restore.
    /// </summary>
    private bool hasPendingBlock;

    internal ChunkWriter writer;

    /// <summary>
    /// Start and end positions are taken from bsr() at construction: with bsr() at 1000, the end is
    /// 996 and the start is 973.
    /// </summary>
    private long pendingBlockStart;

    private long pendingBlockEnd;

    private byte[] pendingBlock;

    /// <summary>
    /// Each pair holds the index of a parent item in items, followed by that parent's records;
    /// ComputeFingerprint expects the pairs in the same order as the items whose civ() is true.
    /// </summary>
    private List<(int, List<ChunkRecord>)> groups = new List<(int, List<ChunkRecord>)>();

    internal SectionWriter(ChunkWriter chunkWriter, byte[] block = null)
    {
        this.writer = chunkWriter;
        if(block != null)
        {
            this.pendingBlock = block;
            this.SetHasPendingBlock(true);
            this.pendingBlockEnd = chunkWriter.bsr() - 4;
            this.pendingBlockStart = chunkWriter.bsr() - 2 - 2 - 16 - 5 - 2;
        }
    }

    public SpectrumEntry GetMetadata() => this.metadata;
    public void SetMetadata(SpectrumEntry value) => this.metadata = value;

    public List<BinaryChunk> GetItems() => this.items;
    public void SetItems(List<BinaryChunk> value) => this.items = value;

    public BinaryChunk GetPrimaryItem() => this.primaryItem;
    public void SetPrimaryItem(BinaryChunk value) => this.primaryItem = value;

    public List<(int, List<ChunkRecord>)> GetGroups() => this.groups;
    public void SetGroups(List<(int, List<ChunkRecord>)> value) => this.groups = value;

    public List<ChunkRecord> GetPendingGroup() => this.pendingGroup;
    public void SetPendingGroup(List<ChunkRecord> value) => this.pendingGroup = value;

    public bool GetHasPendingBlock() => this.hasPendingBlock;
    public void SetHasPendingBlock(bool value) => this.hasPendingBlock = value;

    /// <summary>
    /// Runs at most once: the first data write after construction passes the block, both positions
    /// and size = bsr() − end to bti; with the end at 996 and bsr() at 1200, size is 204.
    /// </summary>
    private void RestorePendingBlock()
    {
        if(this.GetHasPendingBlock())
        {
            var size = this.writer.bsr() - this.pendingBlockEnd;
            this.writer.bti(this.pendingBlock, (int) this.pendingBlockStart, (int) this.pendingBlockEnd, (int) size);
            this.SetHasPendingBlock(false);
        }
    }

    /// <summary>データを書き込む</summary>
    public void WriteItemData(BinaryChunk item, double[] xs, double[] ys, ushort flags)
    {
        // The position is stored before writing, so it marks where this item's data begins.
        item.SetPosition(this.writer.bsr());
        this.writer.bva(xs, ys, flags);
        this.RestorePendingBlock();
    }

    /// <summary> データを書き込む </summary>
    public void WriteGroupSeries(ChunkRecord record, double[] xs, double[] ys, ushort flags, MaxTracker tracker)
    {
        // Series and single writes set the record's offset, which goes into the first offset
        // table.
        record.SetOffset(this.writer.bsr());
        this.writer.bvj(xs, ys, flags, false, false, tracker);
        this.RestorePendingBlock();
    }

    /// <summary> データを書き込む </summary>
    public void WriteGroupFlag(ChunkRecord record, double[] xs, double[] ys, ushort flags, bool flag)
    {
        // Flag, indexed and wide writes set the last offset instead, which goes into the second
        // table of WriteGroupSection.
        record.SetLastOffset(this.writer.bsr());
        this.writer.bvj(xs, ys, flags, true, flag, null);
        this.RestorePendingBlock();
    }

    public void WriteGroupIndexed(ChunkRecord record, int[] indexes, double[] xs, double[] ys, ushort flags)
    {
        record.SetLastOffset(this.writer.bsr());
        this.writer.bvs(indexes, xs, ys, flags);
        this.RestorePendingBlock();
    }

    /// <summary> データを書き込む </summary>
    public void WriteGroupWide(ChunkRecord record, double[] xs, double[] ys, ushort flags)
    {
        record.SetLastOffset(this.writer.bsr());
        this.writer.bvw(xs, ys, flags);
        this.RestorePendingBlock();
    }

    /// <summary> データを書き込む </summary>
    public void WriteGroupSingle(ChunkRecord record, double[] values, ushort flags)
    {
        record.SetOffset(this.writer.bsr());
        this.writer.bvz(values, flags);
        this.RestorePendingBlock();
    }

    /// <summary>
    /// The metadata index is set to this section's start. The count is written as a uint when there
    /// are more than 65535 items (for example 70000), and as a ushort otherwise. Each item position
    /// is stored relative to the position just after the Index tag.
    /// </summary>
    public void WriteItemsSection()
    {
        // オフセット位置
        this.GetMetadata().SetIndex(this.writer.bsr());
        this.writer.btq(RecordTag.Index);
        var base_offset = this.writer.bsr();
        if(ushort.MaxValue < this.items.Count)
        {
            this.writer.btq((uint) this.items.Count);
        }
        else
        {
            this.writer.btq((ushort) this.items.Count);
        }
        this.writer.bub(this.items.Select(item => item.GetPosition() - base_offset).ToArray());

        this.writer.bth();

        foreach(var item in this.items)
        {
            // Each item's data is written inside the bth/btj pair, with btb(10 * 1024) called
            // before each one.
            this.writer.btb(10 * 1024);
            item.GetData().cix(this.writer);
        }

        this.writer.btj();

        this.writer.bsz();
        this.writer.btq(RecordTag.Checksum);
    }

    public void WriteAllGroups()
    {
        for(var i = 0; i < this.groups.Count; ++i)
        {
            this.WriteGroupSection(i);
        }
    }

    public void WriteGroupSection(int groupIndex)
    {
        // Item1 picks the parent item, whose position is overwritten with the start of this group
        // section.
        var _pos = this.groups[groupIndex].Item1;
        var parent = this.items[_pos];
        var records = this.groups[groupIndex].Item2;
        parent.SetPosition(this.writer.bsr());
        this.writer.btq(RecordTag.ParentIndex);

        var base_offset = this.writer.bsr();

        // Unlike the items section, the record count here is always written as a uint.
        this.writer.btq((uint) records.Count);
        // The end-offset table is written only when any record's last offset is above -1, and a
        // flag tells whether it is present.
        var hasEndOffsets = records.Any(record => -1 < record.GetLastOffset());
        this.writer.btq(hasEndOffsets);

        this.writer.bub(records.Select(record => record.GetOffset() - base_offset).ToArray());
        if(hasEndOffsets)
        {
            this.writer.bub(records.Select(record => record.GetLastOffset() - base_offset).ToArray());
        }

        this.writer.bth();
        foreach(var item in records)
        {
            this.writer.btb(10 * 1024);
            item.GetChunk().ajc(this.writer);
        }
        this.writer.btj();

        this.writer.bsz();
        this.writer.btq(RecordTag.ParentChecksum);
    }

    /// <summary>
    /// The fingerprint is the title, description, manufacturer, UTC ticks of the timestamp (when
    /// set) and item count, followed by all group text and then all plain-item text, whatever order
    /// the items are in. Numbers are formatted with the format string from EncodedStrings.Resolve.
    /// </summary>
    public string ComputeFingerprint()
    {
        var sb = new StringBuilder();
        sb.Append(this.metadata.GetData().GetTitle());
        sb.Append(this.metadata.GetData().GetDescription());
        sb.Append(this.metadata.GetData().GetManufacturer());
        if(this.metadata.GetData().GetTimestamp() != null)
        {
            sb.Append(this.metadata.GetData().GetTimestamp().Value.ToUniversalTime().Ticks);
        }
        sb.Append(this.items.Count);

        var key  = 0;
        var sb0 = new StringBuilder();
        var sb1 = new StringBuilder();

        foreach(var item in this.items)
        {
            // Items with civ() true take the next entry of groups in turn through key.
            if(item.GetData().civ())
            {
                sb1.Append(item.GetData().civ());
                sb1.Append((int) item.GetData().cir().bhr());
                var _i = 0;
                sb1.Append(this.groups[key].Item2.Count);
                foreach(var item0 in this.groups[key].Item2)
                {
                    sb1.Append(item0.GetChunk().ahq());
                    sb1.Append(item0.GetChunk().aig());
                    sb1.Append(item0.GetChunk().ahw()?.ToString(EncodedStrings.Resolve(-29552132)));
                    sb1.Append(item0.GetChunk().aiw().ToString(EncodedStrings.Resolve(-29552132)));
                    sb1.Append(item0.GetChunk().aiu().ToString(EncodedStrings.Resolve(-29552132)));
                    // The check uses _i before it is incremented, so the loop stops after the 12th
                    // record; a group of 20 records contributes only 12.
                    if(10 < _i++)
                    {
                        break;
                    }
                }

                ++key;
            }
            else
            {
                sb0.Append(item.GetData().civ());
                sb0.Append((int) item.GetData().cit().oo());
                sb0.Append(item.GetData().cit().ov());
                sb0.Append(item.GetData().cit().pj());
                sb0.Append(item.GetData().cit().ot()?.ToString(EncodedStrings.Resolve(-29552132)));
                sb0.Append((int) item.GetData().cit().oj());
                sb0.Append(item.GetData().cit().oz()?.ToString(EncodedStrings.Resolve(-29552132)));
                sb0.Append(item.GetData().cit().pb()?.ToString(EncodedStrings.Resolve(-29552132)));
                // When the key is present, pd() and pf() are appended as objects with default
                // formatting; otherwise they use the resolved format string.
                if(item.GetData().cit().pl().ContainsKey(EncodedStrings.Resolve(-29552249)))
                {
                    sb0.Append((object) item.GetData().cit().pd());
                    sb0.Append((object) item.GetData().cit().pf());
                }
                else
                {
                    sb0.Append(item.GetData().cit().pd()?.ToString(EncodedStrings.Resolve(-29552132)));
                    sb0.Append(item.GetData().cit().pf()?.ToString(EncodedStrings.Resolve(-29552132)));
                }
            }
        }

        sb.Append(sb1.ToString());
        sb.Append(sb0.ToString());
        return sb.ToString();
    }
}
