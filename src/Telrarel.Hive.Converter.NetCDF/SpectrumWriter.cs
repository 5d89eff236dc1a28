/*
 * Writes data arrays through a PacketWriter, then writes tables of offsets that point back at
 * them. The per-block entry tables come from WriteBlock or WriteAllBlocks, and the block table
 * from WriteBlockTable. Each data write method records the stream's ib() value on its block or
 * entry before writing arrays; the tables later write aup(), acz() and adb() values as differences
 * from a point just after each table's tag. BlockIndex pairs an index into Blocks() with the
 * entries belonging to that block. When constructed with a byte buffer, the writer holds one open
 * section that the first data write closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class SpectrumWriter
{
    public FileHeader Header()
    {
        return this.header;
    }
    public void SetHeader(FileHeader fileHeader)
    {
        this.header = fileHeader;
    }
    private FileHeader header = new FileHeader();

    public System.Collections.Generic.List<DataBlock> Blocks()
    {
        return this.blocks;
    }
    public void SetBlocks(System.Collections.Generic.List<DataBlock> list)
    {
        this.blocks = list;
    }
    private System.Collections.Generic.List<DataBlock> blocks = new System.Collections.Generic.List<DataBlock>();

    public DataBlock CurrentRecord()
    {
        return this.currentRecord;
    }
    public void SetCurrentRecord(DataBlock block)
    {
        this.currentRecord = block;
    }
    private DataBlock currentRecord;

    public System.Collections.Generic.List<(int, List<SpectrumEntry>)> BlockIndex()
    {
        return this.blockIndex;
    }
    public void SetBlockIndex(System.Collections.Generic.List<(int, List<SpectrumEntry>)> list)
    {
        this.blockIndex = list;
    }
    private System.Collections.Generic.List<(int, List<SpectrumEntry>)> blockIndex = new System.Collections.Generic.List<(int, List<SpectrumEntry>)>();

    public System.Collections.Generic.List<SpectrumEntry> Entries()
    {
        return this.entries;
    }
    public void SetEntries(System.Collections.Generic.List<SpectrumEntry> list)
    {
        this.entries = list;
    }
    private System.Collections.Generic.List<SpectrumEntry> entries;

    public bool IsSectionOpen()
    {
        return this.isSectionOpen;
    }
    public void SetIsSectionOpen(bool value)
    {
        this.isSectionOpen = value;
    }
    private bool isSectionOpen;

    internal PacketWriter Stream;

    internal SpectrumWriter(PacketWriter fileWriter, byte[] byteBuffer = null)
    {
        this.Stream = fileWriter;
        // A buffer opens a section. sectionStart is ib() minus 4 and headerOffset is ib() minus 27
        // (2 + 2 + 16 + 5 + 2); both are taken at construction, before this writer writes
        // anything.
        if (byteBuffer != null)
        {
            this.headerBuffer = byteBuffer;
            this.SetIsSectionOpen(true);
            this.sectionStart = (fileWriter.ib() - 4);
            this.headerOffset = (fileWriter.ib() - 2
                             - 2
                             - 16
                             - 5
                             - 2);
        }
    }

    private void PatchHeader()
    {
        // The body runs once per open section. The length is ib() minus sectionStart, and clearing
        // the flag makes every later data write skip it. Without a buffer at construction the flag
        // stays false and nothing happens.
        if (this.IsSectionOpen())
        {
            long bufferLength = this.Stream.ib() - this.sectionStart;
            this.Stream.iv(this.headerBuffer, (int)this.headerOffset, (int)this.sectionStart, (int)bufferLength);
            this.SetIsSectionOpen(false);
        }
    }

    private long headerOffset;
    private long sectionStart;
    private byte[] headerBuffer;


    public void WriteBlockData(DataBlock block, double[] xArr, double[] yArr, ushort scale)
    {
        // Each write method first records ib() on the block or entry, then writes the arrays, then
        // runs PatchHeader so an open section is closed after the first data write.
        block.auq(this.Stream.ib()); this.Stream.kn(xArr, yArr, scale);
        this.PatchHeader();
    }
    public void WriteEntryWithOptions(SpectrumEntry entry, double[] xArr, double[] yArr, ushort scale, ValueOptions xyGzipPropertyDef)
    {
        entry.ada(this.Stream.ib());
        // The two methods differ in how they call kw and record the value. This one passes false,
        // false and the caller's ValueOptions and records through ada. WriteEntryWithFlag passes
        // true, the caller's useGzip and null, and records through adc.
        this.Stream.kw(xArr, yArr, scale, false, false, xyGzipPropertyDef);
        this.PatchHeader();
    }
    public void WriteEntryWithFlag(SpectrumEntry entry, double[] xArr, double[] yArr, ushort scale, bool useGzip)
    {
        entry.adc(this.Stream.ib());
        this.Stream.kw(xArr, yArr, scale, true, useGzip, null);
        this.PatchHeader();
    }
    public void WriteEntryIntegers(SpectrumEntry entry, int[] yArr, double[] xMinArr, double[] xStepArr, ushort yScale) {
        entry.adc(this.Stream.ib()); this.Stream.lf(yArr, xMinArr, xStepArr, yScale);
        this.PatchHeader();
    }
    public void WriteEntryArrays(SpectrumEntry entry, double[] xArr, double[] yArr, ushort yScale) {
        entry.adc(this.Stream.ib()); this.Stream.lj(xArr, yArr, yScale);
        this.PatchHeader();
    }
    public void WriteEntryValues(SpectrumEntry entry, double[] yArr, ushort scale) {
        entry.ada(this.Stream.ib()); this.Stream.lm(yArr, scale);
        this.PatchHeader();
    }

    public void WriteBlockTable()
    {
        this.Header().vi(this.Stream.ib());
        this.Stream.jd((PacketTag)0x1A);
        long listChunkPos = this.Stream.ib();

        // The count's width depends on its size. Up to 65535 blocks are written as ushort, more as
        // uint; for example, 3 blocks take the ushort branch and 70000 take the uint branch.
        if (UInt16.MaxValue < this.Blocks().Count) { this.Stream.jd((uint)this.Blocks().Count); }
        else                                       { this.Stream.jd((ushort)this.Blocks().Count); }

        // Offsets are each block's aup() minus the ib() value read right after the 0x1A tag, so
        // they are relative to that point, in Blocks() order.
        this.Stream.jo(this.Blocks().Select(o => o.aup() - listChunkPos).ToArray());

        this.Stream.iu();
        foreach (var data in this.Blocks())
        {
            this.Stream.im(10240);
            data.aur().anz(this.Stream);
        }
        this.Stream.iw();
        this.Stream.ik();
        this.Stream.jd((PacketTag)0x1B);
    }

    public void WriteAllBlocks()
    {
        // Writes one entry table per BlockIndex item in list order; each Item1 must be a valid
        // index into Blocks().
        for (int i = 0; i < this.BlockIndex().Count; i++) { WriteBlock(i); }
    }
    public void WriteBlock(int msPropertyListIndex)
    {
        // Item1 picks the block that is given the current ib() value through auq. Item2 is the
        // list of entries whose offsets follow the 0x20 tag.
        var groupMsProperty = this.BlockIndex()[msPropertyListIndex].Item1;
        var dataPoint = this.Blocks()[groupMsProperty];
        var msPropertyList = this.BlockIndex()[msPropertyListIndex].Item2;
        dataPoint.auq(this.Stream.ib());
        this.Stream.jd((PacketTag)0x20);
        long msPropertyListChunkPos = this.Stream.ib();

        this.Stream.jd((uint)msPropertyList.Count);
        // The flag is written before the optional array. It is true when any entry's adb() is
        // above −1, and only then are adb() offsets written after the acz() offsets. Both arrays
        // are relative to the ib() value read right after the tag.
        var b64Exists = msPropertyList.Any(v => v.adb() > -1);
        this.Stream.jd(b64Exists);

        this.Stream.jo(msPropertyList.Select(v => v.acz() - msPropertyListChunkPos).ToArray());
        if (b64Exists)
        {
            this.Stream.jo(msPropertyList.Select(v => v.adb() - msPropertyListChunkPos).ToArray());
        }

        this.Stream.iu();
        foreach (var msProperty in msPropertyList)
        {
            this.Stream.im(10240);
            msProperty.ade().asx(this.Stream);
        }
        this.Stream.iw();
        this.Stream.ik();
        this.Stream.jd((PacketTag)0x21);
    }

    public string BuildSummary()
    {
        // Builds one string from header fields, the block count and per-block fields. Doubles are
        // formatted with "R" so they round-trip. A null from a ?. call appends nothing, because
        // StringBuilder.Append ignores a null string.
        var str = new StringBuilder();
        str.Append(this.Header().vj().ModelName());
        str.Append(this.Header().vj().SerialNumber());
        str.Append(this.Header().vj().Manufacturer());
        // The acquisition time is appended as UTC ticks; ToUniversalTime treats a Kind of
        // Unspecified as local time.
        if (this.Header().vj().AcquisitionTime().HasValue) { str.Append(this.Header().vj().AcquisitionTime().Value.ToUniversalTime().Ticks); }
        str.Append(this.Blocks().Count);

        // processingCount walks BlockIndex in step with the blocks whose aur().anx() is true, so
        // the k-th such block is paired with BlockIndex()[k]. Other blocks do not advance it.
        int processingCount = 0;

        var resultString = new StringBuilder();
        var massString = new StringBuilder();
        foreach (var chrmData in this.Blocks())
        {
            if (chrmData.aur().anx())
            {
                massString.Append(chrmData.aur().anx());
                massString.Append((int)chrmData.aur().ant().auy());

                int scanCount = 0;
                massString.Append(BlockIndex()[processingCount].Item2.Count);
                foreach (var scan in BlockIndex()[processingCount].Item2)
                {
                    massString.Append(scan.ade().arl());
                    massString.Append(scan.ade().asb());
                    massString.Append(scan.ade().arr()?.ToString("R"));
                    massString.Append(scan.ade().asr().ToString("R"));
                    massString.Append(scan.ade().asp().ToString("R"));
                    // scanCount is tested before it is incremented, so the break fires when 11 is
                    // tested. At most 12 entries per block are appended.
                    if ((scanCount++) > 10) { break; }
                }
                processingCount++;
            }
            else
            {
                resultString.Append(chrmData.aur().anx());
                resultString.Append((int)chrmData.aur().anv().bbx());
                resultString.Append(chrmData.aur().anv().bcd());
                resultString.Append(chrmData.aur().anv().bcr());
                resultString.Append(chrmData.aur().anv().bcb()?.ToString("R"));
                resultString.Append((int)chrmData.aur().anv().bbt());
                resultString.Append(chrmData.aur().anv().bch()?.ToString("R"));
                resultString.Append(chrmData.aur().anv().bcj()?.ToString("R"));
                // When the properties contain this key, bcl() and bcn() are appended with default
                // formatting instead of "R".
                if (chrmData.aur().anv().bct().ContainsKey("AlroliaUv254NmData"))
                {
                    resultString.Append(chrmData.aur().anv().bcl());
                    resultString.Append(chrmData.aur().anv().bcn());
                }
                else
                {
                    resultString.Append(chrmData.aur().anv().bcl()?.ToString("R"));
                    resultString.Append(chrmData.aur().anv().bcn()?.ToString("R"));
                }
            }
        }
        // Parts from blocks with anx() true all come first, then the others, however the two kinds
        // are interleaved in Blocks().
        str.Append(massString.ToString());
        str.Append(resultString.ToString());
        return str.ToString();
    }

}
